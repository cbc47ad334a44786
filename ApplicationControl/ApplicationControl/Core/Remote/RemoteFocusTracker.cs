/*
 * Watches window activation reported by remote applications and tracks which remote app window has
 * focus. Start subscribes to the RemoteAppManager's ActiveWindowChanged event and initializes its
 * running processes. Each event asks the desktop helper for the focused window. FocusChanged is
 * raised only when that window is valid, belongs to a remote app and has a different handle from
 * the stored one. TimestampedStatus separately records a flag together with the UTC times it last
 * turned on and off.
 */
using System;
using System.Reflection;
using DesktopDictation;
using DesktopDictation.Config;
using DesktopDictation.DictationTarget;
using log4net;

namespace ApplicationControl.Core.Remote {
    /// <summary>
    /// Note:  Not thread safe.  Doesn't need to be.  This gets all of the window hooks from the Remote
    /// applications and exposes mmfd events based on them.
    /// </summary>
    public class RemoteFocusTracker : IFocusTracker, IDisposable {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        private readonly RemoteAppManager _remoteApps;
        private readonly IDesktopWindow _focusHelper;
        public event FocusChangedHandler FocusChanged;

        private readonly Object _lockObject = new object();

        private IAppWindow _focusedWindow;
        public IAppWindow FocusedWindow {
            get {
                lock (_lockObject) {
                    return _focusedWindow;
                }
            }
            private set {
                lock (_lockObject) {
                    _focusedWindow = value;
                }
            }
        }

        public RemoteFocusTracker(RemoteAppManager remoteApps, IDesktopWindow focusHelper) {
            _remoteApps = remoteApps;
            _focusHelper = focusHelper;
        }

        #region IFocusTracker Members

        public void Start() {
            if (!IsEnabled()) {
                return;
            }

            // Subscribing before InitializeRunningProcesses means window changes raised during
            // initialization already reach the handler.
            _remoteApps.ActiveWindowChanged += RemoteApps_ActiveWindowChanged;

            _remoteApps.InitializeRunningProcesses();
        }

        public void Stop() {
            if (!IsEnabled()) {
                return;
            }

            _remoteApps.ActiveWindowChanged -= RemoteApps_ActiveWindowChanged;
        }

        #endregion

        #region IDisposable Members

        public void Dispose() {
            Stop();
        }

        #endregion

        public void StartOrStopBasedOnWindow(IAppWindow appWin) {
            //no op
        }


        private void RemoteApps_ActiveWindowChanged(object sender, EventArgs e) {
            var focusedWindow = _focusHelper.GetFocusedAppWindow();

            if (focusedWindow.IsValid()) {
                var focusedHwnd = focusedWindow.WindowHandle;
                
                // Focus moving to a non-remote window neither clears the stored window nor raises
                // an event, so returning to the same remote window later is not reported again.
                if (focusedHwnd != FocusedWindow?.WindowHandle && focusedWindow.IsRemoteApp()) {
                    FocusedWindow = focusedWindow;
                    _log.Info(FocusedWindow);

                    FocusChanged?.Invoke(FocusedWindow);
                }
            }
        }


        // It needs to be a method so the config value gets re-read
        private bool IsEnabled() {
            return _remoteApps != null && AppSettings.Get(SettingKeys.RemoteHandlerEnabled, true);
        }
    }

    public class TimestampedStatus {
        private bool _status;

        public bool Status {
            get {
                return _status;
            }
            set {
                // Timestamps change only on real transitions, so setting the same value twice
                // keeps the earlier time.
                if (value && !_status) {
                    LastSet = DateTime.UtcNow;
                } else if (!value && _status) {
                    LastUnset = DateTime.UtcNow;
                }

                _status = value;
            }
        }

        public DateTime? LastSet { get; private set; }
        public DateTime? LastUnset { get; private set; }

        public override string ToString() {
            var sb = new System.Text.StringBuilder();

            sb.Append(_status);

            // Both times are printed in time order after the status, for example "True; Unset @
            // 09:59:58.25; Set @ 10:00:01.5". The flag starts false, so nothing can be unset
            // before a first set, and a status that was never set prints only its value.
            if (LastSet != null) {
                if (LastUnset != null && LastUnset < LastSet) {
                    sb.Append(LastUnset.Value.ToString("'; Unset @' HH:mm:ss.FFF"));
                }

                sb.Append(LastSet.Value.ToString("'; Set @' HH:mm:ss.FFF"));
                if (LastUnset > LastSet) {
                    sb.Append(LastUnset.Value.ToString("'; Unset @' HH:mm:ss.FFF"));
                }
            }

            return sb.ToString();
        }
    }
}
