/*
 * Turns a TargetApplicationState into a JSON string by building a Newtonsoft JObject tree.
 * Serialize calls one helper per part. Each helper returns null for a missing part, writes the
 * part's fixed fields, then merges its AdditionalProperties through SerializeAdditionalProperties.
 * Document sections recurse through SerializeSection for nested subsections. Because the fixed
 * fields go in first, an additional property with the same name as a fixed field makes the whole
 * call throw.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace FDScriptingContract.ApplicationState
{
    public static class ApplicationStateSerializer
    {
        /// <summary>
        /// The state must not be null, since its parts are read without a check. A null part comes
        /// out as a JSON null property, so the six fixed top-level keys are always written.
        /// prettyPrint only switches between indented and single-line output.
        /// </summary>
        public static string Serialize(TargetApplicationState state, bool prettyPrint = false)
        {
            JObject obj = new JObject();
            obj.Add("Patient", SerializePatient(state.Patient));
            obj.Add("Physician", SerializePhysician(state.Physician));
            obj.Add("User", SerializeUser(state.User));
            obj.Add("TargetApplication", SerializeTargetApplication(state.TargetApplication));
            obj.Add("Document", SerializeDocument(state.Document));
            obj["AppSchema"] = state.AppSchema;
            SerializeAdditionalProperties(obj, state.AdditionalProperties);

            return obj.ToString(prettyPrint ? Newtonsoft.Json.Formatting.Indented: Newtonsoft.Json.Formatting.None);
        }

        public static JObject SerializePatient(Patient patient)
        {
            if (patient == null) return null;

            var patientObj = new JObject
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

            SerializeAdditionalProperties(patientObj, patient.AdditionalProperties);

            return patientObj;
        }

        public static JObject SerializePhysician(Physician physician)
        {
            if (physician == null) return null;

            var physObj = new JObject
            {
                ["Attending"] = physician.Attending,
                ["Admitting"] = physician.Admitting,
                ["PCP"] = physician.PCP,
                ["Consultants"] = physician.Consultants
            };

            SerializeAdditionalProperties(physObj, physician.AdditionalProperties);

            return physObj;
        }

        public static JObject SerializeUser(User user)
        {
            if (user == null) return null;

            var userObj = new JObject
            {
                ["Name"] = user.Name,
                ["ID"] = user.ID,
                ["OID"] = user.OID,
                ["Module"] = user.Module,
                ["WorkType"] = user.WorkType,
                ["Mode"] = user.Mode
            };

            SerializeAdditionalProperties(userObj, user.AdditionalProperties);
            return userObj;
        }

        public static JObject SerializeTargetApplication(TargetApplication app)
        {
            if (app == null) return null;

            var appObj = new JObject
            {
                ["Name"] = app.Name,
                ["Version"] = app.Version
            };

            SerializeAdditionalProperties(appObj, app.AdditionalProperties);

            return appObj;
        }

        public static JObject SerializeDocument(DocumentSections doc)
        {
            if (doc == null) return null;

            var docObj = new JObject();
            docObj["DocumentID"] = doc.DocumentID;

            // Sections keep their list order, and a null entry becomes a JSON null item in the
            // array.
            var sectionArr = new JArray();
            foreach (var section in doc.Sections)
            {
                sectionArr.Add(SerializeSection(section));
            }
            docObj.Add("Sections", sectionArr);

            SerializeAdditionalProperties(docObj, doc.AdditionalProperties);

            return docObj;
        }

        public static void SerializeAdditionalProperties(JObject parentObject, Dictionary<string, string> props)
        {
            if (props == null) return;
            // Each value must be JSON text, not a plain string: "42" becomes a number, text
            // wrapped in its own quotes becomes a string, and a bare word makes JToken.Parse
            // throw. JObject.Add also throws if the key already exists in parentObject, including
            // keys the caller wrote before this call. A null props is simply skipped.
            foreach (var prop in props)
            {
                parentObject.Add(prop.Key, JToken.Parse(prop.Value));
            }
        }

        /// <summary>
        /// Writes Name and Text, then each subsection by calling itself, so the JSON nesting
        /// mirrors the SubSections tree to any depth. A null section yields null.
        /// </summary>
        private static JObject SerializeSection(Section section)
        {
            if (section == null) return null;

            var sectionObj = new JObject();
            sectionObj["Name"] = section.Name;
            sectionObj["Text"] = section.Text;

            var subSectionArr = new JArray();
            foreach (var sub in section.SubSections)
            {
                subSectionArr.Add(SerializeSection(sub));
            }
            sectionObj.Add("SubSections", subSectionArr);

            SerializeAdditionalProperties(sectionObj, section.AdditionalProperties);

            return sectionObj;
        }

    }
}
