using ApplicationInterfaceLib.Core;
using ApplicationInterfaceLib.Core.Macros;
using Configuration.Core;
using DesktopDictation.RemoteClient;
using FDScriptingContract.ApplicationState;
using log4net;
using RemoteClient;
using RemoteContract;
using System;
using System.Collections.Generic;
using WelreVan.VCC.Channels;
using WelreVan.VCC.Service;

namespace ApplicationControl.Core.Remote
{
    /// <summary>
    /// Client side of one remote session (one process id): the channel to the remote helper, its
    /// RPC proxies, and the helper's callbacks re-raised as events with this object as sender.
    /// The channel is opened lazily by GetInstance.
    /// </summary>
    public class ApplicationRemoteService
    {
        /// <summary>
        /// These three delegates carry no sender. RemoteAppManager forwards them in the same
        /// sender-less form.
        /// </summary>
        public delegate void ConnectedToServerEventHandler(string sessionInfo, Version connectorVersion);
        public delegate void TargetApplicationStateUpdatedEventHandler(string json);
        public delegate void TargetApplicationStateUpdated2EventHandler(TargetApplicationState appState);

        public event ConnectedToServerEventHandler ConnectedToServer;
        public event EventHandler<ChannelDisconnectedEventArgs> ChannelDisconnected;
        public event EventHandler<ActiveWindowChangedArgs> ActiveWindowChanged;
        public event EventHandler<SSOUserUpdatedArgs> SSOUserUpdated;
        public event EventHandler<ScriptFieldAddedArgs> ScriptFieldAdded;
        public event EventHandler<ScriptFieldRemovedArgs> ScriptFieldRemoved;
        public event EventHandler EmrApplicationClosed;
        public event TargetApplicationStateUpdatedEventHandler TargetApplicationStateUpdated;
        public event TargetApplicationStateUpdated2EventHandler TargetApplicationStateUpdated2;
        public event EventHandler<ShowNotificationArgs> ShowNotification;
        public event EventHandler<ShowLocalizedNotificationArgs> ShowLocalizedNotification;
        public event EventHandler<AddRALArgs> AddRAL;
        public event EventHandler<ExecuteBuiltInCommandArgs> ExecuteBuiltInCommand;
        public event EventHandler<SetTargetWindowArgs> SetTargetWindow;
        public event EventHandler<HeardWordArgs> HeardWord;
        public event EventHandler<SetMicrophoneArgs> SetMicrophone;
        public event EventHandler<AddCapdAlertJsonArgs> AddCapdAlertJson;
        public event EventHandler<RemoveCapdAlertArgs> RemoveCapdAlert;
        public event EventHandler ShowCapd;
        public event EventHandler HideCapd;
        public event EventHandler<SpeakTextArgs> SpeakText;
        public event EventHandler InterruptAnySpeechPlayback;
        public event EventHandler<SetCompletedStateArgs> SetCompletedState;
        public event EventHandler CloseConversation;
        public event EventHandler RecallConversation;
        public event EventHandler StartNewConversation;
        public event EventHandler<ShowListArgs> ShowList;
        public event EventHandler<ShowSentMessageArgs> ShowSentMessage;
        public event EventHandler ShowWaitingMessage;
        public event EventHandler<ShowReceivedMessageArgs> ShowReceivedMessage;
        public event EventHandler<AcknowledgeActionDoneArgs> AcknowledgeActionDone;
        public event EventHandler<ShowPatientArgs> ShowPatient;
        public event EventHandler<ShowSuggestionsArgs> ShowSuggestions;
        public event EventHandler<WriteToActivityLogArgs> WriteToActivityLog;
        public event EventHandler<CommandExecutionFailedArgs> CommandExeuctionFailed;
        public event EventHandler<BuiltInCommandExecutionFailedArgs> BuiltInCommandExeuctionFailed;
        public event EventHandler<ScriptCompleteArgs> ScriptComplete;
        public event EventHandler<ScriptErrorArgs> ScriptException;
        public event EventHandler<AssistantScriptExceptionArgs> AssistantException;

        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Milliseconds a call to the helper waits for its result, and the time within which a
        /// call from the helper must be answered.
        /// </summary>
        private const int ResultTimeoutMs = 5000;
        private const int RespondTimeoutMs = 5000;

        private readonly IEnvironmentExt _environment;
        private readonly ICommunicationChannel _channel;
        private readonly RemoteApplicationControl _remote;
        /// <summary>
        /// Serializes Connect so that two callers cannot both open the channel or both raise
        /// ConnectedToServer.
        /// </summary>
        private readonly object _connectLock = new object();

        public uint ProcId { get; }
        /// <summary>
        /// Settable because RemoteAppManager moves a channel to a new top-level window of the same
        /// process.
        /// </summary>
        public IntPtr WinHandle { get; set; }

        /// <summary>
        /// The helper's version, read each time the channel is opened; null until then.
        /// </summary>
        public Version FDConnectVersion { get; private set; }

        /// <summary>
        /// Whether the channel driver on this side is loaded, as of the last GetInstance call.
        /// </summary>
        public TimestampedStatus DriverLoaded { get; } = new TimestampedStatus();

        /// <summary>
        /// Whether the channel to the helper is open; cleared when it disconnects or is closed.
        /// </summary>
        public TimestampedStatus ConnectionEstablished { get; } = new TimestampedStatus();

        /// <summary>
        /// Set by RemoteAppManager.SetLogin on every registered channel, whatever its remote type.
        /// </summary>
        public string LoggedInUser { get; set; }

        /// <summary>
        /// Without a channel the remote-desktop virtual channel for procId is used.
        /// </summary>
        public ApplicationRemoteService(uint procId, IntPtr winHandle, IEnvironmentExt environment, ICommunicationChannel channel)
        {
            ProcId = procId;
            WinHandle = winHandle;
            _environment = environment;
            _channel = channel ?? new VDClient(procId);
            // One ServiceChannel carries every proxy on this channel. Calls in both directions
            // share the same 5000 ms bound.
            _remote = new RemoteApplicationControl(procId, new ServiceChannel(_channel, ResultTimeoutMs, RespondTimeoutMs));
            // Hooked up in the constructor, before any Open, so every disconnect of this channel
            // clears ConnectionEstablished.
            _remote.ChannelDisconnected += Remote_ChannelDisconnected;

            var events = _remote.Events;
            events.ActiveWindowChanged += (s, args) => ActiveWindowChanged?.Invoke(this, args);
            // Log lines from the helper become Info entries in this side's log, tagged with the
            // process id and remote type. No event is raised for them.
            events.WriteLineToLog += (s, args) => _log.Info($"Channel[{ProcId}] {GetRemoteType()}: {args.line}");
            events.SSOUserUpdated += (s, args) => SSOUserUpdated?.Invoke(this, args);
            events.ScriptFieldAdded += (s, args) => ScriptFieldAdded?.Invoke(this, args);
            events.ScriptFieldRemoved += (s, args) => ScriptFieldRemoved?.Invoke(this, args);
            events.EmrApplicationClosed += (s, args) => EmrApplicationClosed?.Invoke(this, args);
            // These two pass only the payload, so their handlers never learn which channel the
            // update came from.
            events.TargetApplicationStateUpdated += (s, args) => TargetApplicationStateUpdated?.Invoke(args.Json);
            events.TargetApplicationStateUpdated2 += (s, args) => TargetApplicationStateUpdated2?.Invoke(args.AppState);
            events.ShowNotification += (s, args) => ShowNotification?.Invoke(this, args);
            events.ShowLocalizedNotification += (s, args) => ShowLocalizedNotification?.Invoke(this, args);
            events.AddRAL += (s, args) => AddRAL?.Invoke(this, args);
            events.ExecuteBuiltInCommand += (s, args) => ExecuteBuiltInCommand?.Invoke(this, args);
            events.SetTargetWindow += (s, args) => SetTargetWindow?.Invoke(this, args);
            events.HeardWord += (s, args) => HeardWord?.Invoke(this, args);
            events.SetMicrophone += (s, args) => SetMicrophone?.Invoke(this, args);
            events.AddCapdAlertJson += (s, args) => AddCapdAlertJson?.Invoke(this, args);
            events.RemoveCapdAlert += (s, args) => RemoveCapdAlert?.Invoke(this, args);
            events.ShowCapd += (s, args) => ShowCapd?.Invoke(this, args);
            events.HideCapd += (s, args) => HideCapd?.Invoke(this, args);
            events.SpeakText += (s, args) => SpeakText?.Invoke(this, args);
            events.InterruptAnySpeechPlayback += (s, args) => InterruptAnySpeechPlayback?.Invoke(this, args);
            events.SetCompletedState += (s, args) => SetCompletedState?.Invoke(this, args);
            events.CloseConversation += (s, args) => CloseConversation?.Invoke(this, args);
            events.RecallConversation += (s, args) => RecallConversation?.Invoke(this, args);
            events.StartNewConversation += (s, args) => StartNewConversation?.Invoke(this, args);
            events.ShowList += (s, args) => ShowList?.Invoke(this, args);
            events.ShowSentMessage += (s, args) => ShowSentMessage?.Invoke(this, args);
            events.ShowWaitingMessage += (s, args) => ShowWaitingMessage?.Invoke(this, args);
            events.ShowReceivedMessage += (s, args) => ShowReceivedMessage?.Invoke(this, args);
            events.AcknowledgeActionDone += (s, args) => AcknowledgeActionDone?.Invoke(this, args);
            events.ShowPatient += (s, args) => ShowPatient?.Invoke(this, args);
            events.ShowSuggestions += (s, args) => ShowSuggestions?.Invoke(this, args);
            events.WriteToActivityLog += (s, args) => WriteToActivityLog?.Invoke(this, args);
            events.CommandExecutionFailed += (s, args) => CommandExeuctionFailed?.Invoke(this, args);
            events.BuiltInCommandExecutionFailed += (s, args) => BuiltInCommandExeuctionFailed?.Invoke(this, args);
            events.ScriptComplete += (s, args) => ScriptComplete?.Invoke(this, args);
            events.ScriptException += (s, args) => ScriptException?.Invoke(this, args);
            events.AssistantScriptException += (s, args) => AssistantException?.Invoke(this, args);
        }

        /// <summary>
        /// The name of the kind of remote session, for logs and the session info.
        /// </summary>
        protected virtual string GetRemoteType() { return "Remote"; }

        /// <summary>
        /// Opens the channel if needed and returns the helper's current text field, or null when
        /// the channel is not ready or the helper reports no field. SSO data reported with the
        /// field is raised as SSOUserUpdated.
        /// </summary>
        public IApplicationTextField GetInstance()
        {
            // Exceptions from Open or from the version read are not caught, so they propagate to
            // the caller.
            if (!Connect())
            {
                return null;
            }

            var data = _remote.GetInstance();
            // SSOUserUpdated is raised before the field is returned, so its handlers run before
            // the caller sees the result.
            if (data?.Sso != null)
            {
                SSOUserUpdated?.Invoke(this, data.Sso);
            }
            return data?.Application;
        }

        /// <summary>
        /// Virtual so that a subclass can drop its own per-window state first, as
        /// ApplicationVMWareBridged does.
        /// </summary>
        public virtual void Close()
        {
            _log.Info($"Channel[{ProcId}] Close {GetRemoteType()}");
            _remote.Close();
            // The status is cleared only after _remote.Close returns.
            ConnectionEstablished.Status = false;
        }

        public IRemoteScripting GetScripting()
        {
            return _remote.RemoteScripting;
        }

        public FDScriptingContract.Interactions.IAutoItEx GetAutoItEx()
        {
            return _remote.GetAutoItEx();
        }

        public IUser32Proxy GetUser32()
        {
            return _remote.GetUser32();
        }

        public IWindowTargeting GetWindowTargeting()
        {
            return _remote.WindowTargeting;
        }

        /// <summary>
        /// These forwarding calls do not go through Connect, so they never open the channel
        /// themselves.
        /// </summary>
        public void SaveCorrectionApp()
        {
            _remote.ApplicationControl.SaveCorrectionApp();
        }

        public void ClearCorrectionApp()
        {
            _remote.ApplicationControl.ClearCorrectionApp();
        }

        public void SetScriptedApplicationHandlers(string scriptedAppHandlersJson)
        {
            _remote.ApplicationControl.SetScriptedApplicationHandlers(scriptedAppHandlersJson);
        }

        public void ProcessScriptResult(string fieldId, string resultDetailJson)
        {
            _remote.ApplicationControl.ProcessScriptResult(fieldId, resultDetailJson);
        }

        public bool IsMonitoringEmr()
        {
            return _remote.ApplicationControl.IsMonitoringEmr();
        }

        public void SetProcessNameToScanForWindowMessageSupport(string processName)
        {
            _remote.ApplicationControl.SetProcessNameToScanForWindowMessageSupport(processName);
        }

        /// <summary>
        /// Updates DriverLoaded from the channel status and, when the channel is not open yet but
        /// ready, opens it, reads the helper's version and raises ConnectedToServer. Returns
        /// whether the channel is open.
        /// </summary>
        private bool Connect()
        {
            lock (_connectLock)
            {
                // Status is compared as a string. Any value other than the DriverNotLoaded name
                // counts as loaded. This runs on every call, even when the channel is already
                // open.
                DriverLoaded.Status = _channel.Status != VDClient.ChannelStatus.DriverNotLoaded.ToString();

                // An already open channel returns here with no version read and no event, so
                // ConnectedToServer fires once per open.
                if (_remote.IsOpen)
                {
                    return true;
                }

                // A channel that is not ready yet is not an error. The next GetInstance call tries
                // again.
                if (!_channel.IsReady)
                {
                    return false;
                }

                _log.Info($"Channel[{ProcId}] Open {GetRemoteType()}");
                _remote.Open();
                // The helper's version string must parse as a Version. A null or malformed string
                // throws out of Connect.
                FDConnectVersion = new Version(_remote.ApplicationControl.GetServerVersion());
                ConnectionEstablished.Status = true;
                _log.Info($"Channel[{ProcId}] Connected {GetRemoteType()} FDConnect {FDConnectVersion}");
            }

            // Raised after the lock is released, so a slow handler does not hold up other Connect
            // callers. GetSessionInfo makes one more call to the helper.
            ConnectedToServer?.Invoke(GetSessionInfo(), FDConnectVersion);
            return true;
        }

        /// <summary>
        /// A JSON object naming the kind of session, the helper's machine and version, and this
        /// client's machine and version.
        /// </summary>
        private string GetSessionInfo()
        {
            var info = new Dictionary<string, object>
            {
                { "RemoteType", GetRemoteType() },
                { "ServerMachineName", _remote.ConfigSystem.GetMachineName() },
                { "ConnectorVersion", FDConnectVersion?.ToString() },
                { "ClientMachineName", _environment.GetClientMachineName() },
                { "ClientVersion", _environment.GetApplicationVersion() },
            };
            return Newtonsoft.Json.JsonConvert.SerializeObject(info);
        }

        private void Remote_ChannelDisconnected(object sender, ChannelDisconnectedEventArgs e)
        {
            // The status is cleared before subscribers run, so they already see the channel as
            // down.
            ConnectionEstablished.Status = false;
            // Re-raised with this object as sender. RemoteAppManager casts the sender back to
            // ApplicationRemoteService to remove and close the channel.
            ChannelDisconnected?.Invoke(this, e);
        }
    }
}
