/*
 * Authentication state for a user, defaulting to an enabled account with an unexpired password,
 * three grace logins and DateTime.MaxValue as the expiration date. The cache and
 * unauthenticated-period flags default to false.
 */
using System;

namespace ApplicationControl.Core.Profile {
    public class AuthenticationStatus {
        public bool DirtyCacheForRecreatedUser { get; set; }
        public bool ExceededUnauthenticatedPeriod { get; set; }
        public bool PasswordExpired { get; set; }
        public bool AccountEnabled { get; set; }
        public DateTime ExpirationDate { get; set; }
        public PasswordExpiration PasswordExpiration { get; set; }
        public int GraceLogins { get; set; }

        public AuthenticationStatus() {
            PasswordExpiration = PasswordExpiration.NotExpired;
            AccountEnabled = true;
            PasswordExpired = false;
            GraceLogins = 3;
            ExpirationDate = DateTime.MaxValue;
        }
    }
}
