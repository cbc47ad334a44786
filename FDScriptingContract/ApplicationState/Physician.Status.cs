
namespace FDScriptingContract.ApplicationState
{
    /// <summary>
    /// JSON deserialization object for a particular application state state component.
    /// NOTE: This class encapsulates the "status" object returned from the appstate/component REST API.
    /// </summary>
    public partial class Physician
    {
        /// <summary>
        /// All identifiers are strings and start as null.
        /// </summary>
        public string FirstName { get; set; } = null;
        public string LastName { get; set; } = null;
        public string ID { get; set; } = null;
        public string NPI { get; set; } = null;
        public string DEA { get; set; } = null;
        public string UPIN { get; set; } = null;
        public string PersonnelProviderID { get; set; } = null;
        public string Email { get; set; } = null;
    }
}
