using System;

using Foundation;
using AppKit;
using CoreFoundation;
using System.Threading;

using log4net;
using DesktopDictation;
using DesktopDictation.DictationTarget;
using SelsaLia.macOS.Lib.TextControls;

namespace SelsaLia.macOS.Lib
{
    /// <summary>
    /// PollingFocusTracker requires Accessibility permissions to be enabled.
    /// 
    /// To enable access in macOS, go to "System Settings" > "Privacy & Security" > "Accessibility" and allow the application access by checking 
    /// the checkbox next to the application name.
    /// </summary>
    public class PollingFocusTracker : IFocusTracker
    {
        /// <summary>
        /// Polls accessibility focus every TimerPeriodInMs and raises FocusChanged; a
        /// text-field-to-web-area move in one process is held back for up to DeferredTimeoutMs.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(FocusTracker));
        /// <summary>
        /// Read once at type load; defaults to 600 ms, i.e. 60 polls at the 10 ms period.
        /// </summary>
        private static readonly int DeferredTimeoutMs = DesktopDictation.Config.AppSettings.Get(DesktopDictation.Config.SettingKeys.DeferredFocusTimeoutMs, 600);

        private readonly AccessibilityService _axService;
        private System.Threading.Timer _timer;
        private volatile bool _stopTimer;
        public const int TimerPeriodInMs = 10; //1 centisecond
        private IntPtr _lastFocusedElement = IntPtr.Zero;
        private string _lastFocusedRole;
        private int _lastFocusedProcessId;

        // Deferred AXWebArea suppression state
        private DateTime _pendingSuppressTime;
        private IntPtr _pendingSuppressElement;
        /// <summary>
        /// While true, _lastFocusedElement already holds the deferred web area, so a repeat of it
        /// is not seen as a new change.
        /// </summary>
        private bool _hasPendingSuppress;

        private IDesktopWindow _focusHelper;
        private IAppWindow _focusedWindow;
        private object _focusedWindowLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="PollingFocusTracker"/> class.
        /// </summary>
        /// <param name="focusHelper">Focus helper.</param>
        public PollingFocusTracker(IDesktopWindow focusHelper, AccessibilityService axService)
        {
            _focusHelper = focusHelper;
            _axService = axService;
        }

        /// <summary>
        /// The most recently focused window.
        /// </summary>
        public IAppWindow FocusedWindow
        {
            get
            {
                lock (_focusedWindowLock)
                {
                    return _focusedWindow;
                }
            }
            set
            {
                lock (_focusedWindowLock)
                {
                    _focusedWindow = value;
                }
            }
        }

        /// <summary>
        /// Raised when a change in focus is detected.
        /// </summary>
        public event FocusChangedHandler FocusChanged;

        /// <summary>
        /// Releases the timer and the focus change handlers.
        /// </summary>
        public void Dispose()
        {
            // Does not stop or dispose the timer; Stop must be called first to halt the callbacks.
            _timer = null;
            FocusChanged = null;
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            _stopTimer = false;
            // First tick fires at once, then every 10 ms; ticks run on pool threads and may
            // overlap if one runs long.
            _timer = new System.Threading.Timer(TimerCallback, null, 0, TimerPeriodInMs);
        }

        public void StartOrStopBasedOnWindow(IAppWindow appWin)
        {
            //We will not need to stop and start the Focus Tracker like the Windows implementation.
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            _stopTimer = true;
            if (_timer != null)
            {
                // Halting before Dispose keeps further ticks from being queued; _stopTimer also
                // turns away any tick already running.
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
                _timer.Dispose();
                _timer = null;
            }
        }

        private void TimerCallback(object data)
        {
            if (_stopTimer)
                return;

            //the mac API can return null events, so check if enabled
            if (!_axService.IsEnabled(false))
            {
                return;
            }

            // Falls back to the focused application when no element has focus, so a focused app
            // with no focused element still counts.
            IntPtr system_wide_element_ = _axService.GetSystemUIElement();
            IntPtr systemFocusedElement = _axService.GetFocusedUIElement(system_wide_element_);
            if (systemFocusedElement == IntPtr.Zero)
            {
                systemFocusedElement = _axService.GetFocusedApplication();
            }
            // Measured before any state changes this tick, so the logs and the timeout check use
            // the same elapsed value.
            double deferredMsSoFar = _hasPendingSuppress ? (DateTime.UtcNow - _pendingSuppressTime).TotalMilliseconds : 0;
            if (systemFocusedElement != IntPtr.Zero)
            {
                // Compared with CFType.Equal rather than by pointer, so the same element reached
                // through a new reference is not a change.
                if (!CoreFoundation.CFType.Equal(systemFocusedElement, _lastFocusedElement) || _lastFocusedElement == IntPtr.Zero)
                {
                    string currentRole = _axService.GetRole(systemFocusedElement);
                    int currentProcessId = _axService.GetProcessId(systemFocusedElement);

                    // VoiceOver fires a transient AXWebArea between word boundaries
                    // in rich text controls (AXTextField, AXTextArea). Defer the change briefly —
                    // if focus returns to the text control within DeferredTimeoutMs, suppress it.
                    if (currentRole == "AXWebArea" && currentProcessId == _lastFocusedProcessId)
                    {
                        // Records the web area as last focused but raises nothing; only a later
                        // move or the timeout can raise the change.
                        if (_lastFocusedRole == "AXTextField" || _lastFocusedRole == "AXTextArea")
                        {
                            _log.Info($"Deferring focus change from {_lastFocusedRole} to AXWebArea in processId={currentProcessId}");
                            _pendingSuppressElement = systemFocusedElement;
                            _pendingSuppressTime = DateTime.UtcNow;
                            _hasPendingSuppress = true;
                            _lastFocusedElement = systemFocusedElement;
                            _lastFocusedRole = currentRole;
                            _lastFocusedProcessId = currentProcessId;
                            return; // don't fire FocusChanged yet
                        }
                    }

                    // If we had a pending suppress and focus just moved elsewhere (different role),
                    // discard the pending state — this was a legitimate focus move after all.
                    if (_hasPendingSuppress)
                    {
                        // Any other change ends the deferral; the returned text control, or
                        // whatever else it is, is reported as usual below.
                        if (currentRole == "AXTextField" || currentRole == "AXTextArea")
                            _log.Info($"Suppressed transient AXWebArea bounce — focus returned to {currentRole} within {deferredMsSoFar:F0}ms");
                        else
                            _log.Info($"Discarding deferred AXWebArea — focus moved to {currentRole} within {deferredMsSoFar:F0}ms");
                        _hasPendingSuppress = false;
                    }

                    _lastFocusedElement = systemFocusedElement;
                    _lastFocusedRole = currentRole;
                    _lastFocusedProcessId = currentProcessId;
                    FocusedWindow = new AppWindow(systemFocusedElement, _axService);

                    // For MS Office, redirect to the text descendant in the AX hierarchy
                    if (FocusedWindow.IsMsOfficeSuiteApp() && FocusedWindow.IsPossibleMSTextAncestor())
                    {
                        // The focused window and the event move to the text child, so listeners
                        // see the text area, not its ancestor. The ancestor stays the last focused
                        // element, as the system keeps reporting it on the next ticks.
                        var textChild = _axService.GetTextDescendant(systemFocusedElement);
                        if (textChild != IntPtr.Zero)
                        {
                            _log.Info($"MS Word ancestor element ({currentRole}) detected, using child AXTextArea instead");
                            systemFocusedElement = textChild;
                            _lastFocusedRole   = _axService.GetRole(systemFocusedElement);
                            _lastFocusedProcessId = _axService.GetProcessId(systemFocusedElement);
                            FocusedWindow = new AppWindow(systemFocusedElement, _axService);
                        }
                    }

                    FocusChanged?.Invoke(FocusedWindow);
                    _log.Info($"Focus Changed: {FocusedWindow}");
                    return;
                }
            }

            // Reached only when focus is unchanged this tick; once the web area has stayed for
            // DeferredTimeoutMs, the held change is raised.
            if (_hasPendingSuppress && deferredMsSoFar >= DeferredTimeoutMs)
            {
                // Timeout elapsed with no return to text control — accept the deferred AXWebArea focus
                _log.Info($"Deferred AXWebArea focus accepted after {DeferredTimeoutMs}ms timeout");
                _hasPendingSuppress = false;
                // Uses the stored web-area element, which matches _lastFocusedElement, so the next
                // tick sees no change.
                FocusedWindow = new AppWindow(_pendingSuppressElement, _axService);
                FocusChanged?.Invoke(FocusedWindow);
                _log.Info($"Focus Changed: {FocusedWindow}");
            }
        }
    }
}
