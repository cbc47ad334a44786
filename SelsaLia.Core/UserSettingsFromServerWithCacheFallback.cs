/*
 * Always asks the server first. It falls back to the cached settings, read beforehand, only when
 * the server call throws; a server call that returns null replaces the cached value with null.
 * RetrievedFromServer is set once a server call succeeds and is never reset.
 */
using System;
using System.Reflection;
using ApplicationControl.Core;
using ApplicationControl.Core.Profile;
using Interop.AnyModalCaptureCLR;
using log4net;

namespace SelsaLia.Core
{
    public class UserSettingsFromServerWithCacheFallback : IUserSettingsProvider
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public bool RetrievedFromServer { get; private set; }

        public IUserSettings GetSettings(IUserManager userManager, IObjectId speakerOId)
        {
            var speakerStr = speakerOId.ToString();
            // The cache is read before the server call so a fallback value is already in hand if
            // that call throws.
            var settings = userManager.getCachedSettings(speakerStr);

            try
            {
                DateTime startTime = DateTime.Now;
                ClientInfo clientInfo = new ClientInfo(new UserSessionDetails() { LoginName = speakerStr });
                settings = userManager.getUserSettingsWithClientInfo(speakerStr, clientInfo.ToJsonString());
                RetrievedFromServer = true;
                _log.Info("took " + (int)(DateTime.Now - startTime).TotalMilliseconds + "ms");
            }
            catch (Exception ex)
            {
                // Logs only a hash of the speaker id, plus whether a cached fallback is being
                // returned.
                _log.Error($"Could not load server settings for speakerId hash={speakerStr?.GetHashCode()}; cached={settings != null}", ex);
            }

            return settings;
        }
    }
}
