using System;

namespace Echo.Contract
{
    /// <summary>
    /// Raised when the patient in context changes.
    /// </summary>
    public class PatientContextChangedEventArgs : EventArgs
    {
    }
}
