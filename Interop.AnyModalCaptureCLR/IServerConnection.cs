/*
 * Holds the connection settings: base endpoint, account and user credentials, proxy settings, a
 * second credential set with login URL and cookie, and client id, secret and tokens.
 * triggerTokenRequest and triggerTokenRefresh act on the tokens, and uaaTokensUpdated notifies
 * subscribers; the other methods read the Cds home, the recognizer resources endpoint and the
 * server code version, or set a global or session Cds home.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("7E0C0CF6-4169-40D9-A665-57AB5378D54B")]
    public interface IServerConnection : IRefObject, IDisposable
    {
        string account { get; set; }
        string baseEndpoint { get; set; }
        bool cdsRedirectEnabled { get; set; }
        string password { get; set; }
        /// <summary>
        /// proxyAuthScheme is a plain int; this interface defines no set of accepted values.
        /// </summary>
        int proxyAuthScheme { get; set; }
        bool proxyAutoDetect { get; set; }
        string proxyPassword { get; set; }
        int proxyPort { get; set; }
        string proxyServer { get; set; }
        string proxyUserName { get; set; }
        string userName { get; set; }
        string userNameForMedWeb { get; set; }
        string passwordForMedWeb { get; set; }
        string loginUrlForMedWeb { get; set; }
        string cookieForMedWeb { get; set; }
        string clientId { get; set; }
        string clientSecret { get; set; }
        string accessToken { get; set; }
        string refreshToken { get; set; }
        
        void triggerTokenRefresh();
        void triggerTokenRequest();

        event UaaTokensUpdatedEventHandler uaaTokensUpdated;

        IObjectId getCdsHome();
        string getRecognizerResourcesEndpoint();
        string getServerCodeVersion();
        void setGlobalCdsHome(string cdsHome);
        void setSessionCdsHome(string cdsHome);
    }
}
