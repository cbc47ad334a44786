/*
 * Event data for an updated SSO user, deriving the user id and account name from SsoSettings and
 * serializing a summary of them to JSON.
 */
using System;
using Newtonsoft.Json;

namespace ApplicationInterfaceLib.Core
{
    public class SSOUserUpdatedArgs : EventArgs
    {
        public SSOApplication Source;
        public LoginOrigin Origin;
        public SSOSettings SsoSettings;
        public LDAPSettings LdapSettings;
        public string UserPwd = string.Empty;
        private string _userId;

        public SSOUserUpdatedArgs(string userId, SSOApplication source, LoginOrigin origin, SSOSettings ssoSettings,
            LDAPSettings ldapSettings)
        {
            // Trimmed once here; null becomes empty, which makes NoUser true.
            _userId = userId?.Trim() ?? string.Empty;
            Source = source;
            Origin = origin;
            SsoSettings = ssoSettings;
            LdapSettings = ldapSettings;
        }

        /// <summary>
        /// Needs SsoSettings to be non-null, as do NoUser and B2BAccount.
        /// </summary>
        public string UserId => SsoSettings.UppercaseUsername ? _userId.ToUpper() : _userId;

        public bool NoUser => string.IsNullOrEmpty(UserId);

        public string B2BAccount
        {
            get
            {
                // Name "Main" with a Source named X gives "MainXSSO"; a blank Name falls back to
                // Account.
                if (!string.IsNullOrWhiteSpace(SsoSettings.Name))
                    return SsoSettings.Name + Source + "SSO";
                return SsoSettings.Account;
            }
        }

        public object ToJsonObj()
        {
            // Enums are sent as their names, and UserPwd is left out.
            return new {UserId, B2BAccount, Origin = Origin.ToString(), Source = Source.ToString(), SsoSettings, LdapSettings}; 
        }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(ToJsonObj());
        }

        public static SSOApplication ParseApplication(string appString)
        {
            var source = SSOApplication.None;
            // Blank input gives None; text that names no member gives Unknown.
            if (!string.IsNullOrWhiteSpace(appString) && !Enum.TryParse(appString, out source))
                source = SSOApplication.Unknown;
            return source;
        }
    }
}
