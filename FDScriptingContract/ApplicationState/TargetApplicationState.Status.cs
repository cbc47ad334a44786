using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FDScriptingContract.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace FDScriptingContract.ApplicationState
{
    /// <summary>
    /// JSON deserialization object for a particular application state state component.
    /// NOTE: This class encapsulates the "status" object returned from the appstate/component REST API.
    /// </summary>
    [ComVisible(true)]
    public class TargetApplicationState
    {
        /// <summary>
        /// The JSON names are camelCase and differ from the C# names. Renaming a C# property keeps
        /// the JSON name, but changing PropertyName breaks payload compatibility.
        /// </summary>
        [JsonProperty(PropertyName = "patient")]
        public Patient Patient { get; set; } = null;

        [JsonProperty(PropertyName = "document")]
        public Document Document { get; set; } = null;

        [JsonProperty(PropertyName = "user")]
        public User User { get; set; } = null;

        [JsonProperty(PropertyName = "physician")]
        public Physician Physician { get; set; } = null;

        [JsonProperty(PropertyName = "application")]
        public Application Application { get; set; } = null;

        [JsonProperty(PropertyName = "appSchema")]
        public AppSchema AppSchema { get; set; } = null;

        /// <summary>
        /// This will keep any unrecognized JSON properties that are parsed from a JSON string.
        /// Ideally, this contract definition of Target App State will keep us from using
        /// unrecognized one, but sometimes the new leap-frogs this definition, and we need
        /// to be able to react to those changes without waiting for FD to have its turn at
        /// updating.
        /// It had been there since v1.0, but now it is saved and sent.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> AdditionalProperties { get; } = new Dictionary<string, JToken>();

        /// <summary>
        /// Checks to see if there are meaningful parameters in the instance
        /// </summary>
        /// <returns> True of any of the sub-components have meaningful data.</returns>
        public bool ContainsMeaningfulData()
        {
            // The static overloads are used so that null components count as empty instead of
            // throwing.
            return
                Patient.ContainsMeaningfulData(this.Patient) ||
                Document.ContainsMeaningfulData(this.Document) ||
                User.ContainsMeaningfulData(this.User) ||
                Physician.ContainsMeaningfulData(this.Physician) ||
                Application.ContainsMeaningfulData(this.Application) ||
                AppSchema.ContainsMeaningfulData(this.AppSchema);
        }

        /// <summary>
        /// Checks if the additionalProperties of two components are in accord with each other.
        /// </summary>
        /// <param name="additionalPropertiesA"></param>
        /// <param name="additionalPropertiesB"></param>
        /// <returns> Indicates if additionalProperties of two components are the same.</returns>
        public static bool AreAdditionalPropertiesEqual(IDictionary<string, string> additionalPropertiesA, IDictionary<string, string> additionalPropertiesB)
        {
            // Two null dictionaries are equal, but null and an empty dictionary are not.
            if (additionalPropertiesA == null && additionalPropertiesB == null)
            {
                return true;
            }
            else if (additionalPropertiesA == null || additionalPropertiesB == null)
            {
                return false;
            }

            // Both directions are checked so that extra keys on either side fail. For example,
            // {a:1} against {a:1, b:2} passes this loop and fails the next.
            foreach (var thisAdditionalProperty in additionalPropertiesA)
            {
                // string.Equals is ordinal and case-sensitive. Two null values compare equal.
                if (!additionalPropertiesB.TryGetValue(thisAdditionalProperty.Key, out var otherValue) ||
                    !string.Equals(thisAdditionalProperty.Value, otherValue))
                {
                    return false;
                }
            }

            foreach(var additionalProperty in additionalPropertiesB)
            {
                if (!additionalPropertiesA.TryGetValue(additionalProperty.Key, out var otherValue) ||
                    !string.Equals(additionalProperty.Value, otherValue))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks to see if there are meaningful parameters in additional properties
        /// </summary>
        /// <param name="additionalProperties"></param>
        /// <returns>Indicates if there are meaningful parameters in additionalProperties</returns>
        public static bool DoAdditionalPropertiesContainsMeaningfulData(IDictionary<string, string> additionalProperties)
        {
            // A null dictionary counts as having no data.
            if (additionalProperties == null)
            {
                return false;
            }

            if (additionalProperties.Count == 0)
            {
                return false;
            }

            // Any entry counts, even with an empty value. For example, {"k": ""} returns true.
            return true;
        }
    }
}
