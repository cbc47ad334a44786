/*
 * Links the dictation host to a messaging channel, turning local focus, text, application-state,
 * settings and sign-in changes into outgoing messages. The constructor hooks login, settings,
 * remote-app and messenger events and subscribes to the common resource provider. InitializeFocus
 * must be called before focus and application-state events are forwarded and before text polling
 * starts. Text is polled on a one-shot timer that re-arms itself after each run, so polls never
 * overlap. Voice commands are kept in a field manager and reported through VoiceCommandFired.
 * Dispose stops polling and removes the focus, state and settings handlers and the resource
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using ApplicationControl.Core;
using ApplicationControl.Core.Echo;
using ApplicationControl.Core.Macros;
using ApplicationControl.Core.Remote;
using ApplicationControl.Core.Recording;
using Echo.Contract;
using log4net;
using FDScriptingContract.ApplicationState;
using SelsaLia.Core.DictationTarget;
using DesktopDictation;
using DesktopDictation.DictationTarget;
using Echo.Contract.Messages;
using RemoteClient;
using ApplicationInterfaceLib.Core;
using ApplicationControl.Core.ApplicationState;
using Interop.AnyModalCaptureCLR;
using DesktopDictation.Config;
using SelsaLia.Core.Profiles;

namespace SelsaLia.Core.Echo
{
    /// <summary>
    /// Exposes the host control to COM, and implements the host, resource-subscriber and
    /// macro-requestor contracts on top of the messenger.
    /// </summary>
    [ComVisible(true)]
    public class EchoHostControl : IHostControl, ResourceManagement.ICommonResourceSubscriber, IDisposable, IMacroExecutionRequestor
    {
        /// <summary>
        /// Holds the voice commands added by AddVoiceCommand; created once in the constructor with
        /// high priority and disposed in Dispose.
        /// </summary>
        private readonly FieldManagerGeneric _fieldManagerGeneric;
        /// <summary>
        /// This field and the user, server and settings fields below stay null until
        /// UpdateCommonResources receives a bundle, so every reader must handle null.
        /// </summary>
        private IAsyncRecognizer _recognizer;
        private IUserSettings _userSettings;
        private readonly UserSettingsMonitor _userSettingsMonitor;
        private readonly UserSessionDetails _sessionDetails;
        private IUserManager _userManager;
        private IServerConnection _serverConnection;
        private readonly IApplicationTextFieldMonitor _textFieldMonitor; //Used to monitor the ActiveApp and grab its Application State
        
        private readonly ApplicationStateChangeManager _appStateChangeManager;
        private readonly IMessengerWithEvents _messenger;
        private readonly IAppWindowFactory _appWindowFactory;
        /// <summary>
        /// Poll interval in milliseconds, read once in the constructor.
        /// </summary>
        private readonly int _getTextFrequency;
        /// <summary>
        /// One-shot timer: it is created with an infinite period, and GetText re-arms it in its
        /// finally block, so the next poll starts only after the current one ends.
        /// </summary>
        private System.Threading.Timer _getTextTimer;
        private System.Threading.Timer _capdLoadedCheckTimer;
        /// <summary>
        /// Last text seen by polling. It starts null, so the first poll that reads any text counts
        /// it as a change.
        /// </summary>
        private string _text;
        /// <summary>
        /// Volatile because the timer thread reads it while Dispose sets it on another thread.
        /// </summary>
        private volatile bool _stopGettingText;
        private const int CapdLoadedCheckFrequency = 1000;    //1 second
        /// <summary>
        /// Last document snapshot sent, used to skip identical repeats; SendLogOffMessage resets it
        /// to its default.
        /// </summary>
        private global::Echo.Contract.AppWindowData _priorDocChangedMessage;
        /// <summary>
        /// Set when the messenger reports a show request and cleared on logout; LoginComplete
        /// starts the check timer only while this is false.
        /// </summary>
        private bool _capdRunning;

        public event EventHandler ShowCapdEvent;
        public event EventHandler HideCapdEvent;
        public event EventHandler<VoiceCommandAsyncResultEventArg> VoiceCommandFired;

        private bool _disposed;

        /// <summary>
        /// Wraps fieldId in a result whose other two values are null. AddVoiceCommand passes the
        /// grammar name as fieldId, so handlers can tell which command fired.
        /// </summary>
        protected void FireVoiceCommandFired(string fieldId)
        {
            var args = new VoiceCommandAsyncResultEventArg(new VoiceCommandAsyncResult(fieldId, null, null));
            if (VoiceCommandFired != null)
            {
                VoiceCommandFired(this, args);
            }
        }

        public event ExecuteMacroHandler ExecuteMacro;
       

        /// <summary>
        /// Tells the common resource provider which resource set this subscriber wants; it is read
        /// after Subscribe in the constructor.
        /// </summary>
        public ResourceManagement.CommonResources DesiredResources
        {
            get { return ResourceManagement.CommonResources.EchoHostControl; }
        }

        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private IEditTargetText _editTargetText;

        /// <summary>
        /// Creates the editor from the text field monitor and window factory on the first get. A
        /// value set here is returned instead, and setting null makes the next get build a new one.
        /// </summary>
        public IEditTargetText EditTargetText
        {
            get { return _editTargetText ?? (_editTargetText = new EditTargetText(_textFieldMonitor, _appWindowFactory)); }
            set { _editTargetText = value; }
        }

        /// <summary>
        /// The accessors are empty, so handlers are never stored and this event is never raised;
        /// PatientContextChanged below behaves the same way.
        /// </summary>
        public event EventHandler HostControlUserLoggedOff
        {
            add { }
            remove { } 
        }
        
        public event EventHandler<PatientContextChangedEventArgs> PatientContextChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Only the first three arguments are null-checked. A null settingsMonitor, loginManager,
        /// messenger or remoteAppManager fails when the constructor subscribes to its events.
        /// </summary>
        public EchoHostControl(IApplicationTextFieldMonitor textFieldMonitor,
            ApplicationStateChangeManager appStateChangeManager,
            IMessengerWithEvents messenger,
            UserSettingsMonitor settingsMonitor,
            IRecordingControl recordingControl,
            UserSessionDetails sessionDetails,
            IAppWindowFactory appWindowFactory,
            RemoteAppManager remoteAppManager,
            DictationResultManager dictationResultManager,
            LoginManager loginManager)
        {
            _textFieldMonitor = textFieldMonitor ?? throw new ArgumentNullException("textFieldMonitor");
            _appStateChangeManager = appStateChangeManager ?? throw new ArgumentNullException("appStateChangeManager");
            _messenger = messenger ?? throw new ArgumentNullException("messenger");
            _fieldManagerGeneric = new FieldManagerGeneric(recordingControl, dictationResultManager, FieldCommand.Priority.High);
            _sessionDetails = sessionDetails;

            _userSettingsMonitor = settingsMonitor;
            _userSettingsMonitor.ChangeDetected += SettingsMonitor_ChangeDetected;
            _appWindowFactory = appWindowFactory;
            
            // Reads the poll interval from application settings, passing the one-second check
            // frequency as the default.
            _getTextFrequency = AppSettings.Get(SettingKeys.CAPDTextPollTime, CapdLoadedCheckFrequency);

            loginManager.LoginComplete += LoginManager_LoginComplete;
            loginManager.LogoutComplete += LoginManager_LogoutComplete;

            messenger.ShowCapdReceived += EchoMessenger_ShowCapdReceived;

            // Remote-app requests are forwarded through lambdas to the public methods, so remote
            // alerts and show or hide requests follow the same path as local calls.
            remoteAppManager.AddCapdAlertJson += (s, args) => AddCapdAlertJson(args.Json);
            remoteAppManager.RemoveCapdAlert += (s, args) => RemoveCapdAlert(args.RemovalText, args.Type);
            remoteAppManager.ShowCapd += (s, args) => ShowCapd();
            remoteAppManager.HideCapd += (s, args) => HideCapd();

            // Subscribed last, after every field is assigned, so any bundle delivered to
            // UpdateCommonResources finds the messenger, session details and monitors ready.
            ResourceManagement.CommonResourceProvider.Instance.Subscribe (this);
        }


        /// <summary>
        /// Derives the three flags from the user's effective settings. A flag is true only when its
        /// key exists and its value upper-cases to "TRUE", so "true" and "True" count but "yes" or
        /// "1" do not. When either argument is null, it returns the signed-off defaults without
        /// touching the config file. Otherwise it compares the CapdOnly flag with the value stored
        /// before the call.
        /// </summary>
        public static CapdProperties GetCapdProperties(IUserManager userManager, IUserSettings userSettings)
        {
            bool priorCapdOnlyOption = AppSettings.Get(SettingKeys.CAPDOnly, false);

            if (userManager == null || userSettings == null)
            {
                return CapdProperties.SignedOffDefaults;
            }

            CapdProperties capdProperties = new CapdProperties();

            Dictionary<string, string> settings = userSettings.GetEffectiveSettings(userManager);

            if (settings.ContainsKey("CapdEnabled") && (settings["CapdEnabled"].ToUpper() == "TRUE"))
            {
                capdProperties.IsEnabled = true;
            }

            if (settings.ContainsKey("RunSilent") && (settings["RunSilent"].ToUpper() == "TRUE"))
            {
                capdProperties.IsSilent = true;
            }

            if (settings.ContainsKey("CapdOnly") && (settings["CapdOnly"].ToUpper() == "TRUE"))
            {
                capdProperties.IsCapdOnly = true;
            }

            // Writes the flag only when it changed. For example, a stored false and a "true"
            // setting write "True", because bool.ToString capitalises.
            UpdateConfigFileForCapdOnly(priorCapdOnlyOption, capdProperties.IsCapdOnly);

            return capdProperties;
        }

        /// <summary>
        /// The alert data is built on the caller's thread, so a failure there reaches the caller.
        /// Creating and sending the message is handed to the UI thread helper, and any exception
        /// there is only logged.
        /// </summary>
        public void AddCapdAlertJson(string json)
        {
            InternalJsonAlertData alert = new InternalJsonAlertData(json);

            UiThreadUtil.BeginInvokeIfRequired(() =>
            {
                try
                {
                    var message = new InternalAlertMessage(alert);
                    _messenger.SendMessage(message);
                }
                catch (Exception ex)
                {
                    _log.Error (ex);
                }
            });
        }

        public void RemoveCapdAlert(string removalText, int type)
        {
            // The int is cast straight to MessageRemovalType, and C# allows values outside the
            // named members. The message sent is rebuilt inside the closure from this object's two
            // fields.
            InternalAlertRemovalMessage alert = new InternalAlertRemovalMessage(removalText, (MessageRemovalType)type);

            UiThreadUtil.BeginInvokeIfRequired(() =>
            {
                try
                {
                    var message = new InternalAlertRemovalMessage(alert.MessageRemovalText, alert.MessageRemovalType);
                    _messenger.SendMessage(message);
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            });
        }

        /// <summary>
        /// Only raises the local event; no message goes to the messenger. HideCapd works the same
        /// way.
        /// </summary>
        public void ShowCapd()
        {
            if (ShowCapdEvent != null)
                ShowCapdEvent(this, EventArgs.Empty);
        }

        public void HideCapd()
        {
            if (HideCapdEvent != null)
                HideCapdEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Starts forwarding. It sends an initial focus message, hooks active-app and
        /// application-state events, sends the current state, and starts polling once.
        /// </summary>
        public void InitializeFocus()
        {
            _log.Info("initializing");

            //Set the active app window
            var activeApp = _textFieldMonitor.GetActiveApp();
            var dictationAppWin = _textFieldMonitor.DictationAppWin;
            // The focus message is sent only for a real target: both windows must be present and
            // the active app must not be the ApplicationNull placeholder.
            if (dictationAppWin != null && activeApp != null && !(activeApp is ApplicationNull))
            {
                this.SendFocusChangedMessage(activeApp, dictationAppWin);
            }

            //Register to handle changes in the active app
            _textFieldMonitor.ActiveAppUpdated += AppMonitor_ActiveAppUpdated;

            _appStateChangeManager.TargetApplicationStateUpdated += ApplicationStateChangeManager_TargetApplicationStateUpdated;
            // Sent even when the focus message above was skipped. The active app is read again,
            // and a null app fails inside SendApplicationStateChangedMessage, where the error is
            // only logged.
            this.SendApplicationStateChangedMessage(_textFieldMonitor.GetActiveApp(), _textFieldMonitor.DictationAppWin, _appStateChangeManager.GetCurrentState());

            // The guard allows only one timer, and no timer is created after Dispose has set the
            // stop flag.
            if (_getTextTimer == null && !_stopGettingText)
            {
                _log.Info(string.Format("polling for text changes no more than once per {0}ms", _getTextFrequency));
                // The first poll fires after one interval. Because the period is Infinite, later
                // polls happen only when GetText re-arms the timer.
                _getTextTimer = new System.Threading.Timer(ExceptionSafeDelegates.CreateTimerCallback(GetText), null, _getTextFrequency, System.Threading.Timeout.Infinite);
            }

            _log.Info("initialized");
        }

        public void AddVoiceCommand(string grammarName, string jsgfGrammar)
        {
            // The callback ignores its argument and raises VoiceCommandFired with grammarName.
            // RemoveVoiceCommand removes the command by this same name.
            _fieldManagerGeneric.Add(new FieldCommand(jsgfGrammar, grammarName, (o) => FireVoiceCommandFired(grammarName)));
        }

        public void RemoveVoiceCommand(string grammarName)
        {
            _fieldManagerGeneric.Remove(grammarName);
        }

        public void ExecuteCommand(string commandName)
        {
            // Describes the command as a voice-sourced macro of undefined type from the
            // LostFocusMacro device; the second argument of the handler is null. With no
            // subscriber, nothing happens.
            var commandDetails = new MacroExecutionDetails(
                commandName,
                CommandType.Undefined,
                MacroExecutionSource.Voice,
                MacroDeviceType.LostFocusMacro
            );

            ExecuteMacro?.Invoke(commandDetails, null);
        }

        #region Private Methods

        /// <summary>
        /// When called off the main UI thread, it posts itself back to the UI thread and returns.
        /// The message itself is then built on a background task.
        /// </summary>
        private void SettingsMonitor_ChangeDetected(object sender, EventArgs args)
        {
            //Ensure us running on the dispatcher thread
            if (!UiThreadUtil.IsMainUiThread())
            {
                UiThreadUtil.BeginInvoke (() => this.SettingsMonitor_ChangeDetected(sender, args));
                return;
            }

            this.SendUpdateUserSettingsMessage();
        }

        private static void UpdateConfigFileForCapdOnly(bool prior, bool current)
        {
            if (prior != current)
            {
                AppSettings.Set("CAPDOnly", current.ToString());
            }
        }

        /// <summary>
        /// Marks the receiver as running and stops the login check timer. Disposal errors are
        /// swallowed, and the field keeps the disposed timer.
        /// </summary>
        private void EchoMessenger_ShowCapdReceived(bool isSilent)
        {
            _capdRunning = true;

            try
            {
                _capdLoadedCheckTimer?.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Clearing the flag lets the next LoginComplete start a fresh check timer.
        /// </summary>
        private void LoginManager_LogoutComplete(object sender, System.EventArgs eventArgs)
        {
            _capdRunning = false;

            try
            {
                _capdLoadedCheckTimer?.Dispose();
            }
            catch { }
        }

        private void LoginManager_LoginComplete(object sender, System.EventArgs eventArgs)
        {
            if (!_capdRunning)
            {
                _log.Info("starting timer to repeatedly send login events to capd until we get a capd loaded event");
                // First check after 1000 ms, then every 60000 ms, until a show request or a logout
                // disposes the timer.
                _capdLoadedCheckTimer = new System.Threading.Timer(ExceptionSafeDelegates.CreateTimerCallback(CapdLoadedCheck), null, CapdLoadedCheckFrequency, (int)TimeSpan.FromMinutes(1).TotalMilliseconds);
            }
        }

        private void SendLoginMessage()
        {
        }

        /// <summary>
        /// Runs on a task that is not awaited, so callers return at once and its true or false
        /// result is discarded. Sending is skipped when no user name or settings are known yet, and
        /// exceptions are logged.
        /// </summary>
        private void SendUpdateUserSettingsMessage()
        {
            _log.Info("SendUpdateUserSettingsMessage sending");
            Task.Run(() => {
                _log.Info("SendUpdateUserSettingsMessage sending on background thread");
                if (string.IsNullOrEmpty(_serverConnection?.userName) || _userSettings == null)
                {
                    _log.Info("SendUpdateUserSettingsMessage failed to send because server connection or settings info is not set");
                    return false;
                }

                try
                {
                    _log.Info($"SendUpdateUserSettingsMessage sending updated settings for username='{_serverConnection.userName}'");
                    var settings = GetUserSettingsForEcho();
                    var updatedUserSettingsMsg = new UserSettingsChangedMessage(settings);
                    _messenger.SendMessage(updatedUserSettingsMsg);
                    return true;
                }
                catch (Exception e)
                {
                    _log.Error("SendUpdateUserSettingsMessage exception", e);
                    return false;
                }
            });
        }

        /// <summary>
        /// Resets the duplicate filter so a document sent after log off is not compared with the
        /// last user's snapshot. Unlike document messages, this send is synchronous.
        /// </summary>
        private void SendLogOffMessage()
        {
            try
            {
                _log.Info("sending");
                _priorDocChangedMessage = default(global::Echo.Contract.AppWindowData);

                _messenger.SendMessage(new UserLoggedOffMessage());
                _log.Info("sent");
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        /// <summary>
        /// Sends a focus changed message with the active app's text
        /// </summary>
        /// <param name="activeApp">Active Application (can be a TextControl, ApplicationNull, etc)</param>
        /// <param name="dictationAppWin">AppWindow of the current dictation target app.</param>
        private void SendFocusChangedMessage(IApplicationTextField activeApp, IAppWindow dictationAppWin)
        {
            try
            {
                // GetAllText runs on the calling thread. Any failure, including a null activeApp,
                // is logged and the message is dropped.
                this.SendDocumentChangedMessage(activeApp, dictationAppWin, activeApp.GetAllText(), DocumentChangeType.FocusChanged);
            }
            catch (Exception e)
            {
                _log.Error(e);

            }
        }

        /// <summary>
        /// Sends a text changed message with the active app's text
        /// </summary>
        /// <param name="activeApp"></param>
        /// <param name="text"></param>
        private void SendTextChangedMessage(IApplicationTextField activeApp, IAppWindow dictationAppWin, string text)
        {
            try
            {
                this.SendDocumentChangedMessage(activeApp, dictationAppWin, text, DocumentChangeType.TextChanged);
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        /// <summary>
        /// Sends a Document changed (or focus changed) message
        /// </summary>
        /// <param name="activeApp">Active Application (can be a TextControl, ApplicationNull, etc)</param>
        /// <param name="text">text from the dictationAppWin</param>
        /// <param name="dictationAppWin">AppWindow of the current dictation target app.</param>
        /// <param name="changeType">change in document (i.e. Focus Changed, Text Changed, etc).</param>
        private void SendDocumentChangedMessage(IApplicationTextField activeApp, IAppWindow dictationAppWin, string text, DocumentChangeType changeType)
        {
            // Gets window data, ignores focus on the listed processes, builds a snapshot, skips it
            // if it repeats the last one, then attaches the serialized application state and sends
            // it on a background task.
            try
            {
                ApplicationInterfaceLib.Core.AppWindowData appWindow = null;
                try
                {
                    appWindow = activeApp.AppWindowData;
                }
                catch
                {
                    // Only remote apps fall back to the client window's data; for local apps the
                    // error is rethrown to the outer catch, which logs it and drops the message.
                    if (!activeApp.IsRemoteApp)
                        throw;
                    _log.Info("Unable to get AppWindowData from remote app (probably because Connector hasn't been updated).  Using client app window data instead.");
                    appWindow = new ApplicationInterfaceLib.Core.AppWindowData(dictationAppWin.WindowHandle, dictationAppWin.GetProcessId(), dictationAppWin.GetProcessName(), dictationAppWin.GetRealClassName(), dictationAppWin.GetTopWindowTitle(), dictationAppWin.GetTopWindowHandle());
                }
                // string.Equals here is case-sensitive, so only exact process names are filtered.
                if (appWindow.ProcessName.Equals("SelsaLia") || appWindow.ProcessName.Equals("devenv"))
                {
                    //Ignore the scenario where FD or the IDE is focused, unless the dictation target is a speech box.
                    if (!activeApp.IsSpeechBox)
                        return;
                }
                
                string log = $"sending changeType={changeType} windowHandle={appWindow.WindowHandle} processId={appWindow.ProcessId} processName='{appWindow.ProcessName}' realClassName='{appWindow.RealClassName}' topWindowTitle='{appWindow.TopWindowTitle}' topWindowHandle={appWindow.TopWindowHandle}";
                // Document text goes into the log only at debug level, with line breaks escaped.
                if (_log.IsDebugEnabled)
                    log += " text='" + TextUtil.EscapeCRLF(text) + "'";

                _log.Info(log);
                var currentDocChangedMessage = new global::Echo.Contract.AppWindowData(appWindow.ProcessId.ToString(), appWindow.ProcessName, appWindow.TopWindowHandle, appWindow.WindowHandle, appWindow.TopWindowTitle, appWindow.RealClassName, text, activeApp.IsSpeechBox);
                // The change type is not part of the snapshot. A TextChanged that carries the same
                // window and text as an earlier FocusChanged is dropped if Equals reports a match.
                if ((_priorDocChangedMessage != null) && _priorDocChangedMessage.Equals(currentDocChangedMessage))
                {
                    _log.Info("Message is the same as the previous one that was sent. Skipping");
                    return;
                }
                // Recorded before the background send, so a send that later fails still suppresses
                // an identical retry.
                _priorDocChangedMessage = currentDocChangedMessage;

                string appStateStringJson = ApplicationStateSerializer.Serialize(_appStateChangeManager.GetCurrentState());
                var docChangedMsg = new DocumentChangedMessage ( currentDocChangedMessage, changeType, appStateStringJson);
                // The send runs on a task that is not awaited; its exceptions never reach the
                // catch below.
                Task.Run(() => _messenger.SendMessage(docChangedMsg));
                _log.Info("sent");
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Sends a ApplicationState changed message with the active app's text
        /// </summary>
        /// <param name="activeApp">Active Application (can be a TextControl, ApplicationNull, etc)</param>
        /// <param name="dictationAppWin">AppWindow of the current dictation target app.</param>
        /// <param name="appState">New appState to send in the message.</param>
        private void SendApplicationStateChangedMessage (IApplicationTextField activeApp, IAppWindow dictationAppWin, TargetApplicationState appState)
        {
            // Unlike SendDocumentChangedMessage, this method applies no process-name filter and no
            // duplicate check.
            try
            {
                ApplicationInterfaceLib.Core.AppWindowData appWindow = null;
                try
                {
                    appWindow = activeApp.AppWindowData;
                }
                catch
                {
                    if (!activeApp.IsRemoteApp)
                        throw;
                    _log.Info("Unable to get AppWindowData from remote app (probably because Connector hasn't been updated).  Using client app window data instead.");
                    appWindow = new ApplicationInterfaceLib.Core.AppWindowData(dictationAppWin.WindowHandle, dictationAppWin.GetProcessId(), dictationAppWin.GetProcessName(), dictationAppWin.GetRealClassName(), dictationAppWin.GetTopWindowTitle(), dictationAppWin.GetTopWindowHandle());
                }
                string log = $"sending changeType= 'EMR ApplicationState' windowHandle={appWindow.WindowHandle} processId={appWindow.ProcessId} processName='{appWindow.ProcessName}' realClassName='{appWindow.RealClassName}' topWindowTitle='{appWindow.TopWindowTitle}' topWindowHandle={appWindow.TopWindowHandle}";

                 // Overwrites the user OID on the passed state object with the session speaker's
                 // value before it is serialized.
                 appState.User.OID = _sessionDetails.SpeakerOid.ToString();
                string appStateStringJson = ApplicationStateSerializer.Serialize(appState);
                if (_log.IsDebugEnabled)
                    log += " appStateStringJson='" + TextUtil.EscapeCRLF(appStateStringJson) + "'";
                

                _log.Info(log);

                // Reads the full text on the calling thread and sends it with the state, so a text
                // failure drops the whole message.
                global::Echo.Contract.AppWindowData currentDocChangedMessage = new global::Echo.Contract.AppWindowData(appWindow.ProcessId.ToString(), appWindow.ProcessName, appWindow.TopWindowHandle, appWindow.WindowHandle, appWindow.TopWindowTitle, appWindow.RealClassName, activeApp.GetAllText(), activeApp.IsSpeechBox);
                var appStateChangedMsg = new ApplicationStateChangedMessage(appStateStringJson, currentDocChangedMessage);
                Task.Run(() => _messenger.SendMessage(appStateChangedMsg));
                _log.Info("sent");


            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Callback of the login check timer; it stops acting once the receiver is marked as
        /// running.
        /// </summary>
        private void CapdLoadedCheck(object data)
        {
            if (_capdRunning)
                return;

            SendLoginMessage();
        }

        /// <summary>
        /// If stopped, it returns without re-arming. Otherwise it reads the active app's text and
        /// sends a TextChanged message only when the text differs from the last value. The finally
        /// block re-arms the timer unless stopping, even after a null app or an error. With a 1000
        /// ms interval, polls start 1000 ms after the previous one ends, so the spacing is 1000 ms
        /// plus the poll's own time.
        /// </summary>
        private void GetText(object data)
        {
            if (_stopGettingText)
                return;

            try
            {
                _log.Info("polling dictation window text for changes");
                IApplicationTextField app = this._textFieldMonitor.GetActiveApp();
                if ( app == null)
                {
                    _log.Info("failed to get text because active app is null");
                    return;
                }
                string text = app.GetAllText();
                if (text != _text)
                {
                    // A null dictation window throws here; the catch logs it and the finally block
                    // still re-arms the timer.
                    IntPtr dictationWindowHandle = _textFieldMonitor.DictationAppWin.WindowHandle;
                    if (_log.IsDebugEnabled)
                    {
                        _log.InfoFormat("text changed dictationWindowHandle={0} newText='{1}' oldText='{2}'", dictationWindowHandle, TextUtil.EscapeCRLF(text), TextUtil.EscapeCRLF(_text));
                    }
                    else
                    {
                        _log.Info ($"text changed dictationWindowHandle={dictationWindowHandle}");
                    }
                    SendTextChangedMessage (app, _textFieldMonitor.DictationAppWin, text);
                    // Stored even if the send failed, because SendTextChangedMessage catches its
                    // own errors; the same text is not resent on the next poll.
                    _text = text;
                }
                _log.Info("done");
            }
            catch(Exception ex)
            {
                _log.Error(ex);
            }
            finally
            {
                if (!_stopGettingText)
                    _getTextTimer.Change(_getTextFrequency, 0);
            }
        }

        /// <summary>
        /// Adds the recognizer session id to the effective settings and reads flags and the
        /// endpoint from them. Any failure returns settings built from an empty dictionary: a
        /// duplicate RecognizerSessionId key makes Add throw, and a malformed CapdEndpoint makes
        /// the Uri constructor throw.
        /// </summary>
        private EchoUserSettings GetUserSettingsForEcho()
        {
            try
            {
                var settings = _userSettings.GetEffectiveSettings(_userManager);

                if( _recognizer != null)
                    settings.Add("RecognizerSessionId", _recognizer.currentSessionId);

                // Lower-casing makes "True" and "TRUE" both count as true; any other value is
                // false.
                bool runSilent = settings.ContainsKey("RunSilent") && settings["RunSilent"].ToLower() == "true";
                bool storeNarrativesInCatalyst = settings.ContainsKey("StoreNarrativesInCatalyst") && settings["StoreNarrativesInCatalyst"].ToLower() == "true";
                Uri baseUri = (settings.ContainsKey("CapdEndpoint") ? new Uri(settings["CapdEndpoint"]) : null);

                return new EchoUserSettings(settings)
                {
                    RunSilent = runSilent,
                    CapdServicesBaseAddress = baseUri,
                    StoreNarrativeInCatalyst = storeNarrativesInCatalyst
                };
            }
            catch(Exception ex)
            {
                _log.Error(ex);
                return new EchoUserSettings(new Dictionary<string, string>());
            }
        }

        private void AppMonitor_ActiveAppUpdated(IApplicationTextFieldMonitor appTextFieldMonitor, IAppWindow focusAppWin, IAppWindow dictationAppWin, IApplicationTextField activeApp)
        {
            _log.Info("handling active app updated...");
            // Each change of active app sends a FocusChanged message, subject to the duplicate
            // filter.
            this.SendFocusChangedMessage(activeApp, dictationAppWin);
        }

        private void ApplicationStateChangeManager_TargetApplicationStateUpdated(TargetApplicationState newState, ApplicationStateComponents changedComponents)
        {
            _log.Info("handling application state updated....");

            // Uses the new state passed in but reads the active app and dictation window afresh.
            this.SendApplicationStateChangedMessage(_textFieldMonitor.GetActiveApp(), _textFieldMonitor.DictationAppWin, newState);
        }

        #endregion

        #region ICommonResourceSubscriber

        /// <summary>
        /// The previous user name and settings version must be captured before the fields are
        /// replaced from the bundle. A log off is sent when a known user changes, either to another
        /// user or to none. For example, a change from user A to an empty name sends the log off
        /// and then returns at the empty-name check. GetCapdProperties may also rewrite the
        /// CapdOnly config value here.
        /// </summary>
        void ResourceManagement.ICommonResourceSubscriber.UpdateCommonResources(ResourceManagement.CommonResourcesBundle bundle)
        {
            _log.Info("handling resource change");
            try
            {
                string prevUserName = _serverConnection?.userName ?? string.Empty;
                int prevSettingsVersion = _userSettings?.version ?? 0;

                _recognizer = bundle.AsyncRecognizer;
                _userSettings = bundle.UserSettings;
                _userManager = bundle.UserManager;
                _serverConnection = _userManager?.serverConnection;

                string currUserName = _serverConnection?.userName ?? string.Empty;
                int currSettingsVersion = _userSettings?.version ?? 0;
                CapdProperties capdProperties = GetCapdProperties (_userManager, _userSettings);

                _log.Info($"CAPD properties -- IsEnabled: {capdProperties.IsEnabled}  IsCapdOnly: {capdProperties.IsCapdOnly}  IsSilent: {capdProperties.IsSilent}");
                _log.Info($"currUserName: {currUserName}  prevUserName: {prevUserName}  currSettingsVersion: {currSettingsVersion}  prevSettingsVersion: {prevSettingsVersion}");

                if (!string.IsNullOrEmpty(prevUserName) && (prevUserName != currUserName))
                {
                    _log.Info($"log off detected prevUserName='{prevUserName}' currUserName='{currUserName}'");
                    this.SendLogOffMessage();
                }
                // After any log off, the three returns skip the login step in offline fallback
                // mode, when nobody is signed in, or when the feature is disabled.
                if (_sessionDetails.IsOfflineFallbackMode)
                {
                    return;
                }
                if (string.IsNullOrEmpty(currUserName))
                {
                    return;
                }
                if (!capdProperties.IsEnabled)
                {
                    return;
                }

                _log.Info($"Sending CAPD LoginMessage. prevUserName='{prevUserName}' currUserName='{currUserName}' prevVersion='{prevSettingsVersion}' currVersion='{currSettingsVersion}'");
                this.SendLoginMessage();
                _log.Info("resource change handled");
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            // The standard dispose pattern; no finalizer is declared here, so SuppressFinalize
            // only has an effect on subclasses that add one.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second call returns here, so the handlers are removed only once.
            if (_disposed)
                return;

            if (disposing)
            {
                // Set before the timer is disposed, so a poll that runs afterwards returns early
                // and does not re-arm a disposed timer.
                this._stopGettingText = true;
                this._getTextTimer?.Dispose();

                this._fieldManagerGeneric?.Dispose();
                this._textFieldMonitor.ActiveAppUpdated -= this.AppMonitor_ActiveAppUpdated;
                this._appStateChangeManager.TargetApplicationStateUpdated -= this.ApplicationStateChangeManager_TargetApplicationStateUpdated;


                this._userSettingsMonitor.ChangeDetected -= this.SettingsMonitor_ChangeDetected;

                // Unsubscribing last stops further resource bundles from reaching a disposed
                // object.
                ResourceManagement.CommonResourceProvider.Instance.Unsubscribe(this);
            }

            _disposed = true;
        }

        #endregion     
    }
}
