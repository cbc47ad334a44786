/*
 * Extension helpers for server connections: resolving and setting the global CDS home, clearing
 * it, copying a connection, comparing two, and producing a JSON summary.
 * SetCdsHomeFromCacheOrServer tries the local credential cache first and falls back to a service
 * call through the CDS factory when the cache has no entry or throws. Clone builds a new
 * connection through the shared factory and copies credentials, CDS home and proxy settings field
 * by field. EqualTo and ToJsonObj cover the same fields, with ToJsonObj leaving out both
 * passwords.
 */
using System;
using System.Diagnostics;
using ApplicationControl.Core.CDS;
using ApplicationControl.Core.Profile;
using log4net;
using Interop.AnyModalCaptureCLR;
using Newtonsoft.Json;
using System.Reflection;

namespace ApplicationControl.Core.Extensions
{
    public static class ServerConnectionExtensions
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set the cdsHome based on the cached value for this user/account or what is on the server.
        /// </summary>
        /// <param name="serverConnection"></param>
        /// <param name="cdsFactory"></param>
        /// <param name="localCache"></param>
        public static void SetCdsHomeFromCacheOrServer(this IServerConnection serverConnection
            , ICdsFactory cdsFactory
            , ICredentialCache localCache)
        {
            try
            {
                // The cache is keyed by account and user name.
                IObjectId cdsHome = localCache.GetCdsHome (serverConnection.account, serverConnection.userName);

                if (cdsHome != null)
                {
                    serverConnection.setGlobalCdsHome(cdsHome.ToString());
                    return;
                }
            }
            catch (Exception ex)
            {
                // A cache failure is logged at info level only and then treated like a cache miss.
                _log.Info(ex);
            }
            _log.Info("CdsHome for user: " + serverConnection.userName +" account: " + serverConnection.account +" is not in the cache");
            // Reached both on a cache miss and after a cache exception; errors from the server
            // path are not caught here and reach the caller.
            SetCdsHomeFromServer(serverConnection, cdsFactory);
        }

        /// <summary>
        /// Set the cdshome for this server connection from CDS
        /// </summary>
        /// <param name="serverConnection"></param>
        /// <param name="cdsFactory"></param>
        public static void SetCdsHomeFromServer(this IServerConnection serverConnection
            , ICdsFactory cdsFactory)
        {
            IObjectId cdsHome = GetCdsHomeFromCds(serverConnection, cdsFactory);
            // Only the global CDS home is set; the session CDS home is left as it was.
            serverConnection.setGlobalCdsHome(cdsHome.ToString());
        }

        private static IObjectId GetCdsHomeFromCds(this IServerConnection connection, ICdsFactory cdsFactory)
        {
            // The service creation and the lookup are timed separately and both durations are
            // logged in milliseconds.
            var sw = Stopwatch.StartNew();
            // The user manager service is disposed when the block ends, after the CDS home has
            // been retrieved.
            using (IUserManagerService userManager = cdsFactory.GetUserManagerService(connection))
            {
                _log.Info(" getUserManagerService took " + sw.ElapsedMilliseconds.ToString());

                var measure = Stopwatch.StartNew();
                var cdsHome = userManager.retrieveDefaultUserManager();
                _log.Info("retrieveDefaultUserManager took " + measure.ElapsedMilliseconds.ToString());
                return cdsHome;
            }
        }

        public static void ClearCdsHome(this IServerConnection conn)
        {
            // Clears both the global and session CDS homes, whereas the setters above only touch
            // the global one.
            conn.setGlobalCdsHome(null);
            conn.setSessionCdsHome(null);
        }

        public static IServerConnection Clone(this IServerConnection conn)
        {
            if (conn == null)
            {
                return null;
            }

            // The real password is copied onto the new connection right after construction rather
            // than passed to the factory.
            var retConn = AmccFactories.ServerConnectionFactory.constructServerConnection(
                                conn.baseEndpoint,
                                conn.userName,
                                "noPwd",
                                conn.account);
            retConn.password = conn.password;

            // The source's current CDS home, if any, becomes the copy's global CDS home.
            IObjectId cdsHome = conn.getCdsHome();
            if (cdsHome != null)
            {
                retConn.setGlobalCdsHome(cdsHome.ToString());
            }
            // An empty proxy server leaves the copy's value from the factory in place.
            if (conn.proxyServer.Length > 0)
            {
                retConn.proxyServer = conn.proxyServer;
            }
            retConn.proxyPort = conn.proxyPort;
            retConn.proxyUserName = conn.proxyUserName;
            retConn.proxyPassword = conn.proxyPassword;
            retConn.proxyAutoDetect = conn.proxyAutoDetect;
            retConn.proxyAuthScheme = conn.proxyAuthScheme;

            retConn.cdsRedirectEnabled = conn.cdsRedirectEnabled;

            return retConn;
        }

        public static bool EqualTo(this IServerConnection a, IServerConnection b)
        {
            // The CDS homes are compared with == on interface references, which is object
            // identity, not equality of their string forms.
            return a.baseEndpoint == b.baseEndpoint &&
                   a.account == b.account &&
                   a.getCdsHome() == b.getCdsHome() &&
                   a.userName == b.userName &&
                   a.password == b.password &&
                   a.proxyServer == b.proxyServer &&
                   a.proxyPort == b.proxyPort &&
                   a.proxyUserName == b.proxyUserName &&
                   a.proxyPassword == b.proxyPassword &&
                   a.proxyAuthScheme == b.proxyAuthScheme &&
                   a.proxyAutoDetect == b.proxyAutoDetect &&
                   a.cdsRedirectEnabled == b.cdsRedirectEnabled;
        }

        /// <summary>
        /// Returns an anonymous object for serialization; both passwords are left out, and a
        /// missing CDS home becomes an empty string.
        /// </summary>
        public static object ToJsonObj(this IServerConnection conn)
        {
            var cdsHome = conn.getCdsHome();

            return new
            {
                baseEndpoint = conn.baseEndpoint,
                account = conn.account,
                cdsHome = cdsHome != null ? cdsHome.ToString() : String.Empty,
                userName = conn.userName,
                proxyServer = conn.proxyServer,
                proxyPort = conn.proxyPort,
                proxyUserName = conn.proxyUserName,
                proxyAuthScheme = conn.proxyAuthScheme,
                proxyAutoDetect = conn.proxyAutoDetect,
                cdsRedirectEnabled = conn.cdsRedirectEnabled
            };
        }

        public static string ToJsonString(this IServerConnection conn)
        {
            return JsonConvert.SerializeObject(ToJsonObj(conn));
        }
    }
}
