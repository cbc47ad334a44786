/*
 * Converts a TargetApplicationState into a JSON string with Json.NET, building one JObject per
 * section (patient, physician, user, target application, document) and nesting document sections
 * recursively. Each section helper returns null for a null input. Each one last merges the
 * section's AdditionalProperties, whose values must be JSON text, into the object it built.
 * Serialize is the entry point, and the public helpers can also build single sections on their
 * own.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;
using FDScriptingContract.ApplicationState;

namespace ApplicationControl.Core.ApplicationState
{
    public static class ApplicationStateSerializer
    {
        public static string Serialize(TargetApplicationState state, bool prettyPrint = false)
        {
            JObject json = new JObject();

            json.Add("Patient", SerializePatient(state.Patient));
            json.Add("Physician", SerializePhysician(state.Physician));
            json.Add("User", SerializeUser(state.User));
            json.Add("TargetApplication", SerializeTargetApplication(state.TargetApplication));
            json.Add("Document", SerializeDocument(state.Document));
            // Set through the indexer after the fixed sections. The AdditionalProperties merged
            // next use Add, which throws on a key already present, so extra keys must not reuse
            // Patient, Document, AppSchema or the others.
            json["AppSchema"] = state.AppSchema;

            SerializeAdditionalProperties(json, state.AdditionalProperties);

            Formatting formatting = (prettyPrint) ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None;
            return json.ToString(formatting);
        }

        public static JObject SerializePatient(Patient patient)
        {
            if (patient == null)
                return null;

            // DOB is nullable; the ?. writes null when absent, otherwise a short date in the
            // current culture's format.
            JObject json = new JObject()
            {
                ["FirstName"] = patient.FirstName,
                ["LastName"] = patient.LastName,
                ["Gender"] = patient.Gender,
                ["DOB"] = patient.DOB?.ToShortDateString(),
                ["MRN"] = patient.MRN,
                ["Encounter"] = patient.Encounter,
                ["OrderID"] = patient.OrderID,
                ["AccessionID"] = patient.AccessionID
            };

            SerializeAdditionalProperties(json, patient.AdditionalProperties);

            return json;
        }

        public static JObject SerializePhysician(Physician physician)
        {
            if (physician == null)
                return null;

            JObject json = new JObject()
            {
                ["Attending"] = physician.Attending,
                ["Admitting"] = physician.Admitting,
                ["PCP"] = physician.PCP,
                ["Consultants"] = physician.Consultants
            };

            SerializeAdditionalProperties(json, physician.AdditionalProperties);

            return json;
        }

        public static JObject SerializeUser(User user)
        {
            if (user == null)
                return null;

            JObject json = new JObject()
            {
                ["Name"] = user.Name,
                ["ID"] = user.ID,
                ["OID"] = user.OID,
                ["Module"] = user.Module,
                ["WorkType"] = user.WorkType,
                ["Mode"] = user.Mode
            };

            SerializeAdditionalProperties(json, user.AdditionalProperties);

            return json;
        }

        public static JObject SerializeTargetApplication(TargetApplication app)
        {
            if (app == null)
                return null;

            JObject json = new JObject()
            {
                ["Name"] = app.Name,
                ["Version"] = app.Version
            };

            SerializeAdditionalProperties(json, app.AdditionalProperties);

            return json;
        }

        public static JObject SerializeDocument(DocumentSections doc)
        {
            if (doc == null)
                return null;

            JObject json = new JObject();
            json["DocumentID"] = doc.DocumentID;

            JArray sectionsJson = new JArray();
            var sections = doc.Sections;
            // Sections is enumerated without a null check, so it must be non-null; each entry is
            // serialized recursively by SerializeSection.
            foreach (var section in sections)
            {
                sectionsJson.Add(SerializeSection(section));
            }

            json.Add("Sections", sectionsJson);

            SerializeAdditionalProperties(json, doc.AdditionalProperties);

            return json;
        }

        /// <summary>
        /// Parses each value with JToken.Parse, so values must be JSON text: 42 becomes a number,
        /// true a boolean, and a string must include its own double quotes. A null dictionary adds
        /// nothing, while invalid JSON or a key already on parentObject throws.
        /// </summary>
        public static void SerializeAdditionalProperties(JObject parentObject, Dictionary<string, string> props)
        {
            if (props == null)
                return;

            foreach (var property in props)
            {
                parentObject.Add(property.Key, JToken.Parse(property.Value));
            }
        }

        /// <summary>
        /// Depth-first: each subsection becomes a nested object under SubSections, which, like
        /// Sections, is enumerated without a null check.
        /// </summary>
        private static JObject SerializeSection(Section section)
        {
            if (section == null)
                return null;

            JObject json = new JObject();
            json["Name"] = section.Name;
            json["Text"] = section.Text;

            JArray subSections = new JArray();
            foreach (var subSection in section.SubSections)
            {
                subSections.Add(SerializeSection(subSection));
            }

            json.Add("SubSections", subSections);

            SerializeAdditionalProperties(json, section.AdditionalProperties);

            return json;
        }
    }
}
