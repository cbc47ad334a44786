/*
 * Runs a WebSocket server on the loopback address for browser extensions and AV client
 * controllers, and keeps one live connection for each browser type. When a connection opens, the
 * client's process id comes from the pid query value, or from lsof if that value is missing. Its
 * process name picks the browser type, any earlier session of that type is closed, and every
 * running process of that browser is recorded so a window's process id can be mapped back to the
 * session. SendMessage sends JSON over that session and polls a response table that the message
 * handler fills from replies carrying a result. Start must succeed before any session exists, and
 * two locks guard the shared maps because Fleck callbacks and SendMessage callers may run on
 * different threads.
 */
using Fleck;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DesktopDictation.DictationTarget;
using log4net;
using Newtonsoft.Json;
using ApplicationInterfaceLib.Core;
using SelsaLia.macOS.Lib.TextControls;
using Foundation;
using ApplicationControl.Core.NotificationDisplay;
using ResourceManagement;
using DesktopDictation.Config;

namespace SelsaLia.macOS.Lib
{
    public class FDWebSocketServer : IWebSocketServer
    {
        /// <summary>
        /// Binding to the loopback address means only local processes can connect.
        /// </summary>
        static string LoopbackIpAddress = "127.0.0.1";
        /// <summary>
        /// Start tries every port from PortMin to PortMax inclusive, which is 29 ports, and keeps
        /// the first one that starts.
        /// </summary>
        const int PortMin = 2020;
        const int PortMax = 2048;        

        /// <summary>
        /// Both settings are raw strings searched with string.Contains, so a process name matches
        /// if it appears anywhere in the setting text.
        /// </summary>
        static string AVClientControllers = AppSettings.Get(SettingKeys.WebSocketAVClientControllers, string.Empty);
        static string AVClientHosts = AppSettings.Get(SettingKeys.WebSocketAVClientHosts, string.Empty);

        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        WebSocketServer _server;
        /// <summary>
        /// Maps a sent message id to the parsed result the extension replied with; SendMessage
        /// removes each entry when it picks it up.
        /// </summary>
        Dictionary<string, Dictionary<string, object>> _responses;

        // Browser sessions
        readonly object _responsesLock = new object();
        /// <summary>
        /// Guards the three session maps below; _responsesLock guards _responses on its own, so a
        /// poll never waits on session changes.
        /// </summary>
        readonly object _sessionLock = new object();
        /// <summary>
        /// Holds at most one connection per browser type, because a new connection of a type
        /// replaces the old one.
        /// </summary>
        Dictionary<BrowserType, IWebSocketConnection> _typeToSession = new Dictionary<BrowserType, IWebSocketConnection>();
        /// <summary>
        /// The process id the connected extension reported for itself, or the one lsof found for
        /// it.
        /// </summary>
        Dictionary<BrowserType, nint> _typeToProcId = new Dictionary<BrowserType, nint>();
        /// <summary>
        /// Every process id counted as belonging to a type; this set is what lets IsReady and
        /// SendMessage reach a session from any process of that browser.
        /// </summary>
        Dictionary<BrowserType, ISet<nint>> _typeToAllProcIds = new Dictionary<BrowserType, ISet<nint>>();
        /// <summary>
        /// Only the first name of each list is used to detect a browser type; all names are used to
        /// collect the process ids of a running browser.
        /// </summary>
        Dictionary<BrowserType, List<string>> _typeToProcessNames = new Dictionary<BrowserType, List<string>>();

        public event SessionConnectedEventHandler SessionConnected;
        public event SessionClosedEventHandler SessionClosed;
        public event MessageReceivedEventHandler MessageReceived;

        public FDWebSocketServer()
        {
            _typeToProcessNames.Add(BrowserType.GoogleChrome, new List<string>() { "Google Chrome", "Chrome" });
            _typeToProcessNames.Add(BrowserType.Edge, new List<string>() { "Edge", "Microsoft Edge" });
            _typeToProcessNames.Add(BrowserType.Firefox, new List<string>() { "Firefox", "firefox" });
        }

        /// <summary>
        /// Returns true only when the window's process belongs to a connected type; an AV client
        /// also needs its window's process name to appear in AVClientHosts.
        /// </summary>
        public bool IsReady(AppWindowData appWin)
        {
            nint procId = new IntPtr(appWin.ProcessId);

            BrowserType browserType = GetBrowserTypeOfProcId(procId);
            if (browserType == BrowserType.None)
            {
                _log.Debug($"returning false: session.Value == null: appWin.ProcessId={appWin.ProcessId}");
                return false;
            }
            else if (browserType == BrowserType.AVClient)
            {
                if (!AVClientHosts.Contains(appWin.ProcessName))
                {
                    _log.Debug($"returning false: browserType == BrowserType && !AVClientHosts.Contains(procId): appWin.ProcessId={appWin.ProcessId}");
                    return false;
                }
            }
            return true;
        }

        private BrowserType GetBrowserTypeOfProcId(nint procId)
        {
            lock (_sessionLock)
            {
                // If no set contains the id, FirstOrDefault yields a default pair, so the result
                // is the enum's default value.
                var result = _typeToAllProcIds.FirstOrDefault(p => p.Value.Contains(procId));
                return result.Key;
            }
        }

        public bool Start()
        {
            int port;
            for (port = PortMin; port <= PortMax; port++)
            {
                try
                {
                    // A new server and a new response table are made for each port tried, so a
                    // failed attempt leaves nothing behind that gets used.
                    _server = new WebSocketServer($"ws://{LoopbackIpAddress}:{port}")
                    {
                        RestartAfterListenError = true
                    };
                    _responses = new Dictionary<string, Dictionary<string, object>>();

                    // Each connection's open, close and message callbacks are bound to the
                    // handlers below together with the connection that raised them.
                    _server.Start(socket =>
                    {
                        socket.OnOpen = () => Server_NewSessionConnected(socket);
                        socket.OnClose = () => Server_SessionClosed(socket);
                        socket.OnMessage = message => Server_NewMessageReceived(socket, message);
                    });

                    _log.Info($"started on port={port} (ws://)");
                    return true;
                }
                catch (Exception ex)
                {
                    // A failure such as a port already in use is logged and the loop goes on to
                    // the next port; false is returned only after PortMax also fails.
                    _log.Info($"Failed to start server on port={port}", ex);
                }
            }
            return false;
        }

        private void Server_NewSessionConnected(IWebSocketConnection session)
        {
            int port = session.ConnectionInfo.ClientPort;
            // The path, for example "/?pid=123&version=2", is trimmed to "?pid=123&version=2" and
            // parsed into pid "123" and version "2".
            var queryStrings = HttpUtility.ParseQueryString(session.ConnectionInfo.Path.Trim('/'));
            queryStrings.TryGetValue("pid", out string pidText);
            if (!int.TryParse(pidText, out int extensionPid))
            {
                // Without a usable pid value, the process is found from the client's own port on
                // the loopback connection.
                extensionPid = GetProcForConnection(port);
            }
            nint procId = new IntPtr(extensionPid);
            Process proc = Process.GetProcessById(extensionPid);
            string processName = proc.ProcessName;
            BrowserType browserType = GetBrowserTypeOfProcessName(processName);
            _log.Info($"New session: sessionId={session.ConnectionInfo.Id} port={port} procId={procId} processName={processName} browserType={browserType}");

            if (browserType == BrowserType.None)
            {
                // A process whose name matches no known browser and no AV client controller gets
                // no entry, so its later messages are dropped.
                _log.Info($"Ignored session: unable to identify browser type (and not a AVClient)");
                return;
            }

            lock (_sessionLock)
            {
                // The old session's entries are removed before it is closed, and its process id
                // set is rebuilt below for the new connection.
                if (_typeToSession.TryGetValue(browserType, out IWebSocketConnection prevConnection))
                {
                    _typeToSession.Remove(browserType);
                    prevConnection.Close();

                    nint prevProcId = _typeToProcId[browserType];
                    _typeToProcId.Remove(browserType);
                    _typeToAllProcIds.Remove(browserType);

                    _log.Info($"To remove an old session: sessionId={prevConnection.ConnectionInfo.Id} procId={prevProcId} browserType={browserType}");
                }

                _typeToSession.Add(browserType, session);
                _log.Info($"Added session: sessionId={session.ConnectionInfo.Id} port={port} procId={procId} processName={proc.ProcessName} browserType={browserType}");

                _typeToProcId.Add(browserType, procId);
                AddAllProcIds(browserType, procId);
            }
            // Sent only after the maps hold the new session, because SendMessage finds the session
            // through _typeToAllProcIds.
            configureExtension(procId);

            queryStrings.TryGetValue("version", out string version);
            SessionConnected?.Invoke(procId, version);
        }

        private void AddAllProcIds(BrowserType browserType, nint procId)
        {
            // Runs inside _sessionLock in Server_NewSessionConnected, so the set is not changed
            // while other threads read it.
            if (!_typeToAllProcIds.TryGetValue(browserType, out ISet<nint> procIds))
            {
                procIds = new HashSet<nint>();
                _typeToAllProcIds.Add(browserType, procIds);
            }

            var isAdded = procIds.Add(procId);
            _log.Debug($"Added prodId from session: browserType={browserType} procId={procId} isAdded={isAdded}");

            // A type with no name list, such as AVClient, keeps only the process id of its own
            // connection.
            _typeToProcessNames.GetValueOrDefault(browserType)?.ForEach(name =>
            {
                Process.GetProcessesByName(name).ToList().ForEach(p =>
                {
                    // Adds every running process with one of the type's names; HashSet.Add returns
                    // false for ids already present, so duplicates are harmless.
                    var isAdded = procIds.Add(new IntPtr(p.Id));
                    _log.Debug($"Added prodId from {name}: browserType={browserType} {p.Id} isAdded={isAdded}");
                });
            });
        }

        private BrowserType GetBrowserTypeOfProcessName(string processName)
        {
            // Checked first, so a controller name wins over any browser name it might also
            // contain.
            if (AVClientControllers.Contains(processName))
            {
                return BrowserType.AVClient;
            }

            // Case-insensitive substring match: "Google Chrome Helper" contains "google chrome"
            // and gives GoogleChrome. The checks run in order and the first match wins.
            if (processName.ToLower().Contains(_typeToProcessNames[BrowserType.GoogleChrome][0].ToLower()))
            {
                return BrowserType.GoogleChrome;
            }

            if (processName.ToLower().Contains(_typeToProcessNames[BrowserType.Edge][0].ToLower()))
            {
                return BrowserType.Edge;
            }

            if (processName.ToLower().Contains(_typeToProcessNames[BrowserType.Firefox][0].ToLower()))
            {
                return BrowserType.Firefox;
            }

            return BrowserType.None;
        }

        private int GetProcForConnection(int port)
        {
            var pipe = new NSPipe();
            var task = new NSTask();
            task.LaunchPath = "/bin/sh";
            // lsof -t prints only process ids; for a loopback connection this process also holds
            // the port, so its own id is skipped below.
            task.Arguments = new string[] { "-c", "lsof -t -i :" + port };
            task.StandardOutput = pipe;
            var handle = pipe.ReadHandle;
            task.Launch();

            string[] output = handle.ReadDataToEndOfFile().ToString().Split('\n');
            // Takes the first output line that is not this process's id; if it does not parse, the
            // result is 0.
            int.TryParse(output.FirstOrDefault(x => x != NSProcessInfo.ProcessInfo.ProcessIdentifier.ToString()), out int procId);
            return procId;
        }

        private void Server_SessionClosed(IWebSocketConnection session)
        {
            nint procId = IntPtr.Zero;
            lock (_sessionLock)
            {
                // The closed connection is found by its connection id; the entries for the type
                // found are then removed.
                var browserType = _typeToSession.FirstOrDefault(p => p.Value.ConnectionInfo.Id == session.ConnectionInfo.Id).Key;
                if (_typeToSession.ContainsKey(browserType))
                {
                    _typeToSession.Remove(browserType);
                }
                if (_typeToProcId.TryGetValue(browserType, out procId))
                {
                    _typeToProcId.Remove(browserType);
                }
                if (_typeToAllProcIds.ContainsKey(browserType))
                {
                    _typeToAllProcIds.Remove(browserType);
                }
                _log.Info($"Remove closed session: sessionId={session.ConnectionInfo.Id} procId={procId} browserType={browserType}");
            }
            // SessionClosed is raised only when a process id was recorded for the type, and it is
            // raised outside the lock.
            if (procId != IntPtr.Zero)
            {
                SessionClosed?.Invoke(procId);
            }
        }

        void configureExtension(nint procId)
        {
            nint pid = procId;
            Dictionary<String, Object> msg = new Dictionary<string, object>();
            msg.Add("msg", "ConfigureExtension");
            msg.Add("enableLogging", _log.IsDebugEnabled);
            // Defaults are "keydown" and 3000 ms when the settings are absent.
            msg.Add("keypressEventDirection", AppSettings.Get(SettingKeys.WebExtensionKeypressEventDirection, "keydown"));
            msg.Add("isSetTargetAvailable", true);
            msg.Add("focusChangeRecheckTimer", AppSettings.Get(SettingKeys.WebExtensionFocusRecheckTimerInMs, 3000));

            // Waits for the extension's reply, so the open handler blocks for up to the send
            // timeout.
            SendMessage(pid, msg, true);
        }

        public Dictionary<string, object> SendMessage(nint procId, Dictionary<String, Object> msg, bool waitForResponse = true)
        {
            string msgId = Guid.NewGuid().ToString();
            // The id is written into the caller's dictionary and is the key the reply is stored
            // under.
            msg["id"] = msgId;
            BrowserType browserType;
            IWebSocketConnection session;
            lock (_sessionLock)
            {
                browserType = _typeToAllProcIds.FirstOrDefault(p => p.Value.Contains(procId)).Key;
                // Throws when the process belongs to no type with a live session, so callers can
                // check IsReady first.
                if (!_typeToSession.TryGetValue(browserType, out session))
                {
                    throw new InvalidOperationException($"No active session for browserType={browserType} procId={procId}");
                }
            }

            _log.Info($"sessionId={session.ConnectionInfo.Id} browserType={browserType} procId={procId} msgId={msgId} msg={msg["msg"]}");
            string msgText = JsonConvert.SerializeObject(msg, new ParseNumbersAsInt32Converter());
            session.Send(msgText);

            Dictionary<String, dynamic> response = null;
            int currentTimeMs = 0;
            int responseTimeout = AppSettings.Get(SettingKeys.WebSocketSendMessageTimeout, 10000);

            // Polls every 10 ms; with the default timeout of 10000 ms that is about 1001 checks.
            // It returns null on timeout, and always returns null when waitForResponse is false.
            while (waitForResponse && currentTimeMs <= responseTimeout)
            {
                lock (_responsesLock)
                {
                    if (_responses.ContainsKey(msgId))
                    {
                        response = _responses[msgId];
                        // The entry is removed as it is taken, so each reply is handed to one
                        // caller only.
                        _responses.Remove(msgId);
                        break;
                    }
                }
                System.Threading.Thread.Sleep(10);
                currentTimeMs += 10;
            }

            if (waitForResponse)
            {
                string responseStatus = response != null ? "response received" : "no response";
                _log.Info($"sessionId={session.ConnectionInfo.Id} procId={procId} msgId={msgId} msg={msg["msg"]} - {responseStatus}");
            }
            return response;
        }

        private void Server_NewMessageReceived(IWebSocketConnection session, String value)
        {
            BrowserType browserType;
            nint procId;
            lock (_sessionLock)
            {
                // Messages are matched to a type by connection id, so a message is reported with
                // that type's main process id, not the process that sent it.
                browserType = _typeToSession.FirstOrDefault(p => p.Value.ConnectionInfo.Id == session.ConnectionInfo.Id).Key;
                if (!_typeToProcId.TryGetValue(browserType, out procId))
                {
                    // An ignored or already replaced session has no entry, and its messages are dropped.
                    _log.Info($"sessionId={session.ConnectionInfo.Id} - message from an unregistered session ignored");
                    return;
                }
            }

            try
            {
                if (String.IsNullOrEmpty(value))
                {
                    _log.Info($"sessionId={session.ConnectionInfo.Id} browserType={browserType} - empty message");
                    return;
                }
                Dictionary<String, Object> msg = JsonConvert.DeserializeObject<Dictionary<String, Object>>(value);
                if (msg == null || !msg.ContainsKey("msg"))
                {
                    _log.Info($"sessionId={session.ConnectionInfo.Id} browserType={browserType} - unknown message '{value}'");
                    return;
                }

                // A message without an id throws here; the catch below logs it and drops the
                // message.
                string msgId = (string)msg["id"];
                if ((string)msg["msg"] == "WriteLogLine") {
                    _log.Extension((string)msg["logLine"]);
                }
                else if (msg.ContainsKey("result"))
                {
                    string result = msg["result"].ToString();
                    // The result is serialized back to text and parsed again as a dictionary, the
                    // same shape SendMessage returns.
                    Dictionary<String, dynamic> resultDict = JsonConvert.DeserializeObject<Dictionary<String, Object>>(result, new ParseNumbersAsInt32Converter());
                    lock (_responsesLock)
                    {
                        _responses[msgId] = resultDict;
                    }
                }
                else
                {
                    // Messages that are neither log lines nor replies go to MessageReceived
                    // subscribers.
                    MessageReceived?.Invoke(procId, msg);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        public bool Dispose()
        {
            if (_server == null)
            {
                // A server that was never started, or was already disposed, counts as stopped.
                return true;
            }
            try
            {
                // Sessions are closed and the maps cleared before the server is disposed, so no
                // session outlives it.
                lock (_sessionLock)
                {
                    foreach (var session in _typeToSession.Values)
                    {
                        session.Close();
                    }
                    _typeToSession.Clear();
                    _typeToProcId.Clear();
                    _typeToAllProcIds.Clear();
                }
                _server.Dispose();
                _server = null;
                _responses = null;

                _log.Info("stopped");
                return true;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return false;
            }
        }

    }
}
