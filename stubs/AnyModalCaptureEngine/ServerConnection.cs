// Stand-in for the speech engine's ServerConnection (the native client's login and server settings),
// which the tree names but does not hold. The factory's connection is a native object of the
// native-library stand-in (stubs/AnyModalCaptureNative): this wrapper holds a reference to it and
// takes the strings it was constructed with (endpoint, user name, password, account, ...); from then
// on it keeps what is set on it. A connection made with a null pointer starts empty and needs no
// native library. A file:// baseEndpoint names the folder that stands in for the profile server
// (see ProfileServer.cs).
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    public partial class ServerConnection : IServerConnection
    {
        [DllImport(CLRPlugin.cResourceLocation, CallingConvention = CallingConvention.Cdecl)]
        private static extern void ServerConnectionStandIn_GetString(IntPtr self, int field, IntPtr pValue, ref IntPtr pEx);

        private IntPtr _objectPtr;
        private string _globalCdsHome;
        private string _sessionCdsHome;

        public ServerConnection(IntPtr objP)
        {
            _objectPtr = objP;
            if (objP == IntPtr.Zero)
            {
                return;
            }

            RefObject.RefObjectCLR_IncrementRef(objP);
            // In the order of constructServerConnection's arguments.
            baseEndpoint = Field(0);
            userName = Field(1);
            password = Field(2);
            account = Field(3);
            userNameForMedWeb = Field(4);
            passwordForMedWeb = Field(5);
            loginUrlForMedWeb = Field(6);
            cookieForMedWeb = Field(7);
            clientId = Field(8);
            clientSecret = Field(9);
            accessToken = Field(10);
            refreshToken = Field(11);
        }

        ~ServerConnection()
        {
            Release();
        }

        public IntPtr GetObjectPtr()
        {
            return _objectPtr;
        }

        public void Dispose()
        {
            Release();
            GC.SuppressFinalize(this);
        }

        private void Release()
        {
            IntPtr objP = _objectPtr;
            _objectPtr = IntPtr.Zero;
            if (objP != IntPtr.Zero)
            {
                RefObject.RefObjectCLR_DecrementRef(objP);
            }
        }

        private string Field(int field)
        {
            IntPtr ex = IntPtr.Zero;
            IntPtr pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
            try
            {
                ServerConnectionStandIn_GetString(_objectPtr, field, pValue, ref ex);
                AmccException.CheckAndThrow(ex);
                SingleStringStruct value = Marshal.PtrToStructure<SingleStringStruct>(pValue);
                string text = NativeStringHelper.StringFromNativeUtf8(value.pData) ?? string.Empty;
                new GenericRefObject(value.pRefObject).Dispose();
                return text;
            }
            finally
            {
                Marshal.FreeHGlobal(pValue);
            }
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
