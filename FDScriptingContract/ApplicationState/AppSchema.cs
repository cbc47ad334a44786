using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FDScriptingContract.ApplicationState
{
    /// <summary>
    /// JSON deserialization object for a particular application state state component.
    /// NOTE: This class encapsulates the "status" object returned from the appstate/component REST API.
    /// </summary>
    [ComVisible(true)]
    public class AppSchema
    {
        /// <summary>
        /// This will keep any unrecognized JSON properties that are parsed from a JSON string.
        /// Ideally, this contract definition of this AppSchema will keep us from using 
        /// unrecognized one, but sometimes the new leap-frogs this definition, and we need
        /// to be able to react to those changes without waiting for FD to have its turn at
        /// updating.
        /// It had been there since v1.0, but now it is saved and sent.
        /// </summary>
        public Dictionary<string, string> AdditionalProperties { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Checks to see if there are meaningful parameters in the instance
        /// </summary>
        /// <returns>Indicates if there are meaningful parameters in the instance</returns>
        public bool ContainsMeaningfulData()
        {
            return ContainsMeaningfulData(this);
        }

        /// <summary>
        /// Creates a copy of current instance
        /// </summary>
        /// <returns>The copied version.</returns>
        public AppSchema Clone()
        {
            // The extra properties are the only state, so copying them copies everything.
            var appSchema = new AppSchema();
            foreach (var additionalProperty in this.AdditionalProperties)
            {
                appSchema.AdditionalProperties[additionalProperty.Key] = additionalProperty.Value;
            }

            return appSchema;
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }

            var appSchema = obj as AppSchema;
            if (appSchema == null)
            {
                return false;
            }

            // With no typed fields, equality rests entirely on the two-way property comparison.
            // Two empty schemas are equal.
            return TargetApplicationState.AreAdditionalPropertiesEqual(AdditionalProperties, appSchema.AdditionalProperties);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Checks to see if there are meaningful parameters in the instance
        /// </summary>
        /// <param name="appSchema"></param>
        /// <returns>Indicates if there are meaningful parameters in the instance</returns>
        public static bool ContainsMeaningfulData(AppSchema appSchema)
        {
            // A null schema counts as having no data.
            if (appSchema == null)
            {
                return false;
            }

            // Data is present only if the dictionary has at least one entry.
            if (TargetApplicationState.DoAdditionalPropertiesContainsMeaningfulData(appSchema.AdditionalProperties))
            {
                return true;
            }

            return false;
        }
    }
}
