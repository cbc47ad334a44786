/*
 * Returns cached settings when present and asks the server only on a cache miss, sending client
 * info with the speaker id as login name. RetrievedFromServer becomes true once a server call
 * returns without throwing and is never reset, so on a reused instance it can reflect an earlier
 * fetch. A server exception is logged and yields null.
 */
using System;
using System.Reflection;
using ApplicationControl.Core;
using ApplicationControl.Core.Profile;
using Interop.AnyModalCaptureCLR;
using log4net;
using ResourceManagement.JSON;

namespace SelsaLia.Core
{
    public class UserSettingsFromServerOnlyIfNotCached : IUserSettingsProvider
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public bool RetrievedFromServer { get; private set; }

        public IUserSettings GetSettings(IUserManager userManager, IObjectId speakerOId)
        {
            var speakerStr = speakerOId.ToString();

            var settings = userManager.getCachedSettings(speakerStr);

            // A cache hit returns at once and leaves RetrievedFromServer unchanged.
            if (settings != null)
            {
                return settings;
            }

            try
            {
                var startTime = DateTime.Now;
                ClientInfo clientInfo = new ClientInfo(new UserSessionDetails() { LoginName = speakerStr });
                settings = userManager.getUserSettingsWithClientInfo(speakerStr, clientInfo.ToJsonString());
                // This is set even when the server returns null settings, as long as the call did
                // not throw.
                RetrievedFromServer = true;
                _log.Info("took " + (int)(DateTime.Now - startTime).TotalMilliseconds + "ms");
            }
            catch (Exception ex)
            {
                _log.Error("Could not load cached or server settings for speakerId=" + speakerStr, ex);
            }

            if (settings == null)
            {
                _log.Info("settings are null for speakerId=" + speakerStr);
            }

            return settings;
        }
    }
}
