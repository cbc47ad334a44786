using System.Reflection;
using ApplicationControl.Core;
using DesktopDictation.Config;
using Interop.AnyModalCaptureCLR;
using log4net;

namespace SelsaLia.Core.Profiles
{
    /// <summary>
    /// The server connection as the settings describe it (ServerConnection.* and CdsRedirect.Enabled
    /// keys), without user credentials: those are set on it at sign-in.
    /// </summary>
    public static class ServerConnectionPersistence
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Proxy credentials stored encrypted (ServerConnection.Proxy.Encrypted) are decrypted with
        /// their salt; a proxy server is set only when one is configured.
        /// </summary>
        public static IServerConnection InitServerConnection()
        {
            string endpoint = AppSettings.Get(SettingKeys.ServerConnEndpoint, string.Empty);
            string account = AppSettings.Get(SettingKeys.ServerConnAccount, string.Empty);
            // User name and password are passed empty. SSO sets credentials on a clone of this
            // connection.
            IServerConnection connection = AmccFactories.ServerConnectionFactory.constructServerConnection(endpoint, string.Empty, string.Empty, account);

            string proxyServer = AppSettings.Get(SettingKeys.ServerConnProxyServer, string.Empty);
            // An empty proxy server setting keeps the value the connection was built with.
            if (proxyServer.Length > 0)
            {
                connection.proxyServer = proxyServer;
            }
            // Each default is the connection's own value, so a missing key leaves that property
            // unchanged.
            connection.proxyPort = AppSettings.Get(SettingKeys.ServerConnProxyPort, connection.proxyPort);
            connection.proxyAuthScheme = AppSettings.Get(SettingKeys.ServerConnProxyAuthScheme, connection.proxyAuthScheme);
            connection.proxyAutoDetect = AppSettings.Get(SettingKeys.ServerConnProxyAutoDetect, connection.proxyAutoDetect);

            string proxyUserName = AppSettings.Get(SettingKeys.ServerConnProxyUsername, string.Empty);
            string proxyPassword = AppSettings.Get(SettingKeys.ServerConnProxyPassword, string.Empty);
            // With the flag off, the proxy username and password are used as read. With it on,
            // both are decrypted with the same salt, and null is passed when the salt key is
            // missing.
            if (AppSettings.Get(SettingKeys.ServerConnProxyCredsEncrypted, false))
            {
                string salt = AppSettings.Get(SettingKeys.ServerConnProxySalt, null);
                proxyUserName = Util.DecryptSharedStringBase64(proxyUserName, salt);
                proxyPassword = Util.DecryptSharedStringBase64(proxyPassword, salt);
            }
            // The proxy credentials are always set, even when empty.
            connection.proxyUserName = proxyUserName;
            connection.proxyPassword = proxyPassword;

            connection.cdsRedirectEnabled = AppSettings.Get(SettingKeys.CdsRedirectEnabled, false);

            // The proxy credentials are kept out of the log.
            _log.Info($"server connection endpoint='{endpoint}' account='{account}' proxy='{proxyServer}'");
            return connection;
        }
    }
}
