namespace DesktopDictation.EmrApplicationMonitoring
{
    /// <summary>
    /// The patient open in the target/EMR application.
    /// </summary>
    public class EmrPatient
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MRN { get; set; }
    }
}
