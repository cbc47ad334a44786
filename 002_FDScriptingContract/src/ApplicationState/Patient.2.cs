using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FDScriptingContract.ApplicationState
{
    /// <summary>
    /// JSON deserialization object for a particular application state state component.
    /// NOTE: This class encapsulates the "status" object returned from the appstate/component REST API.
    /// </summary>
    [ComVisible(true)]
    public class Patient
    {
        /// <summary>
        /// Age and ID are nullable so that "not given" is distinct from 0. DateOfBirth is nullable
        /// for the same reason.
        /// </summary>
        public string AttendingPhysician { get; set; } = null;
        public int? Age { get; set; } = null;
        public DateTime? DateOfBirth { get; set; } = null;
        public string FirstName { get; set; } = null;
        public int? ID { get; set; } = null;
        public string LastName { get; set; } = null;
        public string Sex { get; set; } = null;
        public string LoadedState { get; set; } = null;
        /// <summary>
        /// The flags default to false and are not used by ContainsMeaningfulData.
        /// </summary>
        public bool MPIPatientLoaded { get; set; } = false;
        public bool IsUnidentified { get; set; } = false;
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
        public Patient Clone()
        {
            // Nullable values and strings copy by assignment. Only the dictionary needs
            // entry-by-entry copying.
            var patient = new Patient();
            patient.AttendingPhysician = this.AttendingPhysician;
            patient.Age = this.Age;
            patient.DateOfBirth = this.DateOfBirth;
            patient.FirstName = this.FirstName;
            patient.ID = this.ID;
            patient.LastName = this.LastName;
            patient.Sex = this.Sex;
            patient.LoadedState = this.LoadedState;
            patient.MPIPatientLoaded = this.MPIPatientLoaded;
            patient.IsUnidentified = this.IsUnidentified;

            foreach (var additionalProperty in this.AdditionalProperties)
            {
                patient.AdditionalProperties[additionalProperty.Key] = additionalProperty.Value;
            }

            return patient;
        }

        public override bool Equals(object obj)
        {
            // A reference match returns true before any field is compared.
            if (obj == this)
            {
                return true;
            }

            var patient = obj as Patient;
            if (patient == null)
            {
                return false;
            }

            if (AttendingPhysician != patient.AttendingPhysician)
            {
                return false;
            }

            // Nullable comparison treats two nulls as equal and null as different from any value,
            // including 0.
            if (Age != patient.Age)
            {
                return false;
            }

            // DateTime equality compares ticks only, so the same instant with a different Kind is
            // still equal.
            if (DateOfBirth != patient.DateOfBirth)
            {
                return false;
            }

            if (FirstName != patient.FirstName)
            {
                return false;
            }

            if (ID != patient.ID)
            {
                return false;
            }

            if (LastName != patient.LastName)
            {
                return false;
            }

            if (Sex != patient.Sex)
            {
                return false;
            }

            if (LoadedState != patient.LoadedState)
            {
                return false;
            }

            if (MPIPatientLoaded != patient.MPIPatientLoaded)
            {
                return false;
            }

            if (IsUnidentified != patient.IsUnidentified)
            {
                return false;
            }

            // The flags are compared above, even though they are ignored when checking for data.
            return TargetApplicationState.AreAdditionalPropertiesEqual(AdditionalProperties, patient.AdditionalProperties);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Checks to see if there are meaningful parameters in the instance
        /// </summary>
        /// <param name="patient"></param>
        /// <returns>Indicates if there are meaningful parameters in the instance</returns>
        public static bool ContainsMeaningfulData(Patient patient)
        {
            // A null patient counts as having no data.
            if (patient == null)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(patient.AttendingPhysician))
            {
                return true;
            }

            // A null Age makes this comparison false, so both null and 0 read as unset. Age = 1
            // counts.
            if (patient.Age > 0)
            {
                return true;
            }

            // Any date counts, even DateTime.MinValue.
            if (patient.DateOfBirth.HasValue)
            {
                return true;
            }

            if (!string.IsNullOrEmpty(patient.FirstName))
            {
                return true;
            }

            // As with Age, a null, zero or negative ID does not count.
            if (patient.ID > 0)
            {
                return true;
            }

            if (!string.IsNullOrEmpty(patient.LastName))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(patient.Sex))
            {
                return true;
            }

            // NOTE: We don't use .LoadedState, .MPIPatientLoaded, nor .IsUnidentified,
            // NOTE: because we can't assume they were set in App.ApplicationState.

            if (TargetApplicationState.DoAdditionalPropertiesContainsMeaningfulData(patient.AdditionalProperties))
            {
                return true;
            }

            return false;
        }
    }
}
