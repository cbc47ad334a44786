/*
 * Reads single sign-on and LDAP settings from AppSettings once, when the static fields are
 * initialized, and hands those field values to every SSOUserUpdatedArgs built by CreateArgs.
 */
using ApplicationInterfaceLib.Core;
using DesktopDictation.Config;

namespace DesktopDictation.DictationTarget
{
	public static class SSOSettingsFactory
	{
		public static SSOUserUpdatedArgs CreateArgs(string userId, SSOApplication application, LoginOrigin origin)
		{
			return new SSOUserUpdatedArgs(userId, application, origin, SsoSettings, LdapSettings);
		}

		public static SSOSettings SsoSettings = new SSOSettings()
		{
			Application = AppSettings.Get(SettingKeys.SsoApplication),
			InitString = AppSettings.Get(SettingKeys.SsoInitString),
			Account = AppSettings.Get(SettingKeys.SsoAccount),
			AuthKey = AppSettings.Get(SettingKeys.SsoAuthKey),
			UppercaseUsername = AppSettings.Get(SettingKeys.SsoUppercaseUsername, false),
			FDUsernameOnly = AppSettings.Get(SettingKeys.SsoFDUsernameOnly, false),
			Name = AppSettings.Get(SettingKeys.SSOName)
		};

		/// <summary>
		/// Support the SSO Plugin.
		/// 
		/// SSO is the Per-Application Login Class.
		/// </summary>
		public static LDAPSettings LdapSettings = new LDAPSettings() { Domain = AppSettings.Get(SettingKeys.LDAPDomain) };

		/// <summary>
		/// True when the configured flag is set or when InitString is exactly "WindowsIDOnly";
		/// string == compares ordinally and case-sensitively.
		/// </summary>
		public static bool FDUsernameOnly
		{
			get => SsoSettings.FDUsernameOnly || SsoSettings.InitString == "WindowsIDOnly";
		}
	}
}
