using System;

namespace FDScriptingContract.ApplicationState
{
    /// <summary>
    /// JSON deserialization object for a particular application state state component.
    /// NOTE: This class encapsulates the "status" object returned from the appstate/component REST API.
    /// </summary>
    public partial class Patient
    {
        /// <summary>
        /// Age and ID are nullable so that "not given" is distinct from 0. DateOfBirth is nullable
        /// for the same reason.
        /// </summary>
        public string AttendingPhysician { get; set; } = null;
        public int? Age { get; set; } = null;
        public DateTime? DateOfBirth { get; set; } = null;
        public int? ID { get; set; } = null;
        public string Sex { get; set; } = null;
        public string LoadedState { get; set; } = null;
        /// <summary>
        /// The flags default to false.
        /// </summary>
        public bool MPIPatientLoaded { get; set; } = false;
        public bool IsUnidentified { get; set; } = false;
    }
}
