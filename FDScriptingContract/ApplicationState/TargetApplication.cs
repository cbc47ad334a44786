/*
 * Records a Name and a Version string plus extra JSON-text properties, and supports copying, value
 * comparison and an emptiness test, all shaped like the other parts of the application state.
 */
using FDScriptingContract.Supporting;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FDScriptingContract.ApplicationState
{
    [ComVisible(true)]
    public class TargetApplication
    {

        public Dictionary<string, string> AdditionalProperties { get; } = new Dictionary<string, string>();
        public string Name { get; set; }
        public string Version { get; set; }


        public bool ContainsMeaningfulData()
        {
            return ContainsMeaningfulData(this);
        }

        /// <summary>
        /// The strings are shared and the extra properties are copied into a new dictionary, so the
        /// clone can be edited without touching this object.
        /// </summary>
        public TargetApplication Clone()
        {
            var clone = new TargetApplication();
            clone.Name = Name;
            clone.Version = Version;

            foreach (var highLevelProperty in AdditionalProperties)
            {
                clone.AdditionalProperties[highLevelProperty.Key] = highLevelProperty.Value;
            }

            return clone;
        }

        [ComVisible(false)]
        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }

            if (!(obj is TargetApplication objTargetApplication))
            {
                return false;
            }

            // A null and an empty Name or Version count as the same; any other difference,
            // including letter case, makes the objects unequal.
            if (!EmptyIsNullComparer.AreEquivalent(Name, objTargetApplication.Name))
            {
                return false;
            }

            if (!EmptyIsNullComparer.AreEquivalent(Version, objTargetApplication.Version))
            {
                return false;
            }

            return TargetApplicationState.AreAdditionalPropertiesEqual(AdditionalProperties, objTargetApplication.AdditionalProperties);
        }

        [ComVisible(false)]
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// True if Name or Version is non-empty, or if an extra property holds a value other than
        /// empty, "", {} or []. A null target gives false.
        /// </summary>
        public static bool ContainsMeaningfulData(TargetApplication target)
        {
            if (target == null) return false;

            if (!string.IsNullOrEmpty(target.Name))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(target.Version))
            {
                return true;
            }

            if (TargetApplicationState.DoAdditionalPropertiesContainsMeaningfulData(target.AdditionalProperties))
            {
                return true;
            }

            return false;
        }
    }
}
