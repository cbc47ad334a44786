/*
 * Holds an immutable set of login details: base URL, user name, password, account and an optional
 * author id. The constructor throws ArgumentException when any of the first four is null or empty,
 * and it stores the author id as given, so that id may be null. Identity rests on the user name
 * alone: equality, both operators, hashing and ToString all use it.
 */
using System;

namespace Echo.Contract
{
    public struct UserCredentials : IEquatable<UserCredentials>
    {
        private readonly string _baseUrl;
        private readonly string _username;
        private readonly string _password;
        private readonly string _account;
        /// <summary>
        /// This is set from the optional oid argument, so it is null unless the caller passes one.
        /// </summary>
        private readonly string _authorOId;

        public UserCredentials(
            string baseUrl,
            string username,
            string password,
            string account,
            string oid = null)
        {
            if (string.IsNullOrEmpty(baseUrl))
            {
                throw new ArgumentException("baseUrl is null or empty.", "baseUrl");
            }

            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentException("username is null or empty.", "username");
            }

            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentException("password is null or empty.", "password");
            }

            if (string.IsNullOrEmpty(account))
            {
                throw new ArgumentException("account is null or empty.", "account");
            }

            _username = username;
            _password = password;
            _account = account;
            _baseUrl = baseUrl;
            _authorOId = oid;
        }

        public string Username { get { return _username; } }

        public string Password { get { return _password; } }

        public string Account { get { return _account; } }

        public string AuthorOId { get { return _authorOId; } }

        public string BaseUrl { get { return _baseUrl; } }

        public bool Equals(UserCredentials other)
        {
            // Ordinal comparison is case-sensitive, so "Ann" and "ann" are different credentials.
            // Two values with the same user name are equal even if their password, account or URL
            // differ.
            return string.CompareOrdinal(_username, other._username) == 0;
        }

        public override bool Equals(object obj)
        {
            return obj is UserCredentials && Equals((UserCredentials)obj);
        }

        public static bool operator ==(UserCredentials userCredentials1,
            UserCredentials userCredentials2)
        {
            return userCredentials1.Equals(userCredentials2);
        }

        public static bool operator !=(UserCredentials userCredentials1,
            UserCredentials userCredentials2)
        {
            return !userCredentials1.Equals(userCredentials2);
        }

        public override int GetHashCode()
        {
            // This matches Equals, which also looks only at the user name, so equal credentials
            // hash alike.
            return _username.GetHashCode();
        }

        public override string ToString()
        {
            // This returns the user name only, so formatting a value with ToString does not
            // include the password.
            return _username;
        }
    }
}
