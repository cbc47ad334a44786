/*
 * Tracks which window has focus, decides which application text field should receive dictation,
 * and tells subscribers. Focus events from the tracker and calls to UpdateActiveApp do not do the
 * work themselves: they record the latest window and signal an AutoResetEvent. A background thread
 * started in the constructor then wakes, throttles and picks the text field: a correction or
 * spelling window of this process first, then the user-chosen target, then the focused window. It
 * then raises ActiveAppLoaded, ActiveAppUpdated and FocusAppUpdated. SetTargetWindow, which is
 * also reachable from the remote manager's event, validates and stores a target and forces a fresh
 * pass. Shared state is guarded by _lock, the handoff slot by _lastFocusAppWinLock, and Dispose
 * stops the worker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using DesktopDictation;
using DesktopDictation.DictationTarget;
using log4net;
using RemoteClient;

namespace ApplicationControl.Core
{
    public class ApplicationTextFieldMonitor : IApplicationTextFieldMonitor
    {
        /// <summary>
        /// FocusAppUpdated, ActiveAppLoaded and ActiveAppUpdated are raised on SetActiveAppThread,
        /// each inside its own try, so a throwing handler is logged and the following event still
        /// fires.
        /// </summary>
        public event FocusAppUpdatedEventHandler FocusAppUpdated;

        public event ActiveAppLoadedEventHandler ActiveAppLoaded;

        public event ActiveAppUpdatedEventHandler ActiveAppUpdated;

        /// <summary>
        /// Raised synchronously on whichever thread calls SetTargetWindow, including the close
        /// callback of the target-window monitor.
        /// </summary>
        public event TargetSetEventHandler TargetSet;

        private readonly IFocusTracker _focusTracker;
        private readonly IDesktopWindow _focusHelper;
        private readonly IApplicationTextFieldFactory _appTextFieldFactory;
        private readonly Remote.RemoteAppManager _remoteApps;
        private readonly IKeyboard _keyboard;
        private readonly IClipboard _clipboard;
        private readonly ICaret _caret;
        private readonly DictationTextProcessing _dtp;
        private readonly IAppWindowFactory _appWindowFactory;

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Used to recognise windows that belong to this process, such as correction and spelling
        /// windows and unnamed own windows.
        /// </summary>
        private static readonly int CurrentProcId = Process.GetCurrentProcess().Id;

        public ApplicationTextFieldMonitor(IFocusTracker focusTracker, IApplicationTextFieldFactory appTextFieldFactory, Remote.RemoteAppManager remoteApps, IKeyboard keyboard, IClipboard clipboard, ICaret caret, DictationTextProcessing dtp, IAppWindowFactory appWindowFactory, IDesktopWindow focusHelper)
        {
            _focusTracker = focusTracker;
            _focusTracker.FocusChanged += FocusTracker_FocusChanged;
            _appTextFieldFactory = appTextFieldFactory;
            _remoteApps = remoteApps;
            _keyboard = keyboard;
            _clipboard = clipboard;
            _caret = caret;
            _dtp = dtp;
            _appWindowFactory = appWindowFactory;
            _focusHelper = focusHelper;

            // Without a remote manager, no remote target requests arrive through this event.
            if (remoteApps != null)
            {
                _remoteApps.SetTargetWindow += RemoteApp_SetTargetWindow;
            }

            _setActiveAppEvent = new AutoResetEvent(false);
            // The thread is a background thread, so it does not keep the process alive at exit;
            // SetActiveApp runs inside the ExceptionSafeDelegates wrapper.
            _setActiveAppThread = new Thread(ExceptionSafeDelegates.CreateThreadStart(SetActiveApp));
            _setActiveAppThread.Name = "SetActiveAppThread";
            _setActiveAppThread.IsBackground = true;
            _setActiveAppThread.Start();
        }

        void RemoteApp_SetTargetWindow(object sender, SetTargetWindowArgs args)
        {
            var window = _appWindowFactory.CreateAppWindow((IntPtr)args.TargetWindow);
            // A null id or description becomes empty; an empty description makes SetTargetWindow
            // look up a title on its own.
            SetTargetWindow(window, args.ControlId ?? String.Empty, args.TargetDescription ?? String.Empty);
        }

        public void Dispose()
        {
            if (_setActiveAppEvent != null)
            {
                // The stop flag is set before signalling so the woken worker sees it and exits.
                // The event is then closed and nulled, so a second Dispose does nothing.
                _stopSettingActiveApp = true;
                _setActiveAppEvent.Set();
                _setActiveAppEvent.Close();
                _setActiveAppEvent = null;
            }
        }

        public void ClearTargetWindow()
        {
            // A null window takes the clearing branch of SetTargetWindow.
            SetTargetWindow(null, null, null);
        }

        public void SetTargetWindow(IAppWindow targetWindow, string controlId, string targetDescription)
        {
            if (targetWindow != null)
            {

                _log.Info(string.Format("setting target to {0}", targetWindow));

                // Built up front because both the local support check and the description lookup
                // below read it.
                var appTextField = GetAppForWindow(targetWindow, controlId);

                var canTargetWindow = false;
                // Remote windows are validated by the remote side; local ones by the text field's
                // own IsTargetWindowSupported flag.
                if ((Remote.RemoteAppManager.IsRemoteApp(targetWindow)))
                {   // validates this can be a target with the remote side.
                    // if canTargetWindow is false, we'll never have a RemoteAppWindow, so this code will not run again (same state)
                    canTargetWindow = _remoteApps.GetWindowTargeting(targetWindow).CanTargetWindow();
                }
                else
                {
                    canTargetWindow = (appTextField.IsTargetWindowSupported);
                }

                if (canTargetWindow == false)
                {
                    _log.Info(string.Format("not supported {0}", targetWindow));
                    // Nothing has been changed yet when this throws, so the previous target stays
                    // in effect.
                    throw new Exception("The specified window handle cannot be set as a dictation target");
                }

                // The fallback title comes from the remote side for remote apps, and is empty if
                // any step there returns null. Locally it is the top window title, or the process
                // name when that title is empty.
                if (string.IsNullOrEmpty(targetDescription))
                {
                    if (appTextField.IsRemoteApp)
                    {
                        targetDescription = _remoteApps.GetWindowTargeting(targetWindow)?.SetTargetWindow()?.WindowTitle ?? "";
                    }
                    else
                    {
                        var windowTitle = targetWindow.GetTopWindowTitle();
                        targetDescription = string.IsNullOrEmpty(windowTitle) ? targetWindow.GetProcessName() : windowTitle;
                    }
                }
            }
            else
            {
                // Only a remote current target is told that it is released; _targetAppWin still
                // holds the old window at this point.
                if (_targetApp?.IsRemoteApp ?? false)
                {
                    _remoteApps.GetWindowTargeting(_targetAppWin).ClearTargetWindow();
                }

                _log.Info("clearing target");
            }

            /////////////////////////////////////////////////////////////////////////////////////////
            // Now that the new values have been validated, let's go ahead and encapsulate the setting of the new target windows in a function that's thread-safe
            // This is here instead of with SetTargetWindow so code will not fail to run because it thinks the target has not changed.
            lock (_lock)
            {
                // Dropping the cached _targetApp makes the next worker pass rebuild it from
                // _targetAppWin and _targetControlId.
                _targetApp = null;
                _targetAppWin = targetWindow;
                _targetControlId = controlId;

                // A fresh ApplicationNull replaces the active app, so the next pass does not find
                // its chosen text field to be the same instance.
                _activeApp = ApplicationNull.GetInstance(DictationAppWin, _keyboard, _clipboard, _caret, _dtp);
                // This only queues a forced pass for the focused window and returns. It is called
                // while _lock is held, so _lock is taken before _lastFocusAppWinLock here.
                UpdateActiveApp();
            }  // end lock

            // The monitor for the previous target is always disposed; a new one is created below
            // only when TargetSet has subscribers.
            if (_appWindowMonitor != null)
            {
                _appWindowMonitor.Dispose();
            }

            if (TargetSet != null)
            {
                TargetSet(this, targetWindow, targetDescription);

                if (targetWindow != null)
                {
                    _appWindowMonitor = new AppWindowMonitor(targetWindow);
                    // When the target window closes, the target is cleared, which returns
                    // dictation to the focused window.
                    _appWindowMonitor.WindowClosed += delegate { SetTargetWindow(null, string.Empty, string.Empty); };
                }
            }
        }

        //This is the top window of the process that has focus.  It is NOT necessarily the target of dictation.
        private IAppWindow _focusAppWin;

        //This is a user selected process.  It is not necessarily the window that has focus.
        private IAppWindow _targetAppWin;
        private string _targetControlId;

        //this detects when the target app closes forcing us back to listening to the focused app
        private AppWindowMonitor _appWindowMonitor;

        private ApplicationInterfaceLib.Core.IApplicationTextField _activeApp;
        private ApplicationInterfaceLib.Core.IApplicationTextField _targetApp;

        private readonly object _lock = new object();

        public virtual ApplicationInterfaceLib.Core.IApplicationTextField GetActiveApp()
        {
            lock (_lock)
                return _activeApp;
        }

        /// <summary>
        /// Reads a property of the active app. If that throws, the app is replaced by an
        /// ApplicationNull with no window, and a forced pass is queued.
        /// </summary>
        public void VerifyActiveAppIsValid()
        {
            try
            {
                //see if anyone cares
                _ = _activeApp.IsSupportedApp;
            }
            catch (Exception ex)
            {
                _log.Warn("ActiveApp is boogered up. One scenario is the FDConnect instance died", ex);
                _activeApp = ApplicationNull.GetInstance(null, _keyboard, _clipboard, _caret, _dtp);
                UpdateActiveApp();
            }
        }

        public void UpdateActiveApp()
        {
            // StackFrame(1) gives the caller's method name, which is logged to show who forced the
            // update.
            string msg = "called from " + new StackFrame(1).GetMethod().Name;
            _log.Info(msg);
            UpdateActiveApp(_focusHelper.GetFocusedAppWindow(), true);
        }

        /// <summary>
        /// Forces the reacquisition of the active app no matter what.
        /// </summary>
        public void UpdateActiveApp(IAppWindow appWin, bool forceUpdate)
        {
            // Postpone execution of the core UpdateActiveApp() logic until we can catch the latest queued thread event.
            lock (_lastFocusAppWinLock)
            {
                _log.Info(string.Format("handle={0}, forceUpdate={1}", appWin?.WindowHandle.ToString() ?? "NULL", forceUpdate));
                // Only the latest window is kept, so several calls before the worker wakes
                // collapse into one pass for the last window. A force request stays set until the
                // worker consumes it, so a forced call followed by unforced ones still forces the
                // pass.
                _lastFocusAppWin = appWin;
                if (forceUpdate)
                {
                    _forceActiveAppUpdate = true;
                }
                // After Dispose the event may already be closed, so it is not signalled.
                if (!_stopSettingActiveApp)
                {
                    _setActiveAppEvent.Set();
                }
            }
        }

        private void SetActiveApp()
        {
            var prevTime = DateTime.UtcNow;
            var now = DateTime.UtcNow;
            var minElapsed = new TimeSpan(0, 0, 0, 0, 200); // Wait at least 200ms between the end of one iteration and the beginning of the next.
            while (true)
            {
                try
                {
                    if (_stopSettingActiveApp)
                    {
                        break;
                    }

                    // This is an AutoResetEvent, so several Set calls made while the thread is
                    // busy leave a single signal, and one pass follows.
                    _setActiveAppEvent.WaitOne();

                    now = DateTime.UtcNow;
                    // Elapsed time is measured between successive wake-ups. For example, if the
                    // previous wake was 50 ms ago, the thread sleeps 150 ms, and any focus changes
                    // in that time overwrite the slot and are handled together.
                    var elapsed = now - prevTime;
                    prevTime = now;
                    if (elapsed < minElapsed)
                    {
                        // We've hit quite a few timing issues over the years.
                        // Especially as new platforms are getting thrown into the mix.
                        //
                        // Let's try taking a one-size-fits-all approach here to ease the pain of further Windows changes.
                        // It works, it's a bandage (because the timing issues are a bandage already).
                        Thread.Sleep(minElapsed - elapsed);
                    }

                    // Now, if we're supposed to stop, then don't bother processing this, so we can trigger the DM_AppClose faster.
                    if (_stopSettingActiveApp)
                    {
                        break;
                    }

                    IAppWindow focusAppWin = null;
                    bool forceUpdate;
                    bool focusChanged;
                    lock (_lastFocusAppWinLock)
                    {
                        // A wake with an empty slot does nothing and also skips the tracker update
                        // below. This happens after Dispose, or when an earlier pass already took
                        // the window.
                        if (_lastFocusAppWin == null)
                            continue;
                        focusAppWin = _lastFocusAppWin;
                        _lastFocusAppWin = null;

                        forceUpdate = _forceActiveAppUpdate;
                        _forceActiveAppUpdate = false;

                        // Compares by handle against the window of the last accepted pass; the
                        // very first pass always counts as changed.
                        focusChanged = _focusAppWin == null || (IntPtr)_focusAppWin.WindowHandle != focusAppWin.WindowHandle;
                    }

                    // A pass is skipped only when focus stays on the same handle, nothing forced
                    // it, the window is not remote and the active app allows ignoring unchanged
                    // focus.
                    bool setActiveApp = (_activeApp == null || forceUpdate || focusAppWin.IsRemoteApp() || focusChanged || !_activeApp.IgnoreUnchangedFocus);
                    _log.Info($"ForceSet={forceUpdate} FocusChanged={focusChanged} IgnoreUnchangedFocus={_activeApp?.IgnoreUnchangedFocus ?? false} SetActiveApp={setActiveApp} {focusAppWin}");
                    if (setActiveApp)
                    {
                        // An ignored change leaves _focusAppWin and the active app untouched, so
                        // the next comparison is still against the previous window. The remote
                        // manager is only asked for an instance for the window, and any error from
                        // that is discarded.
                        if (ShouldIgnoreFocusChange(_focusAppWin, focusAppWin))
                        {
                            _log.Info($"FocusChanged IGNORED {focusAppWin}");
                            // Should probably invoke a event here... see note below.
                            try
                            {
                                // Let's do our best to make remoteApps listen to an ignored focus, so we can dictate into the ignored window on the remote side.
                                //
                                // Notes:
                                // 1. Would be better to raise an event and outsource this ignored window limitation.
                                // 2. All this would change in a world where we move towards ClickControl instead of ValidateFocus.
                                //    Since we can change applications by clicking and create a correction window that way,
                                //    we don't need to be in the app to change applications.
                                _remoteApps?.GetInstance(focusAppWin);
                            }
                            catch
                            {
                            }
                            continue;
                        }
                        _log.Info($"FocusChanged {focusAppWin}");

                        // Get appropriate IApplicationTextField
                        ApplicationInterfaceLib.Core.IApplicationTextField appTextField = null;
                        // Priority order: a correction or spelling window of this process, then
                        // the cached target field, then a field built from the target window
                        // (which is then cached), and otherwise the focused window.
                        if (IsCorrectionOrSpellingWindow(focusAppWin.AppWindowData))
                        {
                            appTextField = GetAppForWindow(focusAppWin);
                        }
                        else if (_targetApp != null)
                        {
                            appTextField = _targetApp;
                        }
                        else if (_targetAppWin != null)
                        {
                            _targetApp = GetAppForWindow(_targetAppWin, _targetControlId);
                            appTextField = _targetApp;
                        }
                        else
                        {
                            appTextField = GetAppForWindow(focusAppWin);
                        }

                        // If focus only changed within app, then don't let remaining actions execute
                        var activeAppIsSame = appTextField == _activeApp;
                        IntPtr appId = IntPtr.Zero;
                        string controlId = string.Empty;
                        if (!activeAppIsSame && appTextField != null)
                        {
                            appId = appTextField.Id;
                            controlId = appTextField.ControlId;
                        }

                        if (!activeAppIsSame)
                        {
                            // Errors while reading the old app's properties are swallowed, and the
                            // change stands.
                            try
                            {
                                if (_activeApp != null && appTextField != null)
                                {
                                    var activeId = _activeApp.Id;
                                    var activeControlId = _activeApp.ControlId;
                                    // A different instance with the same Id, ControlId and runtime
                                    // type still counts as unchanged, unless the ControlId is just
                                    // the Id in decimal. For example, with Id 416, a ControlId of
                                    // "field1" on both sides counts as the same, but "416" does
                                    // not.
                                    if (activeId == appId && activeControlId == controlId && _activeApp.GetType() == appTextField.GetType())
                                    {
                                        if (controlId != appId.ToString())
                                        {
                                            _log.Info($"Focus for ActiveApp Type={_activeApp} Id={activeId} ControlId='{activeControlId}' DID NOT change.");
                                            activeAppIsSame = true;
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }

                        lock (_lock)
                        {
                            // Updated even when the active app did not change, so the next pass
                            // compares against this window.
                            _focusAppWin = focusAppWin;
                        }

                        if (!activeAppIsSame)
                        {
                            lock (_lock)
                            {
                                _activeApp = appTextField;
                            }

                            // Notify anything that changed
                            _log.Info($"ActiveAppChanged Type={appTextField} Id={appId} ControlId='{controlId}' {DictationAppWin}");
                            // Stop checks between the notifications let Dispose end the loop
                            // without raising the remaining events.
                            if (_stopSettingActiveApp)
                            {
                                break;
                            }

                            try
                            {
                                // Both notifications receive the focused window, the dictation
                                // window and the new text field.
                                ActiveAppLoaded?.Invoke(this, _focusAppWin, DictationAppWin, appTextField);
                                _log.Info($"ActiveAppLoaded done - {DictationAppWin}");
                            }
                            catch (Exception ex)
                            {
                                _log.Error("ActiveAppLoaded exception", ex);
                            }

                            if (_stopSettingActiveApp)
                            {
                                break;
                            }

                            try
                            {
                                ActiveAppUpdated?.Invoke(this, _focusAppWin, DictationAppWin, appTextField);
                                _log.Info($"ActiveAppUpdated done - {DictationAppWin}");
                            }
                            catch (Exception ex)
                            {
                                _log.Error("ActiveAppUpdated exception", ex);
                            }
                        }

                        try
                        {
                            // Raised on every accepted pass, even when the active app did not
                            // change. The second argument is the target window when one is set,
                            // otherwise the focused window.
                            FocusAppUpdated?.Invoke(this, _focusAppWin, _targetAppWin ?? _focusAppWin);
                            _log.Info($"FocusAppUpdated done - {_focusAppWin}");
                        }
                        catch (Exception ex)
                        {
                            _log.Error("FocusAppUpdated exception", ex);
                        }
                    }

                    if (_stopSettingActiveApp)
                    {
                        break;
                    }
                    // Listen for "click into" events
                    _focusTracker.StartOrStopBasedOnWindow(_focusAppWin);

                }
                catch (Exception ex)
                {
                    // Exceptions are logged and the loop continues, so one bad pass does not end
                    // focus tracking. An active app that no longer answers (its remote helper has
                    // gone) is dropped, so that the next pass takes the focused window.
                    _log.Error(ex);
                    VerifyActiveAppIsValid();
                }
            }
        }

        /// <summary>
        /// Figures out the ApplicationTextField for an IAppWindow
        /// </summary>
        /// <param name="appWin">Window to do lookup on</param>
        /// <returns></returns>
        public ApplicationInterfaceLib.Core.IApplicationTextField GetAppForWindow(IAppWindow appWin, string controlId = "")
        {
            // The ApplicationNull fallback is returned for a null, invalid or ignored window, or
            // when the factory returns null.
            ApplicationInterfaceLib.Core.IApplicationTextField notSupportedAppTxtField = ApplicationNull.GetInstance(appWin, _keyboard, _clipboard, _caret, _dtp);
            if (appWin == null)
            {
                _log.Info("InvalidAppWin handle=NULL");
                return notSupportedAppTxtField;
            }
            if (!appWin.IsValid())
            {
                _log.Info($"InvalidAppWin handle={appWin.WindowHandle}");
                return notSupportedAppTxtField;
            }
            if (IsIgnoredWindow(appWin))
            {
                _log.Info($"IgnoredWindow handle={appWin.WindowHandle}");
                return notSupportedAppTxtField;
            }

            var appTextField = _appTextFieldFactory.GetInstance(appWin, controlId);
            if (appTextField == null)
            {
                _log.Info($"NullAppTextField handle={appWin.WindowHandle}");
            }
            return appTextField ?? notSupportedAppTxtField;
        }

        public void SaveRemoteCorrectionApp(IAppWindow appWin = null)
        {
            if (_remoteApps == null)
            {
                return;
            }
            // With no window given, this uses DictationAppWin: a correction window, otherwise the
            // target, otherwise the focused window.
            var window = appWin ?? DictationAppWin;
            _log.Info(window);
            _remoteApps.SaveCorrectionApp(window);
        }

        public void ClearRemoteCorrectionApp(IAppWindow appWin = null)
        {
            if (_remoteApps == null)
            {
                return;
            }
            // Does nothing without a remote manager; with no window given it defaults to
            // DictationAppWin, as in SaveRemoteCorrectionApp.
            var window = appWin ?? DictationAppWin;
            _log.Info(window);
            _remoteApps.ClearCorrectionApp(window);
        }

        public static bool IsCorrectionOrSpellingWindow(ApplicationInterfaceLib.Core.AppWindowData appWin)
        {
            // Only windows of this process qualify; null data compares process id 0.
            var isOwnWindow = (appWin?.ProcessId).GetValueOrDefault() == CurrentProcId;
            if (!isOwnWindow)
            {
                return false;
            }

            var windowTitle = (appWin?.TopWindowTitle)?.ToLower() ?? string.Empty;
            // A case-insensitive substring test, so titles such as "Spelling" or "Correction
            // Window" both match.
            return windowTitle.Contains("correct") || windowTitle.Contains("spell");
        }

        private bool IsIgnoredWindow(IAppWindow appWin)
        {
            // The top title is matched case-insensitively by substring, first against the built-in
            // names and then against the configured list, which is reread from settings on every
            // call.
            var windowTitle = appWin.GetTopWindowTitle().ToLower();
            var isIgnoredWindow = !String.IsNullOrEmpty(IgnoredWindowTitles.SingleOrDefault(
                ignoredWindowTitle => windowTitle.ToLower().Contains(ignoredWindowTitle.ToLower())));

            if (!isIgnoredWindow)
            {
                var ignoreWindows = IgnoreWindows;

                isIgnoredWindow = !String.IsNullOrEmpty(ignoreWindows.FirstOrDefault(
                    ignoredWindowTitle => windowTitle.ToLower().Contains(ignoredWindowTitle.ToLower())));
            }
            return isIgnoredWindow;
        }

        private static readonly string[] IgnoredWindowTitles = { "WindowsFormsParkingWindow" };
        private const string IgnoreWindowsDefault = "";

        /// <summary>
        /// False both before any pass has run and while the active app is the ApplicationNull
        /// placeholder.
        /// </summary>
        public bool IsDictationEnabled
        {
            get
            {
                lock (_lock)
                    return !(_activeApp == null || _activeApp is ApplicationNull);
            }
        }

        public IAppWindow FocusAppWin
        {
            get
            {
                lock (_lock)
                {
                    return _focusAppWin;
                }
            }
        }

        public IAppWindow DictationAppWin
        {
            get
            {
                lock (_lock)
                {
                    // Priority: a correction or spelling focus window, then the target, then the
                    // focused window. FocusAppWin takes _lock again, which works because Monitor
                    // locks are reentrant.
                    if (IsCorrectionOrSpellingWindow(FocusAppWin?.AppWindowData))
                    {
                        return FocusAppWin;
                    }

                    if (_targetAppWin != null)
                    {
                        return _targetAppWin;
                    }

                    return FocusAppWin;
                }
            }
        }

        /// <summary>
        /// Handoff slot between UpdateActiveApp callers and the worker; it is cleared when the
        /// worker takes it.
        /// </summary>
        private IAppWindow _lastFocusAppWin;
        private readonly object _lastFocusAppWinLock = new object();

        private bool _forceActiveAppUpdate;

        private readonly Thread _setActiveAppThread;
        private AutoResetEvent _setActiveAppEvent;
        /// <summary>
        /// Volatile so the worker sees the write made by Dispose without taking a lock.
        /// </summary>
        private volatile bool _stopSettingActiveApp;

        private const string IgnoreFocusChangeWindowListDefault = "TX18,Afx:|TX18,#32770";
        /// <summary>
        /// Read from app settings on every access, falling back to the built-in list, and parsed by
        /// GetIgnoreFocusChangeWindowMap.
        /// </summary>
        private string IgnoreFocusChangeWindowList => DesktopDictation.Config.AppSettings.Get(DesktopDictation.Config.SettingKeys.IgnoreFocusChangeWindowList, IgnoreFocusChangeWindowListDefault);
        private List<string> IgnoreWindows => GetIgnoreWindows(DesktopDictation.Config.AppSettings.Get(DesktopDictation.Config.SettingKeys.IgnoreWindows, IgnoreWindowsDefault));

        /// <summary>
        /// Splits on '|' and drops empty pieces without trimming them, so "a||b" gives [a, b]. A
        /// null or empty setting gives an empty list.
        /// </summary>
        private static List<string> GetIgnoreWindows(string ignoreWindowsStr)
        {
            List<string> ignoreWindows = new List<string>();
            if (string.IsNullOrEmpty(ignoreWindowsStr))
            {
                return ignoreWindows;
            }

            try
            {
                ignoreWindows = ignoreWindowsStr.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            catch (System.Exception ex)
            {
                _log.Error(ex);
            }

            return ignoreWindows;
        }

        /// <summary>
        /// Pairs are separated by '|' and each has the form "from,to". Pieces that do not split
        /// into exactly two are skipped, both sides are trimmed and lowercased, and repeated keys
        /// collect their values. For example, "A,b| a ,c|x" gives {a: [b, c]}.
        /// </summary>
        private static Dictionary<string, List<string>> GetIgnoreFocusChangeWindowMap(string ignoreFocusChangeWindowList)
        {
            Dictionary<string, List<string>> m = new Dictionary<string, List<string>>();

            if (string.IsNullOrEmpty(ignoreFocusChangeWindowList))
            {
                return m;
            }

            try
            {
                var fromToPairs = ignoreFocusChangeWindowList.Split(new[] {'|'});
                
                foreach (var fromToPair in fromToPairs)
                {
                    var parts = fromToPair.Split(new[] {','});
                    if (parts.Count() == 2)
                    {
                        var from = parts[0].Trim().ToLower();
                        var to = parts[1].Trim().ToLower();

                        if (!m.ContainsKey(from))
                        {
                            m[from] = new List<string>();
                        }

                        m[from].Add(to);
                    }
                }
            }
            catch (System.Exception ex)
            {
                _log.Error(ex);
            }

            return m;
        }

        /// <summary>
        /// True only for a window of this process whose real class is AXWindow or AXApplication and
        /// whose top title is empty.
        /// </summary>
        private bool IsOwnUnnamedMacFdWindow(IAppWindow appWin)
        {
            if (appWin == null)
            {
                return false;
            }

            var pid = appWin.GetProcessId();
            if ((int)pid != CurrentProcId)
            {
                return false;
            }

            var className = appWin.GetRealClassName() ?? string.Empty;
            if (className != "AXWindow" && className != "AXApplication")
            {
                return false;
            }

            return string.IsNullOrEmpty(appWin.GetTopWindowTitle());
        }

        /// <summary>
        /// Checks three things in order: an ignored title, an unnamed own window that is not a
        /// correction or spelling window, and then the configured class pairs. A pair matches when
        /// the previous window's lowercased real class contains the key and the new window's class
        /// contains any listed value; the map is reparsed on every call.
        /// </summary>
        private bool ShouldIgnoreFocusChange(IAppWindow fromWindow, IAppWindow toWindow)
        {
            if (IsIgnoredWindow(toWindow))
            {
                return true;
            }

            if (IsOwnUnnamedMacFdWindow(toWindow) && !IsCorrectionOrSpellingWindow(toWindow.AppWindowData))
            {
                // Ignore focus events from Mac spell/correct app, since we can't use MacFocusWindowJam in the correct/spell mechanism.
                // So, focus switches back to the source app after the other app auto hides or when the window's string is being sent.
                return true;
            }

            var toIgnore = GetIgnoreFocusChangeWindowMap(IgnoreFocusChangeWindowList);
            if (toIgnore == null || toIgnore.Count == 0)
            {
                return false;
            }

            var fromWindowClassName = fromWindow?.GetRealClassName()?.ToLower() ?? string.Empty;
            var toWindowClassName = toWindow?.GetRealClassName()?.ToLower() ?? string.Empty;

            foreach (var pair in toIgnore)
            {
                if (fromWindowClassName.Contains(pair.Key))
                {
                    var match = pair.Value.FirstOrDefault(w => toWindowClassName.Contains(w));
                    if (match != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        void FocusTracker_FocusChanged(IAppWindow focusedAppWindow)
        {
            // Focus events never force a pass, so the worker may skip them when focus stays on the
            // same window.
            UpdateActiveApp(focusedAppWindow, false);
        }
    }
}
