using Interop.AnyModalCaptureCLR;

namespace ApplicationControl.Core.Profile {
    /// <summary>
    /// Augments the model role stored object for a user account with authentication/security related information not
    /// stored in server objects.
    /// </summary>
    public class UserAccountSettings {
        public AuthenticationStatus Status { get; set; }
        public IObjectId UserOid { get; set; }
        public string EmailPrimary { get; set; }
        public string SecurityQuestion1 { get; set; }
        public string SecurityAnswer1 { get; set; }
        /// <summary>
        /// Whether we successfully contacted the server the last time we requested the server settings
        /// </summary>
        public bool SuccessfullyContactedServer { get; set; }

        /// <summary>
        /// Creates a new instance on every read, so callers never share one Status.
        /// </summary>
        public static UserAccountSettings Default => new UserAccountSettings() { Status = new AuthenticationStatus() };
    }
}
