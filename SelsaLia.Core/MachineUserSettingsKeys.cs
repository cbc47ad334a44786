namespace SelsaLia.Core
{
    /// <summary>
    /// Names of the entries kept in ApplicationControl.Core.MachineUserSettings (this machine's
    /// per-user settings file), as the string each one is stored under.
    /// </summary>
    public static class MachineUserSettingsKeys
    {
        /// <summary>
        /// The version the remote-desktop connector last reported.
        /// </summary>
        public static readonly string ConnectorVersion = "ConnectorVersion";

        /// <summary>
        /// The pill's place on screen, also kept per login name as "name_PillFloatingLocation".
        /// </summary>
        public static readonly string PillFloatingLocation = "PillFloatingLocation";
        public static readonly string PillPreviousStyle = "PillPreviousStyle";

        /// <summary>
        /// What AutoLogin keeps to sign the last user in at the next start. The password is stored
        /// only protected (encrypted for this user on this machine), with its salt beside it.
        /// </summary>
        public static readonly string AutoLoginUserName = "AutoLogin.UserName";
        public static readonly string AutoLoginAccount = "AutoLogin.Account";
        public static readonly string AutoLoginPassword = "AutoLogin.Password";
        public static readonly string AutoLoginPasswordSalt = "AutoLogin.PasswordSalt";

        /// <summary>
        /// LocalCredentialVerifier's record of a user's last accepted password, kept per login name
        /// as "name_LocalCredential": the speaker id, a salt and a salted hash, never the password.
        /// </summary>
        public static readonly string LocalCredential = "LocalCredential";
    }
}
