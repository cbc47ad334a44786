using ApplicationInterfaceLib.Core;
using Interop.AnyModalCaptureCLR;

namespace SelsaLia.Core.Profiles
{
    /// <summary>
    /// A request to sign in: the server connection with the credentials, the user who asks
    /// (null when nobody is signed in yet), the speaker (user or group) to sign in as, and where
    /// the request came from.
    /// </summary>
    public class LoginAttempt
    {
        public LoginAttempt(IServerConnection serverConnection, IObjectId loggedUserOid, IObjectId speakerOid, LoginOrigin origin)
        {
            ServerConnection = serverConnection;
            LoggedUserOid = loggedUserOid;
            SpeakerOid = speakerOid;
            Origin = origin;
        }

        public IServerConnection ServerConnection { get; }

        public IObjectId LoggedUserOid { get; }

        public IObjectId SpeakerOid { get; }

        public LoginOrigin Origin { get; }

        public string LoginName { get; set; }
    }
}
