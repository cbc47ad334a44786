/*
 * Tracks which text control has focus inside an app reached over a websocket, and raises
 * FocusChanged with the focused window when the reported control id changes. Ids come in two ways.
 * Clients that announce a version push them in "PushFocusedControlId" messages. Clients without a
 * version are polled every 500 ms through a one-shot timer that re-arms itself after each pass.
 * StartOrStopBasedOnWindow decides for each window whether tracking applies, and resets the state
 * when the process changes. Stop and Dispose halt the timer, and Dispose also detaches the server
 * event handlers.
 */
using System;
using System.Collections.Generic;
using DesktopDictation;
using DesktopDictation.Config;
using DesktopDictation.DictationTarget;
using log4net;
using System.Reflection;
using System.Threading;

namespace ApplicationControl.Core
{
    public class WebSocketFocusTracker : IFocusTracker, IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod()
            .DeclaringType);
        public event FocusChangedHandler FocusChanged;

        private IWebSocketServer _webSocketServer;
        private Timer _pollTimer;
        /// <summary>
        /// Volatile because the timer callback reads it on a thread-pool thread while other threads
        /// set it.
        /// </summary>
        private volatile bool _stopTimer;
        private string _focusedControlId;
        private nint _procId;
        private IDesktopWindow _focusHelper;
        private string _connectedClientVersion;
        private IAppWindow _focusedWindow;
        private const int PollFrequenceyInMs = 500;
        private readonly object _lockObject = new object();

        public IAppWindow FocusedWindow
        {
            get
            {
                lock (_lockObject)
                {
                    return _focusedWindow;
                }
            }

            private set { lock (_lockObject) { _focusedWindow = value; } }
        }

        public WebSocketFocusTracker(IWebSocketServer webSocketServer,
            IDesktopWindow focusHelper)
        {
            _webSocketServer = webSocketServer;
            _focusHelper = focusHelper;
            // The callback-only constructor leaves the timer unarmed until Change is called.
            // _stopTimer starts out false, so the Stop call that follows always takes effect and
            // marks the tracker stopped.
            _pollTimer = new Timer(PollFocusCallback);
            Stop();
            _webSocketServer.MessageReceived += WebSocketFocusTracker_MessageReceived;
            _webSocketServer.SessionConnected += WebSocketFocusTracker_SessionConnected;
        }

        public void Start()
        {
        }

        public void Stop()
        {
            // The id and process are reset only when the tracker moves into the stopped state;
            // later Stop calls return at once.
            if (_stopTimer)
            {
                return;
            }

            _stopTimer = true;
            _focusedControlId = String.Empty;
            _procId = IntPtr.Zero;
            _pollTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Dispose()
        {
            _webSocketServer.MessageReceived -= WebSocketFocusTracker_MessageReceived;
            _webSocketServer.SessionConnected -= WebSocketFocusTracker_SessionConnected;
            Stop();
            _pollTimer.Dispose();
            _pollTimer = null;
        }

        public void StartOrStopBasedOnWindow(IAppWindow appWin)
        {
            if (!IsEnabled(appWin))
            {
                Stop();
                return;
            }

            // Returns early when already running for the same process, so the current id survives.
            // A new process clears the id, so the first non-empty id reported for it counts as a
            // change.
            IntPtr procId = new IntPtr(appWin.GetProcessId());
            if (_stopTimer == false && _procId == procId)
                return;

            _procId = procId;
            _focusedControlId = String.Empty;

            // The poll timer is armed only for clients with no version; for other clients,
            // _stopTimer is left as it was.
            if (ClientRequiresPolling())
            {
                _stopTimer = false;
                _pollTimer?.Change(PollFrequenceyInMs, Timeout.Infinite);
            }
        }

        private bool IsEnabled(IAppWindow appWin)
        {
            return AppSettings.Get(SettingKeys.WebSocketHandlerEnabled, true)
                   && _webSocketServer != null
                   && _webSocketServer.IsReady(appWin.AppWindowData);
        }

        /// <summary>
        /// The timer is one-shot (its period is Infinite) and is re-armed in finally, so a slow
        /// TryGetFocusedTextControl never leads to overlapping callbacks.
        /// </summary>
        private void PollFocusCallback(object data)
        {
            if (_stopTimer)
            {
                return;
            }

            try
            {
                string focusedControlId = TextControlWebSocket.TryGetFocusedTextControl(_procId, _webSocketServer, true);
                UpdateFocusControlIfNeeded(focusedControlId);
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
            finally
            {
                // Copied to a local because Dispose sets the field to null. A timer disposed
                // between the check and Change throws ObjectDisposedException, which is ignored.
                Timer pollTimer = _pollTimer;
                if (!_stopTimer && pollTimer != null)
                {
                    try
                    {
                        pollTimer.Change(PollFrequenceyInMs, Timeout.Infinite);
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// A missing key or a wrong value type throws, and the exception is only logged; messages
        /// other than PushFocusedControlId are ignored.
        /// </summary>
        private void WebSocketFocusTracker_MessageReceived(IntPtr procId,
            Dictionary<string, object> messageObject)
        {
            try
            {
                string msg = (string)messageObject["msg"];
                if (msg == "PushFocusedControlId")
                {
                    string focusedControlId = (string)messageObject["focusedControlId"];
                    UpdateFocusControlIfNeeded(focusedControlId);
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        /// <summary>
        /// Repeated reports of the same id do nothing. The id is stored even when the fetched
        /// window is not valid, so that same id will not raise the event later.
        /// </summary>
        private void UpdateFocusControlIfNeeded(string focusedControlId)
        {
            if (_focusedControlId != focusedControlId)
            {
                _focusedControlId = focusedControlId;
                FocusedWindow = _focusHelper.GetFocusedAppWindow();
                if (FocusedWindow.IsValid())
                {
                    _log.Info($"{FocusedWindow} focusedControlId='{focusedControlId}'");
                    FocusChanged?.Invoke(FocusedWindow);
                }
            }
        }

        /// <summary>
        /// Any client that sends a non-empty version is treated as pushing its own focus messages,
        /// so polling is disarmed. Setting _stopTimer to false marks the tracker as running, so a
        /// later StartOrStopBasedOnWindow for the same process returns early.
        /// </summary>
        private void WebSocketFocusTracker_SessionConnected(IntPtr procId, string clientVersion)
        {
            _log.Info($"websocket focus tracker client connected with version ${clientVersion}");
            _connectedClientVersion = clientVersion;
            if (!ClientRequiresPolling())
            {
                _stopTimer = false;
                _pollTimer?.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            }
        }

        /// <summary>
        /// Example: after a connect with version "2" this returns false; before any connect, or
        /// with an empty version, it returns true.
        /// </summary>
        private bool ClientRequiresPolling()
        {
            // Version "2" fixed the event-msg problem.
            return string.IsNullOrEmpty(_connectedClientVersion);
        }
    }
}
