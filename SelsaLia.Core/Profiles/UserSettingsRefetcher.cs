using System.Reflection;
using System.Threading.Tasks;
using ApplicationControl.Core;
using ApplicationControl.Core.Profile;
using Interop.AnyModalCaptureCLR;
using log4net;
using ResourceManagement;

namespace SelsaLia.Core.Profiles
{
    /// <summary>
    /// Fetches the signed-in speaker's settings from the server again and, when they changed there,
    /// publishes them through CommonResourceProvider in place of the ones in use.
    /// </summary>
    public class UserSettingsRefetcher
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Runs off the calling thread; a server error faults the returned task. Nothing happens
        /// while nobody is signed in.
        /// </summary>
        public Task RefetchSpeakerSettings()
        {
            return Task.Run(() =>
            {
                CommonResourcesBundle bundle = CommonResourceProvider.Instance.GetBundle();
                IUserManager userManager = bundle.UserManager;
                IUserSettings current = bundle.UserSettings;
                if (userManager == null || current == null)
                {
                    return;
                }

                string speakerId = current.speakerId;
                ClientInfo clientInfo = new ClientInfo(new UserSessionDetails() { LoginName = speakerId });
                IUserSettings fetched = userManager.getUserSettingsWithClientInfo(speakerId, clientInfo.ToJsonString());
                if (fetched == null || current.equalContent(fetched))
                {
                    return;
                }

                _log.Info("speaker settings changed on the server; publishing them");
                CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(bundle.AsyncRecognizer, userManager, fetched));
            });
        }
    }
}
