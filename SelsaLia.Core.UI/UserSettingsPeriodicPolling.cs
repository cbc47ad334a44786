/*
 * Refetches speaker settings every three hours, but only while the shared resource bundle supplies
 * user settings, a user manager and an async recognizer. It subscribes to CommonResourceProvider
 * on construction. Each bundle update starts the timer when all three are present and stops it
 * when any is missing.
 */
namespace SelsaLia.Core.UI
{
    using System.Timers;
    using Core.Profiles;
    using ResourceManagement;

    public class UserSettingsPeriodicPolling : ICommonResourceSubscriber
    {
        private readonly Timer _pollTimerServerSettings;
        private const int POLLING_CDS_FREQUENCY_MS = 10800000;

        public UserSettingsPeriodicPolling()
        {
            this._pollTimerServerSettings = new Timer();
            _pollTimerServerSettings.Interval = POLLING_CDS_FREQUENCY_MS; // 3 hours
            // The first refetch comes a full interval after Start rather than at Start, and
            // System.Timers.Timer repeats by default.
            _pollTimerServerSettings.Elapsed += (a, b) => this.PollingSettingsCallback();
            CommonResourceProvider.Instance.Subscribe(this);
        }

        void ICommonResourceSubscriber.UpdateCommonResources(CommonResourcesBundle bundle)
        {
            // Any missing resource of the three stops polling; a later complete bundle restarts
            // it.
            if (bundle.UserSettings == null || bundle.UserManager == null || bundle.AsyncRecognizer == null)
            {
                StopPolling();
                return;
            }

            EnsurePollingStarted();
        }

        private void EnsurePollingStarted()
        {
            if (_pollTimerServerSettings != null && !_pollTimerServerSettings.Enabled)
            {
                _pollTimerServerSettings.Start();
            }
        }

        private void PollingSettingsCallback()
        {
            // Skips a refetch whose Elapsed arrives after the timer has been stopped.
            if (_pollTimerServerSettings != null && _pollTimerServerSettings.Enabled)
            {
                new UserSettingsRefetcher().RefetchSpeakerSettings();
            }
        }

        private void StopPolling()
        {
            if (_pollTimerServerSettings != null && _pollTimerServerSettings.Enabled)
            {
                _pollTimerServerSettings.Stop();
            }
        }

        /// <summary>
        /// These flags match the three resources checked in UpdateCommonResources.
        /// </summary>
        public CommonResources DesiredResources => CommonResources.UserSettings | CommonResources.UserManager | CommonResources.AsyncRecognizer;
    }
}
