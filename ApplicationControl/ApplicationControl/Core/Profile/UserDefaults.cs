/*
 * Password policy defaults: a reuse limit of 6, expiry after 90 days and 3 grace logins from a
 * location, with the minimum length set by complexity.
 */
namespace ApplicationControl.Core.Profile {
    public class UserDefaults {
        public const int MIN_LEN_COMPLEX_PASSWORD = 8;
        public const int MIN_LEN_SIMPLE_PASSWORD = 4;

        public int MinPasswordLength { get; set; }
        public bool RequireComplexPassword { get; set; }
        public int ReuseLimit { get; set; }
        public int ExpireInDays { get; set; }
        public bool DoesntExpire { get; set; }
        public int GraceLoginsFromLocation { get; set; }

        /// <summary>
        /// A reuse limit of zero or below means a password may never be reused.
        /// </summary>
        public bool NotReusable => ReuseLimit < 1;

        /// <summary>
        /// Leaves MinPasswordLength at 0 and complexity off; the other constructor sets both.
        /// </summary>
        public UserDefaults() {
            ReuseLimit = 6;
            ExpireInDays = 90;
            GraceLoginsFromLocation = 3;
        }

        public UserDefaults(bool requireComplex) : this() {
            RequireComplexPassword = requireComplex;
            MinPasswordLength = requireComplex ? MIN_LEN_COMPLEX_PASSWORD : MIN_LEN_SIMPLE_PASSWORD;
        }
    }
}
