/*
 * Settings for one SSO application; UppercaseUsername and Name shape the user id and account in
 * SSOUserUpdatedArgs.
 */
namespace ApplicationInterfaceLib.Core
{
    public class SSOSettings
    {
        public string Application;
        public string InitString;
        public string Account;
        public string AuthKey;
        public bool UppercaseUsername;
        public bool FDUsernameOnly;
        public string Name;
    }
}
