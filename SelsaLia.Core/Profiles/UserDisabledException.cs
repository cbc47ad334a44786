using System;

namespace SelsaLia.Core.Profiles
{
    /// <summary>
    /// The server holds the account but has disabled it.
    /// </summary>
    public class UserDisabledException : Exception
    {
        public UserDisabledException(string loginName)
            : base($"The account '{loginName}' is disabled.")
        {
        }
    }
}
