using ApplicationControl.Core;
using ApplicationControl.Core.ApplicationState;
using ApplicationControl.Core.Remote;
using DesktopDictation.DictationTarget;
using ResourceManagement;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.RecognizerMonitoring;
using SelsaLia.Core.ScreenScraper;

namespace SelsaLia.Core
{
    /// <summary>
    /// Base of the platform dictation controls. It keeps the signed-in user's user manager and
    /// settings current (both null before sign-in) for subclasses that save words or settings.
    /// </summary>
    public class DictationControl : ICommonResourceSubscriber
    {
        protected Interop.AnyModalCaptureCLR.IUserManager _userManager;
        protected Interop.AnyModalCaptureCLR.IUserSettings _userSettings;

        public CommonResources DesiredResources => CommonResources.UserManager | CommonResources.UserSettings;

        public DictationControl(IApplicationTextFieldMonitor textFieldMonitor, FieldManagers fieldManagers,
            UserSettingsMonitor settingsMonitor, RecordingControl recordingControl, RecordingState recordingState,
            TextEditorScreenScraper screenScraper, ApplicationStateChangeManager appStateManager,
            RemoteAppManager remoteApps, IUserActivityHook userActivityHook = null)
        {
            CommonResourceProvider.Instance.Subscribe(this);
        }

        void ICommonResourceSubscriber.UpdateCommonResources(CommonResourcesBundle bundle)
        {
            _userManager = bundle.UserManager;
            _userSettings = bundle.UserSettings;
        }
    }
}
