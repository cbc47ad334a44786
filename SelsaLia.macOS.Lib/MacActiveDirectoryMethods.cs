/*
 * Changes and checks Active Directory passwords for one domain fixed at construction.
 * SetUserPassword looks the account up by SAM account name through a fresh domain
 * PrincipalContext, then changes its password, turning any exception into a result code and a
 * short message. ValidateCredentials instead binds directly over LDAP with Kerberos to test a user
 * name and password pair.
 */
using System;
using System.Net;
using System.Reflection;
using ApplicationControl.Core.SSO;
using log4net;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.Protocols;

namespace SelsaLia.macOS.Lib
{
	public class MacActiveDirectoryMethods : IActiveDirectoryMethods
	{
		private static  readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private readonly string _domain;
		
		public MacActiveDirectoryMethods(string domain)
		{
			_domain = domain;
			_log.Info("domain=" + domain);
		}
		
		/// <summary>
		/// Returns UserDoesNotExist when the lookup finds nothing, and ConnectionFailure for every
		/// exception from either the lookup or the change. Passwords reach the log only as
		/// asterisks of the same length.
		/// </summary>
		public ActiveDirectoryResultValue SetUserPassword(string userName, string password, string newPassword, out string errMessage)
		{
			errMessage = string.Empty;
			
			try
			{
				var user = GetUser(userName);

				if (user == null)
				{
					errMessage = "User not found.";
					return ActiveDirectoryResultValue.UserDoesNotExist;
				}

				_log.Info("user=" + userName + " password=" + new string('*', password.Length) + ", newPassword=" + new string('*', newPassword.Length));
				user.ChangePassword(password, newPassword);
				
				return ActiveDirectoryResultValue.Success;
			}
			
			// traps LDAP or something else 
			catch (Exception exc)
			{
				// Prefers the first inner exception, and its own inner exception is logged too, so
				// up to two levels appear in the log.
				var e = exc.InnerException ?? exc;
				
				int errcode = -1;
				
				ActiveDirectoryResultValue retVal = ActiveDirectoryResultValue.ConnectionFailure;

				_log.Error(string.Format("Error 0x{0:X} - {1} Exception: {2}", errcode, e.GetType(), e.Message));

				if (e.InnerException != null)
				{
					_log.Error(string.Format(" - {0} Inner Exception: {1}", e.InnerException.GetType(), e.InnerException.Message));
				}

				if (string.IsNullOrEmpty(errMessage))
				{
					// Cuts the message before " (Exception", so "Bad password (Exception from X)"
					// becomes "Bad password".
					errMessage = e.Message.Contains(" (Exception") ? (e.Message.Substring(0, e.Message.IndexOf(" (Exception")).Trim()) : (e.Message.Trim());
				}

				return retVal;
			}
		}

		public bool ValidateCredentials(string sUserName, string sPassword)
		{
			NetworkCredential netCredential = new NetworkCredential(sUserName, sPassword, _domain);
			// Sealing and signing ask for an encrypted, signed session. Only an LdapException
			// counts as a rejection; other exceptions reach the caller, and true means the bind
			// succeeded.
			using (LdapConnection ldapConnection = new LdapConnection(new LdapDirectoryIdentifier(_domain), netCredential, AuthType.Kerberos))
			{
				ldapConnection.SessionOptions.Sealing = true;
				ldapConnection.SessionOptions.Signing = true;
				try
				{
					ldapConnection.Bind();
				}
				catch (LdapException ex)
				{
					_log.Error(string.Format("LdapException for ${0}\\{1}: {2} - {3} ({4})", _domain, sUserName, ex.ErrorCode, ex.Message, ex.ServerErrorMessage ?? string.Empty));
					return false;
				}
			}

			return true;
		}

		private UserPrincipal GetUser(string userName)
		{
			_log.Info("user=" + userName);
			return UserPrincipal.FindByIdentity(this.GetPrincipalContext(), IdentityType.SamAccountName, userName);
		}

		private PrincipalContext GetPrincipalContext()
		{
			return new PrincipalContext(ContextType.Domain, _domain);
		}
	}
}
