/*
 * Converts JSON object text into a new TargetApplicationState. Json.NET reads the top level into a
 * string-to-object dictionary, and each key is matched case-insensitively against the known
 * groups. Each nested object goes to a group parser that fills the sub-object already present on
 * the new state. Every group parser follows the same pattern: known keys set typed properties
 * through Convert.ToString, and any other key is kept in that group's AdditionalProperties as JSON
 * text. Document sections are parsed recursively, so subsections may nest to any depth.
 */
using FDScriptingContract.ApplicationState;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace ApplicationControl.Core.ApplicationState
{
    public class ApplicationStateJsonParser
    {
        /// <summary>
        /// Starts from a fresh state, so a group absent from the JSON keeps what a new
        /// TargetApplicationState holds, and the manager's merge treats that as no update. A group
        /// key whose value is not a JSON object fails the JObject cast and throws.
        /// </summary>
        public TargetApplicationState Parse(string appStateStringJson)
        {
            var appState = new TargetApplicationState();

            foreach (KeyValuePair<string, object> currentProp in ReadJsonToDictionary(appStateStringJson))
            {
                // Lower-casing lets "Patient", "PATIENT" and "patient" reach the same case; the
                // default branch still stores the key with its original casing.
                var key = currentProp.Key.ToLower();
                switch (key)
                {
                    case "patient":
                        var patObj = ((JObject)currentProp.Value).ToDictionary();
                        ParsePatient(patObj, appState.Patient);
                        break;
                    case "physician":
                        var phsObj = ((JObject)currentProp.Value).ToDictionary();
                        ParsePhysician(phsObj, appState.Physician);
                        break;
                    case "user":
                        var useObj = ((JObject)currentProp.Value).ToDictionary();
                        ParseUser(useObj, appState.User);
                        break;
                    case "targetapplication":
                        var appObj = ((JObject)currentProp.Value).ToDictionary();
                        ParseTargetApp(appObj, appState.TargetApplication);
                        break;
                    case "document":
                        var docObj = ((JObject)currentProp.Value).ToDictionary();
                        ParseDocument(docObj, appState.Document);
                        break;
                    case "appschema":
                        // Non-string values are rendered as text, e.g. the number 3 becomes "3".
                        appState.AppSchema = Convert.ToString(currentProp.Value);
                        break;
                    default:
                        ParseAdditionalProperty(currentProp, appState.AdditionalProperties);
                        break;
                }
            }

            return appState;
        }

        /// <summary>
        /// Expects a JSON object at the top level. Nested objects come back as JObject and arrays
        /// as JArray, which is why the callers cast to those types.
        /// </summary>
        public Dictionary<string, object> ReadJsonToDictionary(string json)
        {
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
        }

        public void ParsePatient(Dictionary<string, object> obj, Patient output)
        {
            // A null dictionary leaves output unchanged.
            if (obj == null) { return; }
            foreach (var currentPropt in obj)
            {
                var key = currentPropt.Key.ToLower();
                switch (key)
                {
                    case "firstname":
                        output.FirstName = Convert.ToString(currentPropt.Value);
                        break;
                    case "lastname":
                        output.LastName = Convert.ToString(currentPropt.Value);
                        break;
                    case "gender":
                        output.Gender = Convert.ToString(currentPropt.Value);
                        break;
                    // Json.NET may already have turned a date-like string into a DateTime.
                    // Convert.ToString writes it back in the current culture, and
                    // DateTime.TryParse reads it again. An empty or unparseable value such as
                    // "unknown" leaves DOB null.
                    case "dob":
                        var dobStr = Convert.ToString(currentPropt.Value);
                        if (string.IsNullOrEmpty(dobStr))
                        {
                            output.DOB = null;
                        }

                        if (DateTime.TryParse(dobStr, out var dob))
                        {
                            output.DOB = dob;
                        }
                        else
                        {
                            output.DOB = null;
                        }
                        break;
                    case "mrn":
                        output.MRN = Convert.ToString(currentPropt.Value);
                        break;
                    case "encounter":
                        output.Encounter = Convert.ToString(currentPropt.Value);
                        break;
                    case "orderid":
                        output.OrderID = Convert.ToString(currentPropt.Value);
                        break;
                    case "accessionid":
                        output.AccessionID = Convert.ToString(currentPropt.Value);
                        break;
                    default:
                        ParseAdditionalProperty(currentPropt,output.AdditionalProperties);
                        break;
                }
            }
        }

        public void ParsePhysician(Dictionary<string, object> obj, Physician output)
        {
            if (obj == null) { return; }
            foreach (var currentPropt in obj)
            {
                var key = currentPropt.Key.ToLower();
                switch (key)
                {
                    case "attending":
                        output.Attending = Convert.ToString(currentPropt.Value);
                        break;
                    case "admitting":
                        output.Admitting = Convert.ToString(currentPropt.Value);
                        break;
                    case "pcp":
                        output.PCP = Convert.ToString(currentPropt.Value);
                        break;
                    case "consultants":
                        output.Consultants = Convert.ToString(currentPropt.Value);
                        break;
                    default:
                        ParseAdditionalProperty(currentPropt, output.AdditionalProperties);
                        break;
                }
            }
        }

        public void ParseUser(Dictionary<string, object> obj, User output)
        {
            if (obj == null) { return; }
            foreach (var currentPropt in obj)
            {
                var key = currentPropt.Key.ToLower();

                switch (key)
                {
                    case "name":
                        output.Name = Convert.ToString(currentPropt.Value);
                        break;
                    // Both keys set ID; if both are present, whichever is processed last wins.
                    case "username":
                    case "id":
                        output.ID = Convert.ToString(currentPropt.Value);
                        break;
                    case "oid":
                        output.OID = Convert.ToString(currentPropt.Value);
                        break;
                    case "module":
                        output.Module = Convert.ToString(currentPropt.Value);
                        break;
                    case "worktype":
                        output.WorkType = Convert.ToString(currentPropt.Value);
                        break;
                    case "mode":
                        output.Mode = Convert.ToString(currentPropt.Value);
                        break;
                    default:
                        ParseAdditionalProperty(currentPropt, output.AdditionalProperties);
                        break;
                }
            }
        }

        public void ParseTargetApp(Dictionary<string, object> obj, TargetApplication output)
        {
            if (obj == null) { return; }
            foreach (var currentPropt in obj)
            {
                var key = currentPropt.Key.ToLower();
                switch (key)
                {
                    case "name":
                        output.Name = Convert.ToString(currentPropt.Value);
                        break;
                    case "version":
                        output.Version = Convert.ToString(currentPropt.Value);
                        break;
                    default:
                        ParseAdditionalProperty(currentPropt, output.AdditionalProperties);
                        break;
                }
            }
        }

        public void ParseDocument(Dictionary<string, object> obj, DocumentSections output)
        {
            if (obj == null) { return; }
            foreach (var currentPropt in obj)
            {
                var key = currentPropt.Key.ToLower();
                switch (key)
                {
                    case "documentid":
                        output.DocumentID = Convert.ToString(currentPropt.Value);
                        break;
                    case "sections":
                        // Each element is cast to JObject in the loop below, so a non-object
                        // element throws. Parsed sections are appended, so entries already in
                        // output.Sections are kept.
                        var sectionsArr = ((JArray)currentPropt.Value).ToArrayList();
                        if (sectionsArr == null) { continue; }

                        foreach (JObject section in sectionsArr)
                        {
                            var sectionObj = section.ToDictionary();
                            if (sectionObj != null)
                            {
                                var parsedSection = ParseSection(sectionObj);
                                output.Sections.Add(parsedSection);
                            }
                        }
                        break;
                    default:
                        ParseAdditionalProperty(currentPropt, output.AdditionalProperties);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds one Section from its dictionary. "sectionname"/"name" and "sectioninfo"/"text"
        /// are aliases, and "subsections" calls this method again for each nested object.
        /// </summary>
        private Section ParseSection(Dictionary<string, object> currentProp)
        {
            var section = new Section();
            foreach (var prop in currentProp)
            {
                var key = prop.Key.ToLower();
                switch (key)
                {
                    case "sectionname":
                    case "name":
                        section.Name = Convert.ToString(prop.Value);
                        break;
                    case "sectioninfo":
                    case "text":
                        section.Text = Convert.ToString(prop.Value);
                        break;
                    case "subsections":
                        var subsectionsArr = ((JArray) prop.Value).ToArrayList();
                        if (subsectionsArr == null) continue;

                        foreach (JObject subSection in subsectionsArr)
                        {
                            var subsectionObj = subSection.ToDictionary();
                            if (subsectionObj != null)
                            {
                                var parsedSubSection = ParseSection(subsectionObj);
                                section.SubSections.Add(parsedSubSection);
                            }
                        }

                        break;
                    default:
                        ParseAdditionalProperty(prop,section.AdditionalProperties);
                        break;
                }
            }
            return section;
        }

        /// <summary>
        /// Stores the value as JSON text and overwrites an existing entry with the same key. The
        /// string abc is stored as "abc" with its quotes, the number 5 as 5, and a nested object as
        /// its serialized text. Keys keep their case, so "Foo" and "foo" become separate entries.
        /// </summary>
        private void ParseAdditionalProperty(KeyValuePair<string, object> propertyToAdd, Dictionary<string, string> dictionary)
        {
            if (dictionary.ContainsKey(propertyToAdd.Key))
            {
                dictionary[propertyToAdd.Key] = JsonConvert.SerializeObject(propertyToAdd.Value);
                return;
            }
            dictionary.Add(propertyToAdd.Key, JsonConvert.SerializeObject(propertyToAdd.Value));
        }
    }
}
