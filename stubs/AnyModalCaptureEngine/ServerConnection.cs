// Stand-in for the speech engine's ServerConnection (the native client's login and server settings),
// which the tree names but does not hold. It keeps what is set on it and needs no native library:
// it holds the pointer it was given and releases nothing. A file:// baseEndpoint names the folder
// that stands in for the profile server (see ProfileServer.cs).
using System;

namespace Interop.AnyModalCaptureCLR
{
    public partial class ServerConnection : IServerConnection
    {
        private readonly IntPtr _objectPtr;
        private string _globalCdsHome;
        private string _sessionCdsHome;

        public ServerConnection(IntPtr objP)
        {
            _objectPtr = objP;
        }

        public IntPtr GetObjectPtr()
        {
            return _objectPtr;
        }

        public void Dispose()
        {
        }

        public string account { get; set; } = string.Empty;
        public string baseEndpoint { get; set; } = string.Empty;
        public bool cdsRedirectEnabled { get; set; }
        public string password { get; set; } = string.Empty;
        public int proxyAuthScheme { get; set; }
        public bool proxyAutoDetect { get; set; }
        public string proxyPassword { get; set; } = string.Empty;
        public int proxyPort { get; set; }
        public string proxyServer { get; set; } = string.Empty;
        public string proxyUserName { get; set; } = string.Empty;
        public string userName { get; set; } = string.Empty;
        public string userNameForMedWeb { get; set; } = string.Empty;
        public string passwordForMedWeb { get; set; } = string.Empty;
        public string loginUrlForMedWeb { get; set; } = string.Empty;
        public string cookieForMedWeb { get; set; } = string.Empty;
        public string clientId { get; set; } = string.Empty;
        public string clientSecret { get; set; } = string.Empty;
        public string accessToken { get; set; } = string.Empty;
        public string refreshToken { get; set; } = string.Empty;

        public event UaaTokensUpdatedEventHandler uaaTokensUpdated;

        public void triggerTokenRefresh()
        {
            uaaTokensUpdated?.Invoke(this, accessToken, refreshToken);
        }

        public void triggerTokenRequest()
        {
            uaaTokensUpdated?.Invoke(this, accessToken, refreshToken);
        }

        public IObjectId getCdsHome()
        {
            return null;
        }

        public string getRecognizerResourcesEndpoint()
        {
            return baseEndpoint;
        }

        public string getServerCodeVersion()
        {
            return string.Empty;
        }

        public void setGlobalCdsHome(string cdsHome)
        {
            _globalCdsHome = cdsHome;
        }

        public void setSessionCdsHome(string cdsHome)
        {
            _sessionCdsHome = cdsHome;
        }
    }
}
