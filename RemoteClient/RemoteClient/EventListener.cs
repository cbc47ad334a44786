/*
 * Receives remote callbacks through EventListener, which implements the callback contracts and
 * forwards each call to a single EventSink. EventSink turns every call into a .NET event carrying
 * a small args object. The listener creates its sink in its constructor, and
 * RemoteApplicationControl exposes that same sink, so handlers attach to the sink and never see
 * the listener. Most fire methods build their args only when a handler is attached, while a few
 * pass an incoming args object straight through. The SSO path converts raw strings into
 * SSOUserUpdatedArgs and drops calls that carry no application name.
 */
using System;
using System.Collections.Generic;
using ApplicationInterfaceLib.Core;
using ApplicationInterfaceLib.Core.Macros;
using FDScriptingContract.ApplicationState;
using FDScriptingContract.Models;
using RemoteContract;

namespace RemoteClient
{
    /// <summary>
    /// Implements five callback contracts. Each method with a body forwards its arguments unchanged
    /// to the matching sink method, so any filtering or conversion happens in the sink.
    /// </summary>
    public class EventListener : IEvents, IRecorderEvents, ICapdEvents, IAssistantEvents, IRemoteScriptingEvents
    {
        /// <summary>
        /// Created once in the constructor. Handlers attached to this instance would stop receiving
        /// calls if another sink were assigned through the internal setter, because the listener
        /// only ever forwards to the current value.
        /// </summary>
        public EventSink _eventSink { get; internal set;} = null;

        public EventListener()
        {
            _eventSink = new EventSink();
        }

        public void ActiveWindowChanged(string appType)
        {
            _eventSink.fireActiveWindowChanged(appType);
        }
        public void WriteLineToLog(string line)
        {
            _eventSink.fireWriteLineToLog(line);
        }
        /// <summary>
        /// All six SSO values arrive as separate strings. Building the settings object and
        /// rejecting an empty application happen in fireSSOUserUpdated, not here.
        /// </summary>
        public void SSOUserUpdated(string userId, string application, string name, string authKey, string account, string initString)
        {
            _eventSink.fireSSOUserUpdated(userId, application, name, authKey, account, initString);
        }

        [Obsolete("AppSelectionChanged was never used and is no longer supported")]
        public void AppSelectionChanged(string leftContext, string rightContext, string selectedText, string selectableText)
        { }
        public void ScriptFieldAdded(string fieldId, string grammar)
        {
            _eventSink.fireScriptFieldAdded(fieldId, grammar);
        }

        public void ScriptFieldRemoved(string fieldId)
        {
            _eventSink.fireScriptFieldRemoved(fieldId);
        }

        public void EmrApplicationClosed()
        {
            _eventSink.fireEmrApplicationClosed();
        }

        /// <summary>
        /// The JSON-string form goes to the TargetApplicationStateUpdated event.
        /// </summary>
        public void TargetApplicationStateUpdated(string json)
        {
            _eventSink.fireTargetApplicationStateUpdated(json);
        }

        /// <summary>
        /// Passes a typed state object, so overload resolution picks the sink overload that raises
        /// TargetApplicationStateUpdated2. The string method above reaches the other event through
        /// the same method name.
        /// </summary>
        public void TargetApplicationStateUpdated2(TargetApplicationState appState)
        {
            _eventSink.fireTargetApplicationStateUpdated(appState);
        }

        public void ShowNotification(string title, string message, NotificationLevel level, bool isDelayed)
        {
            _eventSink.FireShowNotification(title, message, level, isDelayed);
        }

        /// <summary>
        /// Title and message arguments are passed as arrays. The sink stores the same array
        /// references, so handlers see any later changes made to them.
        /// </summary>
        public void ShowLocalizedNotification(string titleKey, string[] titleArgs, string messageKey, string[] messageArgs, NotificationLevel level, bool isDelayed)
        {
            _eventSink.FireShowLocalizedNotification(titleKey, titleArgs, messageKey, messageArgs, level, isDelayed);
        }

        public void AddRAL(string id, string value)
        {
            _eventSink.FireAddRAL(id, value);
        }

        public void WriteLineToActivityLog(string localizationKey, string param1, string param2, string param3, string param4)
        {
            _eventSink.FireWriteToActivityLog(localizationKey, param1, param2, param3, param4);
        }

        /// <summary>
        /// The incoming args object is forwarded without wrapping, so handlers receive the very
        /// instance the caller passed in.
        /// </summary>
        public void CommandExecutionFailed(CommandExecutionFailedArgs args)
        {
            _eventSink.FireCommandExecutionFailed(args);
        }

        public void ExecuteBuiltInCommand(string commandId, string commandParameter)
        {
            _eventSink.FireExecuteBuiltInCommand(commandId, commandParameter);
        }

        public void BuiltInCommandExecutionFailed(BuiltInCommandExecutionFailedArgs args)
        {
            _eventSink.FireBuiltInCommandExecutionFailed(args);
        }

        public void SetTargetWindow(int targetWindow, string controlId, string targetDescription)
        {
            _eventSink.FireSetTargetWindow(targetWindow, controlId, targetDescription);
        }

        public void HeardWord(string transcribedText)
        {
        }

        public void SetMicrophone(int onOff)
        {
        }

        /// <summary>
        /// The JSON text is not parsed here or in the sink. Handlers receive it as a raw string.
        /// </summary>
        public void AddCapdAlertJson(string json)
        {
            _eventSink.FireAddCapdAlertJson(json);
        }

        /// <summary>
        /// The int type code is passed through unchanged. No mapping to named values happens on
        /// this side.
        /// </summary>
        public void RemoveCapdAlert(string removalText, int type)
        {
            _eventSink.FireRemoveCapdAlert(removalText, type);
        }

        public void ShowCapd()
        {
            _eventSink.FireShowCapd();
        }

        public void HideCapd()
        {
            _eventSink.FireHideCapd();
        }

        public void SpeakText(string text)
        {
            _eventSink.FireSpeakText(text);
        }

        public void InterruptAnySpeechPlayback()
        {
            _eventSink.FireInterruptAnySpeechPlayback();
        }

        public void SetCompletedState(bool isComplete)
        {
            _eventSink.FireSetCompletedState(isComplete);
        }

        public void CloseConversation()
        {
            _eventSink.FireCloseConversation();
        }

        public void RecallConversation()
        {
            _eventSink.FireRecallConversation();
        }

        public void StartNewConversation()
        {
            _eventSink.FireStartNewConversation();
        }

        /// <summary>
        /// The list arrives as a JSON array string and is handed on as text, not deserialized.
        /// </summary>
        public void ShowList(string jsonArrayOfCreatedListItems)
        {
            _eventSink.FireShowList(jsonArrayOfCreatedListItems);
        }

        public void ShowSentMessage(string message)
        {
            _eventSink.FireShowSentMessage(message);
        }

        public void ShowWaitingMessage()
        {
            _eventSink.FireShowWaitingMessage();
        }

        public void ShowReceivedMessage(string message)
        {
            _eventSink.FireShowReceivedMessage(message);
        }

        public void AcknowledgeActionDone(string message)
        {
            _eventSink.FireAcknowledgeActionDone(message);
        }

        public void ShowPatient(string name, string description, string location, string visit)
        {
            _eventSink.FireShowPatient(name, description, location, visit);
        }

        public void ShowSuggestions(string jsonArrayOfCreatedSuggetions)
        {
            _eventSink.FireShowSuggestions(jsonArrayOfCreatedSuggetions);
        }

        /// <summary>
        /// Forwards to FireAssistantException, which raises AssistantScriptException, not
        /// ScriptException. The id travels with the exception so handlers can tell which request
        /// failed.
        /// </summary>
        public void SendError(string id, ScriptException ex)
        {
            _eventSink.FireAssistantException(id, ex);
        }

        /// <summary>
        /// The dictionary reference is forwarded, so every handler shares the one instance the
        /// listener received.
        /// </summary>
        public void ScriptExecutionComplete(Dictionary<string, string> scriptMetaData)
        {
            _eventSink.FireScriptComplete(scriptMetaData);
        }

        /// <summary>
        /// Carries the same metadata dictionary as the completion callback plus the exception, both
        /// placed on one ScriptErrorArgs by the sink.
        /// </summary>
        public void ScriptError(Dictionary<string, string> scriptMetaData, ScriptException exception)
        {
            _eventSink.FireScriptException(scriptMetaData, exception);
        }
    }

    /// <summary>
    /// Holds one public event per callback plus internal fire methods. Only code in this assembly
    /// can raise the events, while any code can subscribe. Every raise is a plain synchronous
    /// delegate call, so handlers run on the thread that delivered the callback. An exception in
    /// one handler stops the rest of that invocation list and propagates back to the listener's
    /// caller.
    /// </summary>
    public class EventSink
    {
        protected static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        public event EventHandler<ActiveWindowChangedArgs> ActiveWindowChanged;
        public event EventHandler<WriteLineToLogArgs> WriteLineToLog;
        public event EventHandler<SSOUserUpdatedArgs> SSOUserUpdated;
        public event EventHandler<ScriptFieldAddedArgs> ScriptFieldAdded;
        public event EventHandler<ScriptFieldRemovedArgs> ScriptFieldRemoved;
        /// <summary>
        /// Events without data use the non-generic EventHandler and are raised with EventArgs.Empty
        /// rather than a new args object.
        /// </summary>
        public event EventHandler EmrApplicationClosed;
        public event EventHandler<TargetApplicationStateUpdatedArgs> TargetApplicationStateUpdated;
        /// <summary>
        /// Separate from the JSON-string event above; subscribers wanting the typed state must
        /// attach here.
        /// </summary>
        public event EventHandler<TargetApplicationStateUpdatedArgs2> TargetApplicationStateUpdated2;
        public event EventHandler<ShowNotificationArgs> ShowNotification;
        public event EventHandler<ShowLocalizedNotificationArgs> ShowLocalizedNotification;
        public event EventHandler<AddRALArgs> AddRAL;
        public event EventHandler<ExecuteBuiltInCommandArgs> ExecuteBuiltInCommand;
        public event EventHandler <SetTargetWindowArgs> SetTargetWindow;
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
        public event EventHandler<CommandExecutionFailedArgs> CommandExecutionFailed;
        public event EventHandler<BuiltInCommandExecutionFailedArgs> BuiltInCommandExecutionFailed;
        public event EventHandler<ScriptCompleteArgs> ScriptComplete;
        public event EventHandler<ScriptErrorArgs> ScriptException;
        public event EventHandler<AssistantScriptExceptionArgs> AssistantScriptException;

        /// <summary>
        /// The null check skips allocating the args object when no handler is attached. The same
        /// check-then-invoke shape repeats in most fire methods below.
        /// </summary>
        internal void fireActiveWindowChanged(string appType)
        {
            if (ActiveWindowChanged != null)
            {
                ActiveWindowChanged(this, new ActiveWindowChangedArgs(appType));
            }
        }
        internal void fireWriteLineToLog(string line)
        {
            if (WriteLineToLog != null)
            {
                WriteLineToLog(this, new WriteLineToLogArgs(line));
            }
        }
        /// <summary>
        /// Raises nothing when application is null or empty, even if handlers are attached.
        /// Otherwise each null string becomes empty. For example, application "X" with name null
        /// gives settings with Name "". The origin is fixed to DesktopDictationRemote, both
        /// username flags are false, and the last argument is null. This mirrors how GetInstance
        /// builds its SSO data.
        /// </summary>
        internal void fireSSOUserUpdated(string userId, string application, string name, string authKey, string account, string initString)
        {
            if (!string.IsNullOrEmpty(application))
            {
                SSOSettings s = new SSOSettings
                {
                    Application = application ?? string.Empty,
                    InitString = initString ?? string.Empty,
                    Account = account ?? string.Empty,
                    AuthKey = authKey ?? string.Empty,
                    Name = name ?? string.Empty,

                    UppercaseUsername = false,
                    FDUsernameOnly = false
                };

                var sso = new SSOUserUpdatedArgs(userId, SSOUserUpdatedArgs.ParseApplication(application), LoginOrigin.DesktopDictationRemote, s, null);
                // The null-conditional invoke means the args above are built even when nobody is
                // subscribed, unlike the null-check pattern elsewhere.
                SSOUserUpdated?.Invoke(this, sso);
            }
        }

        internal void fireScriptFieldAdded(string fieldId, string grammar)
        {
            if (ScriptFieldAdded != null)
            {
                ScriptFieldAdded(this, new ScriptFieldAddedArgs(fieldId, grammar));
            }
        }

        internal void fireScriptFieldRemoved(string fieldId)
        {
            if (ScriptFieldRemoved != null)
            {
                ScriptFieldRemoved(this, new ScriptFieldRemovedArgs(fieldId));
            }
        }

        /// <summary>
        /// Reads the delegate once through the null-conditional operator and passes
        /// EventArgs.Empty, so nothing is allocated per call.
        /// </summary>
        internal void fireEmrApplicationClosed()
        {
            EmrApplicationClosed?.Invoke(this, EventArgs.Empty);
        }

        internal void fireTargetApplicationStateUpdated(string json)
        {
            if (TargetApplicationStateUpdated != null)
            {
                TargetApplicationStateUpdated(this, new TargetApplicationStateUpdatedArgs(json));
            }
        }

        /// <summary>
        /// Overload taking the typed state, raising TargetApplicationStateUpdated2 with the object
        /// reference wrapped in its own args class.
        /// </summary>
        internal void fireTargetApplicationStateUpdated(TargetApplicationState appState)
        {
            if (TargetApplicationStateUpdated2 != null)
            {
                TargetApplicationStateUpdated2(this, new TargetApplicationStateUpdatedArgs2(appState));
            }
        }

        internal void FireShowNotification(string title, string message, NotificationLevel level, bool isDelayed)
        {
            if (ShowNotification != null)
            {
                ShowNotification(this, new ShowNotificationArgs(title, message, level, isDelayed));
            }
        }

        /// <summary>
        /// Both arrays go into the args object by reference. No copy is made.
        /// </summary>
        internal void FireShowLocalizedNotification(string titleKey, string[] titleArgs, string messageKey, string[] messageArgs, NotificationLevel level, bool isDelayed)
        {
            if (ShowLocalizedNotification != null)
            {
                ShowLocalizedNotification(this, new ShowLocalizedNotificationArgs(titleKey, titleArgs, messageKey, messageArgs, level, isDelayed));
            }
        }

        internal void FireAddRAL(string id, string value)
        {
            if (AddRAL != null)
            {
                AddRAL(this, new AddRALArgs(id, value));
            }
        }

        internal void FireWriteToActivityLog(string localizationKey, string param1, string param2, string param3, string param4)
        {
            if (WriteToActivityLog != null)
            {
                WriteToActivityLog(this, new WriteToActivityLogArgs(localizationKey, param1, param2, param3, param4));
            }
        }

        /// <summary>
        /// Raises the event with the received args instance as the event data and the sink as
        /// sender.
        /// </summary>
        internal void FireCommandExecutionFailed(CommandExecutionFailedArgs args)
        {
            if (CommandExecutionFailed != null)
            {
                CommandExecutionFailed(this, args);
            }
        }

        internal void FireExecuteBuiltInCommand(string commandId, string commandParameter)
        {
            if (ExecuteBuiltInCommand != null)
            {
                ExecuteBuiltInCommand(this, new ExecuteBuiltInCommandArgs(commandId, commandParameter));
            }
        }

        /// <summary>
        /// Same pass-through shape as FireCommandExecutionFailed: the caller's args object is
        /// handed on as is.
        /// </summary>
        internal void FireBuiltInCommandExecutionFailed(BuiltInCommandExecutionFailedArgs args)
        {
            if (BuiltInCommandExecutionFailed != null)
            {
                BuiltInCommandExecutionFailed(this, args);
            }
        }

        /// <summary>
        /// The target window is an int, passed unchanged along with the control id and description.
        /// </summary>
        internal void FireSetTargetWindow(int targetWindow, string controlId, string targetDescription)
        {
            if (SetTargetWindow != null)
            {
                SetTargetWindow(this, new SetTargetWindowArgs(targetWindow, controlId, targetDescription));
            }
        }

        internal void FireHeardWord(string transcribedText)
        {
            if (HeardWord != null)
            {
                HeardWord(this, new HeardWordArgs(transcribedText));
            }
        }

        /// <summary>
        /// OnOff stays an int. Handlers decide how to read its value.
        /// </summary>
        internal void FireSetMicrophone(int onOff)
        {
            if (SetMicrophone != null)
            {
                SetMicrophone(this, new SetMicrophoneArgs(onOff));
            }
        }

        internal void FireAddCapdAlertJson(string json)
        {
            if (AddCapdAlertJson != null)
            {
                AddCapdAlertJson(this, new AddCapdAlertJsonArgs(json));
            }
        }

        /// <summary>
        /// Removal text and type are stored exactly as received.
        /// </summary>
        internal void FireRemoveCapdAlert(string removalText, int type)
        {
            if (RemoveCapdAlert != null)
            {
                RemoveCapdAlert(this, new RemoveCapdAlertArgs(removalText, type));
            }
        }

        internal void FireShowCapd()
        {
            if (ShowCapd != null)
            {
                ShowCapd(this, EventArgs.Empty);
            }
        }

        internal void FireHideCapd()
        {
            if (HideCapd != null)
            {
                HideCapd(this, EventArgs.Empty);
            }
        }

        internal void FireSpeakText(string text)
        {
            if (SpeakText != null)
            {
                SpeakText(this, new SpeakTextArgs(text));
            }
        }

        internal void FireInterruptAnySpeechPlayback()
        {
            if (InterruptAnySpeechPlayback != null)
            {
                InterruptAnySpeechPlayback(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The bool is wrapped in its own args class so it fits the generic EventHandler signature.
        /// </summary>
        internal void FireSetCompletedState(bool isComplete)
        {
            if (SetCompletedState != null)
            {
                SetCompletedState(this, new SetCompletedStateArgs(isComplete));
            }
        }
        internal void FireCloseConversation()
        {
            if (CloseConversation != null)
            {
                CloseConversation(this, EventArgs.Empty);
            }
        }

        internal void FireRecallConversation()
        {
            if (RecallConversation != null)
            {
                RecallConversation(this, EventArgs.Empty);
            }
        }

        internal void FireStartNewConversation()
        {
            if (StartNewConversation != null)
            {
                StartNewConversation(this, EventArgs.Empty);
            }
        }

        internal void FireShowList(string jsonArrayOfCreatedListItems)
        {
            if (ShowList != null)
            {
                ShowList(this, new ShowListArgs(jsonArrayOfCreatedListItems));
            }
        }

        internal void FireShowSentMessage(string message)
        {
            if (ShowSentMessage != null)
            {
                ShowSentMessage(this, new ShowSentMessageArgs(message));
            }
        }

        internal void FireShowWaitingMessage()
        {
            if (ShowWaitingMessage != null)
            {
                ShowWaitingMessage(this, EventArgs.Empty);
            }
        }

        internal void FireShowReceivedMessage(string message)
        {
            if (ShowReceivedMessage != null)
            {
                ShowReceivedMessage(this, new ShowReceivedMessageArgs(message));
            }
        }

        internal void FireAcknowledgeActionDone(string message)
        {
            if (AcknowledgeActionDone != null)
            {
                AcknowledgeActionDone(this, new AcknowledgeActionDoneArgs(message));
            }
        }

        /// <summary>
        /// Four patient strings are copied field by field into ShowPatientArgs. Nulls pass through
        /// as null.
        /// </summary>
        internal void FireShowPatient(string name, string description, string location, string visit)
        {
            if (ShowPatient != null)
            {
                ShowPatient(this, new ShowPatientArgs(name, description, location, visit));
            }
        }

        internal void FireShowSuggestions(string jsonArrayOfCreatedSuggetions)
        {
            if (ShowSuggestions != null)
            {
                ShowSuggestions(this, new ShowSuggestionsArgs(jsonArrayOfCreatedSuggetions));
            }
        }

        /// <summary>
        /// ScriptCompleteArgs has no constructor, so it is filled by an object initializer.
        /// Handlers share the dictionary reference.
        /// </summary>
        internal void FireScriptComplete(Dictionary<string, string> scriptMeta)
        {
            if (ScriptComplete != null)
            {
                ScriptComplete(this, new ScriptCompleteArgs { ScriptMeta = scriptMeta });
            }
        }

        internal void FireScriptException(Dictionary<string, string> scriptMeta, ScriptException exception)
        {
            if (ScriptException != null)
            {
                // ScriptErrorArgs also uses an object initializer, pairing the metadata dictionary
                // with the exception.
                ScriptException(this, new ScriptErrorArgs() { ScriptMeta = scriptMeta, Exception = exception });
            }
        }

        /// <summary>
        /// Unlike most fire methods, this one builds its args before checking for handlers, because
        /// of the null-conditional invoke. The parameter Id fills the Id field.
        /// </summary>
        internal void FireAssistantException(string Id, ScriptException exception)
        {
            AssistantScriptException?.Invoke(this, new AssistantScriptExceptionArgs() {Id = Id, Exception = exception});
        }
    }

    /// <summary>
    /// Like the other args classes here, it exposes a public mutable field. One args object is
    /// shared by all handlers of a raise, so a change made by one handler is seen by the handlers
    /// after it.
    /// </summary>
    public class ActiveWindowChangedArgs : EventArgs
    {
        public string appType;

        public ActiveWindowChangedArgs(string appType)
        {
            this.appType = appType;
        }
    }

    public class WriteLineToLogArgs : EventArgs
    {
        public string line;

        public WriteLineToLogArgs(string line)
        {
            this.line = line;
        }
    }

    /// <summary>
    /// Pairs a field id with its grammar string. The event for removal carries only the id.
    /// </summary>
    public class ScriptFieldAddedArgs : EventArgs
    {
        public string fieldId;
        public string grammar;

        public ScriptFieldAddedArgs(string fieldId, string grammar)
        {
            this.fieldId = fieldId;
            this.grammar = grammar;
        }
    }

    public class ScriptFieldRemovedArgs : EventArgs
    {
        public string fieldId;

        public ScriptFieldRemovedArgs(string fieldId)
        {
            this.fieldId = fieldId;
        }
    }

    /// <summary>
    /// Holds the raw JSON of the state update. The typed variant lives in
    /// TargetApplicationStateUpdatedArgs2.
    /// </summary>
    public class TargetApplicationStateUpdatedArgs : EventArgs
    {
        public string Json;

        public TargetApplicationStateUpdatedArgs(string json)
        {
            Json = json;
        }
    }

    public class TargetApplicationStateUpdatedArgs2 : EventArgs
    {
        public TargetApplicationState AppState;

        public TargetApplicationStateUpdatedArgs2(TargetApplicationState appState)
        {
            AppState = appState;
        }
    }

    /// <summary>
    /// Level and IsDelayed are carried alongside the text so handlers decide presentation and
    /// timing.
    /// </summary>
    public class ShowNotificationArgs : EventArgs
    {
        public string Title;
        public string Message;
        public NotificationLevel Level;
        public bool IsDelayed;

        public ShowNotificationArgs(string title, string message, NotificationLevel level, bool isDelayed)
        {
            Title = title;
            Message = message;
            Level = level;
            IsDelayed = isDelayed;
        }
    }

    /// <summary>
    /// TitleArgs and MessageArgs reference the caller's arrays, so they are not snapshots.
    /// </summary>
    public class ShowLocalizedNotificationArgs : EventArgs
    {
        public string TitleKey;
        public string[] TitleArgs;
        public string MessageKey;
        public string[] MessageArgs;
        public NotificationLevel Level;
        public bool IsDelayed;

        public ShowLocalizedNotificationArgs(string titleKey, string[] titleArgs, string messageKey, string[] messageArgs, 
            NotificationLevel level, bool isDelayed)
        {
            TitleKey = titleKey;
            MessageKey = messageKey;
            TitleArgs = titleArgs;
            MessageArgs = messageArgs;
            Level = level;
            IsDelayed = isDelayed;
        }
    }

    /// <summary>
    /// Plain id and value pair, stored as given.
    /// </summary>
    public class AddRALArgs : EventArgs
    {
        public string Id;
        public string Value;

        public AddRALArgs(string id, string value)
        {
            Id = id;
            Value = value;
        }
    }

    /// <summary>
    /// Holds a single text value in a public field set by the constructor.
    /// </summary>
    public class AppendArgs : EventArgs
    {
        public string Txt;

        public AppendArgs(string txt)
        {
            Txt = txt;
        }
    }

    /// <summary>
    /// One localization key with up to four string parameters. Unused slots simply hold whatever
    /// the caller passed, including null.
    /// </summary>
    public class WriteToActivityLogArgs : EventArgs
    {
        public string LocalizationKey;
        public string Param1;
        public string Param2;
        public string Param3;
        public string Param4;

        public WriteToActivityLogArgs(string localizationKey, string param1, string param2, string param3, string param4)
        {
            LocalizationKey = localizationKey;
            Param1 = param1;
            Param2 = param2;
            Param3 = param3;
            Param4 = param4;
        }
    }

    /// <summary>
    /// Holds a text and its replacement, both set by the constructor.
    /// </summary>
    public class ReplaceArgs : EventArgs
    {
        public string Txt;
        public string Replacement;

        public ReplaceArgs(string txt, string replacement)
        {
            Txt = txt;
            Replacement = replacement;
        }
    }

    /// <summary>
    /// Command id and parameter are kept as strings. No lookup or validation happens here.
    /// </summary>
    public class ExecuteBuiltInCommandArgs : EventArgs
    {
        public string CommandId;
        public string CommandParameter;

        public ExecuteBuiltInCommandArgs(string commandId, string commandParameter)
        {
            CommandId = commandId;
            CommandParameter = commandParameter;
        }
    }

    /// <summary>
    /// Window value as int plus control id and description, all copied from the constructor
    /// arguments.
    /// </summary>
    public class SetTargetWindowArgs : EventArgs
    {
        public int TargetWindow;
        public string ControlId;
        public string TargetDescription;

        public SetTargetWindowArgs(int targetWindow, string controlId, string targetDescription)
        {
            TargetWindow = targetWindow;
            ControlId = controlId;
            TargetDescription = targetDescription;
        }
    }

    public class HeardWordArgs : EventArgs
    {
        public string TranscribedText;
        public HeardWordArgs(string transcribedText)
        {
            TranscribedText = transcribedText;
        }
    }
    /// <summary>
    /// OnOff is stored as the int received, not converted to a bool.
    /// </summary>
    public class SetMicrophoneArgs : EventArgs
    {
        public int OnOff;
        public SetMicrophoneArgs(int onOff)
        {
            OnOff = onOff;
        }
    }
    /// <summary>
    /// Type is an int code kept without interpretation.
    /// </summary>
    public class RemoveCapdAlertArgs : EventArgs
    {
        public string RemovalText;
        public int Type;
        public RemoveCapdAlertArgs(string removalText, int type)
        {
            RemovalText = removalText;
            Type = type;
        }
    }

    public class AddCapdAlertJsonArgs : EventArgs
    {
        public string Json;
        public AddCapdAlertJsonArgs(string json)
        {
            Json = json;
        }
    }

    public class SpeakTextArgs : EventArgs
    {
        public string Text;
        public SpeakTextArgs(string text)
        {
            Text = text;
        }
    }
    public class SetCompletedStateArgs : EventArgs
    {
        public bool IsComplete;
        public SetCompletedStateArgs(bool isComplete)
        {
            IsComplete = isComplete;
        }
    }
    public class ShowListArgs : EventArgs
    {
        public string JsonArrayOfCreatedListItems;
        public ShowListArgs(string jsonArrayOfCreatedListItems)
        {
            JsonArrayOfCreatedListItems = jsonArrayOfCreatedListItems;
        }
    }
    public class ShowSentMessageArgs : EventArgs
    {
        public string Message;
        public ShowSentMessageArgs(string message)
        {
            Message = message;
        }
    }
    public class ShowReceivedMessageArgs : EventArgs
    {
        public string Message;
        public ShowReceivedMessageArgs(string message)
        {
            Message = message;
        }
    }
    public class AcknowledgeActionDoneArgs : EventArgs
    {
        public string Message;
        public AcknowledgeActionDoneArgs(string message)
        {
            Message = message;
        }
    }

    public class ShowPatientArgs : EventArgs
    {
        public string Name;
        public string Description;
        public string Location;
        public string Visit;
        public ShowPatientArgs(string name, string description, string location, string visit)
        {
            Name = name;
            Description = description;
            Location = location;
            Visit = visit;
        }
    }

    /// <summary>
    /// No constructor, so ScriptMeta is null unless the creator sets it.
    /// </summary>
    public class ScriptCompleteArgs : EventArgs
    {
        public Dictionary<string, string> ScriptMeta;
    }

    /// <summary>
    /// Both fields default to null and are filled by the object initializer in FireScriptException.
    /// </summary>
    public class ScriptErrorArgs : EventArgs
    {
        public Dictionary<string, string> ScriptMeta;
        public ScriptException Exception;
    }

    /// <summary>
    /// Does not derive from EventArgs, unlike the other args types in this file. Both fields
    /// default to null until set.
    /// </summary>
    public class AssistantScriptExceptionArgs
    {
        public string Id;
        public ScriptException Exception;
    }

    /// <summary>
    /// The field name keeps the spelling of the constructor parameter, and subscribers must use it
    /// as written.
    /// </summary>
    public class ShowSuggestionsArgs : EventArgs
    {
        public string JsonArrayOfCreatedSuggetions;
        public ShowSuggestionsArgs(string jsonArrayOfCreatedSuggetions)
        {
            JsonArrayOfCreatedSuggetions = jsonArrayOfCreatedSuggetions;
        }
    }
}
