using System;
using System.Diagnostics.CodeAnalysis;
using ApplicationControl.Core.Echo;
using ApplicationControl.Core.Extensions;
using Interop.AnyModalCaptureCLR;
using ApplicationControl.Core.Profile;
using ApplicationInterfaceLib.Core;

namespace ApplicationControl.Core
{
    public class UserSessionDetails
    {
        public event EventHandler AccountSettingsUpdated;
        /// <summary>
        /// Static and set once at type initialization, so it is shared by every instance and Clear
        /// leaves it untouched.
        /// </summary>
        public static DateTime LaunchDateTime = DateTime.UtcNow;

        private UserAccountSettings _accountSettings;

        public SSOApplication SsoSourceApp { get; set; }

        public bool IsSSOLogin => SsoSourceApp != SSOApplication.None;

        public LoginOrigin Origin { get; set; }

        /// <summary>
        /// True for every origin other than the three NetLogin values, including NoOrigin after
        /// Clear.
        /// </summary>
        public bool IsExternalLogin => Origin != LoginOrigin.NetLogin && Origin != LoginOrigin.NetLoginDomain &&
                                       Origin != LoginOrigin.NetLoginWinUser;

        public bool IsAdmin { get; set; }

        [ExcludeFromCodeCoverage]
        public virtual bool IsGroup { get; set; }

        /// <summary>
        /// in simple terms impersonation happens when an administrator is logging in as another user
        /// </summary>
        public bool IsImpersonation { get; set; }

        public bool IsOfflineFallbackMode => Origin == LoginOrigin.OfflineFallback;

        public bool IsMobileOnly { get; set; }

        public string LoginName { get; set; }
        //speakerId is not the FD terminology because speakerId is completely ambiguous - speaker ids are used for many different things (both human and non-human)

        /// <summary>
        /// This is the OID of user on whose behalf this session
        /// was established (if login/password was used).  It will
        /// be the same as the login name if sso account (ie oid without
        /// domain info) was used to log in.  If this session was
        /// established with a device id/openid, then this session 
        /// represents an application speaker account and the info 
        /// here is not used.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public virtual IObjectId SpeakerOid { get; set; }

        public string Location { get; set; }

        public UserDefaults UserDefaults { get; set; }

        /// <summary>
        /// Depends only on LoginName, so after Clear this is always false.
        /// </summary>
        public bool IsUserLoggedIn => LoginName != null;

        public UserAccountSettings AccountSettings
        {
            get => _accountSettings;
            set
            {
                // Raises AccountSettingsUpdated only when the reference changes to a non-null
                // value; setting it to null raises nothing.
                bool callback = (value != _accountSettings);
                _accountSettings = value;

                if (callback && value != null)
                    AccountSettingsUpdated?.Invoke(this, null);
            }
        }

        public IServerConnection ServerConnection { get; set; }

        private bool _areUserSettingsAvailable;
        public event EventHandler UserSettingsAvailable;

        public bool AreUserSettingsAvailable
        {
            get => _areUserSettingsAvailable;
            set
            {
                bool callback = (value != _areUserSettingsAvailable);
                _areUserSettingsAvailable = value;

                // Fires only on a false-to-true change; resetting to false raises nothing.
                if (callback)
                {
                    if (value)
                        UserSettingsAvailable?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private bool _arePublishedSettingsAvailable;
        public event EventHandler PublishedSettingsAvailable;

        public bool ArePublishedSettingsAvailable
        {
            get => _arePublishedSettingsAvailable;
            set
            {
                bool callback = (value != _arePublishedSettingsAvailable);
                _arePublishedSettingsAvailable = value;

                // Fires under the same rule as user settings; Clear leaves this flag unchanged.
                if (callback)
                {
                    if (value)
                        PublishedSettingsAvailable?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public Echo.CapdProperties CapdProperties;

        public event EventHandler SettingsCleared;

        public UserSessionDetails()
        {
            // ServerConnection is still null here, so only the field resets apply.
            Clear();
        }

        public void Clear()
        {
            SsoSourceApp = SSOApplication.None;
            Origin = LoginOrigin.NoOrigin;
            IsAdmin = false;
            IsGroup = false;
            IsImpersonation = false;
            IsMobileOnly = false;
            LoginName = null;
            SpeakerOid = null;
            Location = null;
            UserDefaults = null;
            // Setting null raises no AccountSettingsUpdated, so SettingsCleared below is the only
            // notice.
            AccountSettings = null;
            if (ServerConnection != null)
            {
                // Credentials are nulled on the object Clone returns, and these assignments leave
                // the previously held instance untouched.
                ServerConnection = ServerConnection.Clone();
                // Powerful S1 credential should not exist in memory once a user is logged in.
                // Also, it is ok to still have S1, AM, and has_mobility flags here.
                ServerConnection.userName = null;
                ServerConnection.password = null;
            }

            AreUserSettingsAvailable = false;
            CapdProperties = CapdProperties.SignedOffDefaults;
            // Raised last so handlers see every field already reset.
            SettingsCleared?.Invoke(this, EventArgs.Empty);
        }
    }
}
