/*
 * Holds four physician name fields and extra JSON-text properties, and supports copying, value
 * comparison and an emptiness test. Equals treats null and empty strings alike, then compares the
 * extra properties through TargetApplicationState's helper. ContainsMeaningfulData is true once
 * any field or meaningful extra property is filled.
 */
using FDScriptingContract.Supporting;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FDScriptingContract.ApplicationState
{
    [ComVisible(true)]
    public partial class Physician
    {
        public Dictionary<string, string> AdditionalProperties { get; } = new Dictionary<string, string>();

        public string Attending { get; set; }
        public string Admitting { get; set; }
        public string PCP { get; set; }
        /// <summary>
        /// Stored as one string; Equals and the serializer treat it like the other name fields.
        /// </summary>
        public string Consultants { get; set; }


        public bool ContainsMeaningfulData()
        {
            return ContainsMeaningfulData(this);
        }

        /// <summary>
        /// A field-by-field copy is enough because every field is a string. The extra properties go
        /// into the clone's own dictionary, so later edits to one do not reach the other.
        /// </summary>
        public Physician Clone()
        {
            var clone = new Physician();
            clone.Attending = Attending;
            clone.Admitting = Admitting;
            clone.PCP = PCP;
            clone.Consultants = Consultants;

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

            if (!(obj is Physician objPhysician))
            {
                return false;
            }

            // Example: Attending null here and "" on the other side counts as equal, while "Ab"
            // and "ab" do not, because the comparison is ordinal.
            if (!EmptyIsNullComparer.AreEquivalent(Attending, objPhysician.Attending))
            {
                return false;
            }

            if (!EmptyIsNullComparer.AreEquivalent(Admitting, objPhysician.Admitting))
            {
                return false;
            }

            if (!EmptyIsNullComparer.AreEquivalent(PCP, objPhysician.PCP))
            {
                return false;
            }

            if (!EmptyIsNullComparer.AreEquivalent(Consultants, objPhysician.Consultants))
            {
                return false;
            }

            return TargetApplicationState.AreAdditionalPropertiesEqual(AdditionalProperties, objPhysician.AdditionalProperties);
        }

        [ComVisible(false)]
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Null gives false; otherwise the first non-empty field returns true before the extra
        /// properties are looked at.
        /// </summary>
        public static bool ContainsMeaningfulData(Physician physician)
        {
            if (physician == null) return false;

            if (!string.IsNullOrEmpty(physician.Attending))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(physician.Admitting))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(physician.PCP))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(physician.Consultants))
            {
                return true;
            }

            if (TargetApplicationState.DoAdditionalPropertiesContainsMeaningfulData(physician.AdditionalProperties))
            {
                return true;
            }

            return false;
        }
    }
}
