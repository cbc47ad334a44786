/*
 * Gathers the patient, user, physician, target application and document parts, a schema name and
 * extra JSON-text properties into one state. It offers value comparison, deep copying and an
 * emptiness test over all of them, and each operation defers to the matching method on each part.
 * The class also holds the two static helpers that the parts use for their AdditionalProperties:
 * one decides whether any value carries data, and the other compares two dictionaries.
 */
using FDScriptingContract.Supporting;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace FDScriptingContract.ApplicationState
{
    [ComVisible(true)]
    public class TargetApplicationState
    {
        /// <summary>
        /// Public writable fields, unlike the parts' getter-only dictionaries, so any of them may
        /// be set to null; Equals, Clone and ContainsMeaningfulData all allow for that.
        /// </summary>
        public Patient Patient = new Patient();
        public User User = new User();
        public Physician Physician = new Physician();
        public TargetApplication TargetApplication = new TargetApplication();
        public DocumentSections Document = new DocumentSections();
        /// <summary>
        /// Default schema name; Equals treats a null and an empty value as the same.
        /// </summary>
        public string AppSchema = "GenericSections";
        public Dictionary<string, string> AdditionalProperties = new Dictionary<string, string>();

        public bool ContainsMeaningfulData()
        {
            return ContainsMeaningfulData(this);
        }

        [ComVisible(false)]
        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }

            if (!(obj is TargetApplicationState stateToCompare))
            {
                return false;
            }

            // Reference equality comes first, which also covers both parts being null. Otherwise a
            // null part here is unequal, and a null part on the other side fails the type test
            // inside the part's Equals.
            if (Patient != stateToCompare.Patient)
            {
                if (Patient == null || !Patient.Equals(stateToCompare.Patient))
                {
                    return false;
                }
            }

            if (User != stateToCompare.User)
            {
                if (User == null || !User.Equals(stateToCompare.User))
                {
                    return false;
                }
            }

            if (Physician != stateToCompare.Physician)
            {
                if (Physician == null || !Physician.Equals(stateToCompare.Physician))
                {
                    return false;
                }
            }

            if (TargetApplication != stateToCompare.TargetApplication)
            {
                if (TargetApplication == null || !TargetApplication.Equals(stateToCompare.TargetApplication))
                {
                    return false;
                }
            }

            if (Document != stateToCompare.Document)
            {
                if (Document == null || !Document.Equals(stateToCompare.Document))
                {
                    return false;
                }
            }

            if (!EmptyIsNullComparer.AreEquivalent(AppSchema, stateToCompare.AppSchema))
            {
                return false;
            }

            return AreAdditionalPropertiesEqual(AdditionalProperties, stateToCompare.AdditionalProperties);
        }

        [ComVisible(false)]
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Every part is cloned through its own Clone. Null parts and a null dictionary stay null
        /// in the copy instead of being replaced by fresh empty ones.
        /// </summary>
        public TargetApplicationState Clone()
        {
            var clone = new TargetApplicationState();
            clone.Patient = Patient?.Clone();
            clone.User = User?.Clone();
            clone.Physician = Physician?.Clone();
            clone.TargetApplication = TargetApplication?.Clone();
            clone.Document = Document?.Clone();
            clone.AppSchema = AppSchema;

            if (AdditionalProperties is null)
            {
                clone.AdditionalProperties = null;
            }
            else
            {
                clone.AdditionalProperties = new Dictionary<string, string>();
                foreach (var appState in AdditionalProperties)
                {
                    clone.AdditionalProperties[appState.Key] = appState.Value;
                }
            }

            return clone;
        }

        /// <summary>
        /// Values are JSON text, so the exact strings for an empty JSON string, object or array
        /// count as no data. Example: {a: "[]", b: ""} gives false, while {a: "0"} gives true. "{
        /// }" with a space counts as data, because only exact matches are excluded.
        /// </summary>
        public static bool DoAdditionalPropertiesContainsMeaningfulData(Dictionary<string, string> list)
        {
            if (list == null) return false;

            return list.Any(i => !string.IsNullOrEmpty(i.Value)
                                    && i.Value != "\"\"" // Any sanitation changs in the future need to be added here.
                                    && i.Value != "{}"
                                    && i.Value != "[]");
        }

        /// <summary>
        /// Null matches only null. With equal counts, each key of the first dictionary is looked up
        /// in the second; a missing key throws KeyNotFoundException, which the catch turns into
        /// false. Example: {a: "1"} against {b: "1"} has equal counts but fails on the lookup.
        /// Values are compared as exact strings, so "1" and " 1" differ.
        /// </summary>
        public static bool AreAdditionalPropertiesEqual(Dictionary<string, string> firstList, Dictionary<string, string> secondList)
        {
            try
            {
                if (firstList == null)
                {
                    return secondList == null;
                }

                if (secondList == null)
                {
                    return false;
                }

                if (firstList == secondList)
                {
                    return true;
                }

                if (firstList.Count != secondList.Count)
                {
                    return false;
                }

                foreach (var key in firstList.Keys)
                {
                    if (firstList[key] != secondList[key])
                    {
                        return false;
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the parts in order and returns true at the first one with data. An object fresh
        /// from the constructor gives false, because AppSchema is not examined.
        /// </summary>
        public static bool ContainsMeaningfulData(TargetApplicationState state)
        {
            if (state == null) return false;

            if (Patient.ContainsMeaningfulData(state.Patient))
            {
                return true;
            }

            if (ApplicationState.User.ContainsMeaningfulData(state.User))
            {
                return true;
            }

            if (Physician.ContainsMeaningfulData(state.Physician))
            {
                return true;
            }

            if (ApplicationState.TargetApplication.ContainsMeaningfulData(state.TargetApplication))
            {
                return true;
            }

            if (DocumentSections.ContainsMeaningfulData(state.Document))
            {
                return true;
            }

            if (DoAdditionalPropertiesContainsMeaningfulData(state.AdditionalProperties))
            {
                return true;
            }

            return false;
        }
    }
}
