/*
 * Holds patient identity and visit identifiers plus extra JSON-text properties, and supports
 * copying, value comparison and an emptiness test. Equals treats null and empty strings alike
 * through EmptyIsNullComparer but compares DOB exactly. Both Equals and ContainsMeaningfulData
 * pass the extra properties to the shared helpers on TargetApplicationState. Clone trims DOB to
 * the date alone.
 */
using FDScriptingContract.Supporting;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FDScriptingContract.ApplicationState
{
    [ComVisible(true)]
    public partial class Patient
    {
        /// <summary>
        /// Getter-only, so it is never null; the serializer parses each value as JSON text.
        /// </summary>
        public Dictionary<string, string> AdditionalProperties { get; } = new Dictionary<string, string>();

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Gender { get; set; }
        public DateTime? DOB { get; set; }
        public string MRN { get; set; }
        public string Encounter { get; set; }
        public string OrderID { get; set; }
        public string AccessionID { get; set; }


        /// <summary>
        /// Instance form of the static check further down.
        /// </summary>
        public bool ContainsMeaningfulData()
        {
            return ContainsMeaningfulData(this);
        }

        public Patient Clone()
        {
            var clone = new Patient();
            clone.FirstName = FirstName;
            clone.LastName = LastName;
            clone.Gender = Gender;
            if (DOB != null)
            {
                // The round trip uses the current culture's short date format both ways, so 7
                // March 2020 14:30 becomes 7 March 2020 00:00 with an unspecified kind. With such
                // a time part the clone does not Equals the original, since DOB is compared
                // exactly below.
                clone.DOB = DateTime.Parse(DOB.Value.ToShortDateString()); // convert DateTime to remove time
            }
            clone.MRN = MRN;
            clone.Encounter = Encounter;
            clone.OrderID = OrderID;
            clone.AccessionID = AccessionID;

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

            if (!(obj is Patient objPatient))
            {
                return false;
            }

            if (!EmptyIsNullComparer.AreEquivalent(FirstName, objPatient.FirstName))
            {
                return false;
            }

            if (!EmptyIsNullComparer.AreEquivalent(LastName, objPatient.LastName))
            {
                return false;
            }

            if (!EmptyIsNullComparer.AreEquivalent(MRN, objPatient.MRN))
            {
                return false;
            }

            if (!EmptyIsNullComparer.AreEquivalent(Gender, objPatient.Gender))
            {
                return false;
            }

            if (!EmptyIsNullComparer.AreEquivalent(Encounter, objPatient.Encounter))
            {
                return false;
            }

            if (!EmptyIsNullComparer.AreEquivalent(OrderID, objPatient.OrderID))
            {
                return false;
            }

            if (!EmptyIsNullComparer.AreEquivalent(AccessionID, objPatient.AccessionID))
            {
                return false;
            }

            // Nullable comparison: two nulls match, a null and a value do not, and dates that
            // differ only in time of day are unequal.
            if (DOB != objPatient.DOB)
            {
                return false;
            }

            return TargetApplicationState.AreAdditionalPropertiesEqual(AdditionalProperties, objPatient.AdditionalProperties);
        }

        [ComVisible(false)]
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns true at the first filled field, checking names, gender, DOB and identifiers,
        /// then the extra properties. A DOB equal to DateTime.MinValue counts as unset, so a
        /// patient whose only filled field is that DOB gives false.
        /// </summary>
        public static bool ContainsMeaningfulData(Patient patient)
        {
            if (patient == null) return false;

            if (!string.IsNullOrEmpty(patient.FirstName))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(patient.LastName))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(patient.Gender))
            {
                return true;
            }

            if (patient.DOB.HasValue && patient.DOB.Value != DateTime.MinValue)
            {
                return true;
            }

            if (!string.IsNullOrEmpty(patient.MRN))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(patient.Encounter))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(patient.OrderID))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(patient.AccessionID))
            {
                return true;
            }

            if (TargetApplicationState.DoAdditionalPropertiesContainsMeaningfulData(patient.AdditionalProperties))
            {
                return true;
            }

            return false;

        }
    }
}
