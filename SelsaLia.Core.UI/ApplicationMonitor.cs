/*
 * Connects a websocket server, focus tracker, text field monitor and remote app manager to the
 * field manager script. Websocket AddGrammar and RemoveGrammar messages add or drop grammar fields
 * in the script and record in _webSocketGrammars which process owns each field id; closing a
 * session removes all of that process's fields. ProcessScriptResult uses the same map to send an
 * ExecuteCommand message only to the active app's process, and only when that process registered
 * the field. SSO user updates from remote apps are re-raised as this class's own event.
 * SetFieldManagerScript must be called before grammar messages arrive.
 */
using System;
using DesktopDictation.DictationTarget;
using ApplicationInterfaceLib.Core;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using ApplicationControl.Core.Remote;

using DesktopDictation;
using ApplicationControl.Core.ApplicationState;
using DesktopDictation.Config;
using ApplicationControl.Core.Scripts;
using log4net;
using FDScriptingContract;
using FDScriptingContract.Interactions;

namespace SelsaLia.Core.UI
{

    public class ApplicationMonitor : IApplicationMonitor
    {
        static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public enum NotificationLevel
        {
            RecognitionResult,
            Tip,
            Info,
            Warning,
            Error,
            Critical
        }

        ApplicationStateChangeManager _appStateChangeManager;
        IFocusTracker _focusTracker;
        readonly IApplicationTextFieldMonitor _textFieldMonitor;
        readonly RemoteAppManager _remoteApps;
        IFieldManagerScript _fieldManagerScript;
        /// <summary>
        /// Maps a process id to the field ids it registered over the websocket; it is created only
        /// when a websocket server is passed and stays null otherwise, which is safe because the
        /// handlers that use it are subscribed in that same branch.
        /// </summary>
        readonly Dictionary<IntPtr, List<string>> _webSocketGrammars;

        /// <summary>
        /// Virtual so subclasses can override it; it is raised only by forwarding from the remote
        /// app manager.
        /// </summary>
        public virtual event EventHandler<SSOUserUpdatedArgs> SSOUserUpdated;

        public ApplicationStateChangeManager ApplicationStateChangeManager
        {
            get { return _appStateChangeManager; }
        }

        public IWebSocketServer WebSocketServer { get; private set; }

        /// <summary>
        /// Leaves every collaborator null and SSO off, so only calls that null-check their
        /// collaborator work on an instance built this way.
        /// </summary>
        public ApplicationMonitor() : this(null, null, null, null, null, null, false) { }

        public ApplicationMonitor(IFocusTracker focusTracker,
                                 IApplicationTextFieldMonitor textFieldMonitor,
                                 RemoteAppManager remoteApps,
                                 IWebSocketServer webSocketServer,
                                 IApplicationTextFieldFactory fdTextBoxFactory,
                                 ApplicationStateChangeManager appStateChangeManager,
                                 bool enableSSO
                                 )
        {
            // In the shown code enableSSO is only logged; it does not change which handlers are
            // attached.
            _log.Info($"enableSSO={enableSSO}");

            //initialize properties
            this._appStateChangeManager = appStateChangeManager;
            this._textFieldMonitor = textFieldMonitor;

            if(webSocketServer != null)
            {
                //websocket monitoring
                this.WebSocketServer = webSocketServer;
                _webSocketGrammars = new Dictionary<IntPtr, List<string>>();
                WebSocketServer.SessionConnected += new SessionConnectedEventHandler(WebSocketServer_SessionConnected);
                WebSocketServer.MessageReceived += new MessageReceivedEventHandler(WebSocketServer_MessageReceived);
                WebSocketServer.SessionClosed += new SessionClosedEventHandler(WebSocketServer_SessionClosed);
            }

            if(remoteApps != null)
            {
                //remote SSO users
                this._remoteApps = remoteApps;
                // Forwards sender and arguments unchanged; with no subscribers the
                // null-conditional call does nothing.
                _remoteApps.SSOUserUpdated += (sender, e) => SSOUserUpdated?.Invoke(sender, e);
            }

            //detect focus window changes
            this._focusTracker = focusTracker;
            // The parameterless constructor passes no text field monitor; later calls that use it
            // need one.
            if (textFieldMonitor != null)
            {
                textFieldMonitor.FocusAppUpdated += AppTextFieldMonitor_FocusAppUpdated;
            }
        }

        public void Dispose()
        {

        }

        public void Start()
        {
            _log.Info($"starting...");

            // The websocket server and the focus tracker are absent after the parameterless
            // constructor.
            WebSocketServer?.Start();
            _focusTracker?.Start();
        }

        public Type EmrType
        {
            get
            {
                // Always null here.
                return null;
            }
        }

        public string ProcessNameToScanForWindowMessageSupport
        {
            get
            {
                // Returns an empty string when the setting is absent.
                return AppSettings.Get(SettingKeys.WindowMessageScannerProcessName, string.Empty);
            }
        }

        public void SetFieldManagerScript(IFieldManagerScript fieldManagerScript)
        {
            // AddGrammar, RemoveGrammar and session close all call into this script without a null
            // check, so it must be set before the websocket server delivers those messages.
            _fieldManagerScript = fieldManagerScript;
        }

        public void SetScriptedApplicationHandlers(Dictionary<string, ScriptedApplicationHandlerBase> scriptedAppHandlers)
        {
        }

        public void ProcessScriptResult(string fieldId, string resultDetailJson)
        {
            // Requires a text field monitor; the process id of the currently active app decides
            // which websocket client may receive the result.
            var appWindowData = _textFieldMonitor.GetActiveApp().AppWindowData;
            var procId = new IntPtr(appWindowData.ProcessId);

            // For a missing process, FirstOrDefault yields a default pair whose Value is null, and
            // ?. gives null when no websocket map exists, so both cases skip sending.
            var fieldIdToProcessIdHash = _webSocketGrammars?.FirstOrDefault(p => p.Key == procId).Value;
            // Example: if process 4242 registered field f1, calling with f1 sends the message
            // below to 4242, while calling with f2 sends nothing.
            if (WebSocketServer != null && fieldIdToProcessIdHash != null && fieldIdToProcessIdHash.Contains(fieldId))
            {
                // A result arriving while the server is not ready is logged and dropped, not
                // queued.
                if (!WebSocketServer.IsReady(appWindowData))
                {
                    _log.Info($"WebSocket server isn't ready to send a message to process {procId}");
                    return;
                }
                Dictionary<string, object> browserMessage = new Dictionary<string, object> {
                                           { "msg", "ExecuteCommand" },
                                           {"fieldId", fieldId},
                                           { "resultDetailJson", resultDetailJson },
                                       };
                WebSocketServer.SendMessage(procId, browserMessage, false);
            }
        }

        void AppTextFieldMonitor_FocusAppUpdated(
            IApplicationTextFieldMonitor appTextFieldMonitor, 
            IAppWindow focusAppWin, 
            IAppWindow dictationAppWin)
        {
        }

        void EmrAppMonitor_ApplicationClosed()
        {
        }

        #region WebSocketServer
        void WebSocketServer_SessionConnected(IntPtr procId, string clientVersion)
        {
            _log.Info($"procId={procId} force update active app");
            // A new browser session makes the text field monitor re-read the active app;
            // clientVersion is not used.
            _textFieldMonitor.UpdateActiveApp();
        }
        void WebSocketServer_MessageReceived(IntPtr procId, Dictionary<string, object> messageObject)
        {
            // Throws if the message has no msg key or msg is not a string; any msg other than the
            // two grammar commands is ignored.
            string msg = (string)messageObject["msg"];
            if (msg == "AddGrammar" || msg == "RemoveGrammar")
            {
                string fieldId = (string)messageObject["fieldId"];
                _log.Info($"procId={procId} msg={msg} fieldId={fieldId}");
                if (msg == "AddGrammar")
                {
                    // The first AddGrammar for a process creates its list; repeating a field id
                    // appends it again, with no duplicate check.
                    if (!_webSocketGrammars.ContainsKey(procId))
                    {
                        _webSocketGrammars.Add(procId, new List<string> { fieldId });
                    }
                    else
                    {
                        _webSocketGrammars[procId].Add(fieldId);
                    }

                    // The grammar text is read from the grammar key, which must hold a string.
                    _fieldManagerScript.AddGrammarField(fieldId, (string)messageObject["grammar"]);
                }
                else if (msg == "RemoveGrammar")
                {
                    if (_webSocketGrammars.ContainsKey(procId))
                    {
                        // List.Remove drops only the first matching id, and an emptied list
                        // removes its process entry. For example, with [a, b], removing a leaves
                        // [b], then removing b deletes the key.
                        _webSocketGrammars[procId].Remove(fieldId);
                        if (_webSocketGrammars[procId].Count == 0)
                        {
                            _webSocketGrammars.Remove(procId);
                        }
                    }
                    // The script is told to remove the field even when this process never
                    // registered it.
                    _fieldManagerScript.RemoveField(fieldId);
                }
            }
        }

        void WebSocketServer_SessionClosed(IntPtr procId)
        {
            if (_webSocketGrammars.ContainsKey(procId))
            {
                if (_webSocketGrammars[procId].Count > 0)
                {
                    _log.Info($"procId={procId} - removing all grammars for session");
                }
                // Each tracked field is removed from the script before the process entry itself is
                // deleted; an id added twice is removed twice.
                foreach (var fieldId in _webSocketGrammars[procId])
                {
                    _fieldManagerScript.RemoveField(fieldId);
                }
                _webSocketGrammars.Remove(procId);
            }
            return;
        }
        #endregion
    }
}
