using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FDScriptingContract.ApplicationState
{
    /// <summary>
    /// JSON deserialization object for a particular application state state component.
    /// NOTE: This class encapsulates the "status" object returned from the appstate/component REST API.
    /// </summary>
    [ComVisible(true)]
    public class Physician
    {
        /// <summary>
        /// All identifiers are strings and start as null. Only non-empty values count as data.
        /// </summary>
        public string FirstName { get; set; } = null;
        public string LastName { get; set; } = null;
        public string ID { get; set; } = null;
        public string NPI { get; set; } = null;
        public string DEA { get; set; } = null;
        public string UPIN { get; set; } = null;
        public string PersonnelProviderID { get; set; } = null;
        public string Email { get; set; } = null;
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
        public Physician Clone()
        {
            // Strings copy by reference because they are immutable. The dictionary gets its own
            // entries.
            var physician = new Physician();
            physician.FirstName = this.FirstName;
            physician.LastName = this.LastName;
            physician.ID = this.ID;
            physician.NPI = this.NPI;
            physician.DEA = this.DEA;
            physician.UPIN = this.UPIN;
            physician.PersonnelProviderID = this.PersonnelProviderID;
            physician.Email = this.Email;

            foreach (var additionalProperty in this.AdditionalProperties)
            {
                physician.AdditionalProperties[additionalProperty.Key] = additionalProperty.Value;
            }

            return physician;
        }

        public override bool Equals(object obj)
        {
            // A reference match returns true before any field is compared.
            if (obj == this)
            {
                return true;
            }

            var physician = obj as Physician;
            if (physician == null)
            {
                return false;
            }

            // Each comparison is ordinal and case-sensitive, and null differs from "".
            if (FirstName != physician.FirstName)
            {
                return false;
            }

            if (LastName != physician.LastName)
            {
                return false;
            }

            if (ID != physician.ID)
            {
                return false;
            }

            if (NPI != physician.NPI)
            {
                return false;
            }

            if (DEA != physician.DEA)
            {
                return false;
            }

            if (UPIN != physician.UPIN)
            {
                return false;
            }

            if (PersonnelProviderID != physician.PersonnelProviderID)
            {
                return false;
            }

            if (Email != physician.Email)
            {
                return false;
            }

            // This is reached only when all eight string fields match.
            return TargetApplicationState.AreAdditionalPropertiesEqual(AdditionalProperties, physician.AdditionalProperties);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Checks to see if there are meaningful parameters in the instance
        /// </summary>
        /// <param name="physician"></param>
        /// <returns>Indicates if there are meaningful parameters in the instance</returns>
        public static bool ContainsMeaningfulData(Physician physician)
        {
            // A null physician counts as having no data.
            if (physician == null)
            {
                return false;
            }

            // The first non-empty field returns true. The order of the checks does not change the
            // result.
            if (!string.IsNullOrEmpty(physician.FirstName))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(physician.LastName))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(physician.ID))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(physician.NPI))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(physician.DEA))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(physician.UPIN))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(physician.PersonnelProviderID))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(physician.Email))
            {
                return true;
            }

            // Any additional entry counts, even with an empty value.
            if (TargetApplicationState.DoAdditionalPropertiesContainsMeaningfulData(physician.AdditionalProperties))
            {
                return true;
            }

            return false;
        }
    }
}
