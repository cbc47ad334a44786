/*
 * Declares interfaces for querying and controlling a target application: current application and
 * EMR context, event callbacks for assistant, alerts, logging, recording and scripting, script or
 * macro execution requests, and window targeting. Data crosses mostly as strings, JSON text and
 * string dictionaries, with a few typed models such as TargetApplicationState, Script and
 * ScriptException. No behavior is defined here, so each implementer decides how calls are carried
 * out.
 */
using System;

using ApplicationInterfaceLib.Core;
using ApplicationInterfaceLib.Core.Macros;

using DesktopDictation.RemoteContract;

using log4net;

using FDScriptingContract;
using FDScriptingContract.ApplicationState;
using FDScriptingContract.Models;

namespace RemoteContract
{
	/// <summary>
	/// Identifies a window by title, owning process id and native handle; the handle is only
	/// meaningful on the machine that produced it.
	/// </summary>
	public class RemoteAppWindow
	{
		public string WindowTitle { get; set; }
		public uint ProcessId { get; set; }
		public IntPtr WindowHandle { get; set; }
	}

	public interface IApplicationControl
	{
		RemoteAppData GetCurrentApp();
		void SaveCorrectionApp();
		void ClearCorrectionApp();
		string GetServerVersion();
		bool IsClientCompatible(string clientVersion);
		/// <summary>
		/// Marked obsolete with error set to true, so any code that calls this member fails to
		/// compile, yet implementers still have to declare it.
		/// </summary>
		[Obsolete("ClientClose is not used", true)] void ClientClose();
		void SetScriptedApplicationHandlers(string scriptedAppHandlersJson);
		void ProcessScriptResult(string fieldId, string resultDetailJson);
		bool IsMonitoringEmr();
		EmrUserData GetEmrUser();
		EmrPatientData GetEmrPatient();
		void SetProcessNameToScanForWindowMessageSupport(string processName);
		TargetApplicationState TargetApplicationState { get; }
	}

	public interface IAssistantEvents
	{
		void SpeakText(string text);
		void InterruptAnySpeechPlayback();
		void SetCompletedState(bool isComplete);
		void CloseConversation();
		void RecallConversation();
		void StartNewConversation();
		void ShowList(string jsonArrayOfCreatedListItems);
		void ShowSentMessage(string message);
		void ShowWaitingMessage();
		void ShowReceivedMessage(string message);
		void AcknowledgeActionDone(string message);
		void ShowPatient(string name, string description, string location, string visit);
		void ShowSuggestions(string jsonArrayOfCreatedSuggetions);
		void SendError(string id, ScriptException ex);
	}

	public interface ICapdEvents
	{
		void AddCapdAlertJson(string json);
		/// <summary>
		/// Alerts are added as JSON but removed by passing text and an integer type rather than an
		/// id.
		/// </summary>
		void RemoveCapdAlert(string removalText, int type);
		void ShowCapd();
		void HideCapd();
	}

	public interface IEvents
	{
		void ActiveWindowChanged(string appType);
		void WriteLineToLog(string line);
		void WriteLineToActivityLog(string localizationKey, string param1, string param2, string param3, string param4);
		void SSOUserUpdated(string userId, string application, string name, string authKey, string account, string initString);
		/// <summary>
		/// Unlike ClientClose, this obsolete marker only produces a compiler warning, so existing
		/// callers still build.
		/// </summary>
		[Obsolete("AppSelectionChanged was never used and is no longer supported")]
		void AppSelectionChanged(string leftContext, string rightContext, string selectedText, string selectableText);
		void ScriptFieldAdded(string fieldId, string grammar);
		void ScriptFieldRemoved(string fieldId);
		void EmrApplicationClosed();
		/// <summary>
		/// State updates can be delivered either as JSON text or, through the second member, as the
		/// typed TargetApplicationState model.
		/// </summary>
		void TargetApplicationStateUpdated(string json);
		void TargetApplicationStateUpdated2(TargetApplicationState appState);
		void ShowNotification(string title, string message, NotificationLevel level, bool isDelayed);
		void ShowLocalizedNotification(string titleKey, string[] titleArgs, string messageKey, string[] messageArgs, NotificationLevel level, bool isDelayed);
		void AddRAL(string id, string value);
		void ExecuteBuiltInCommand(string commandId, string commandParameter);

		void CommandExecutionFailed(CommandExecutionFailedArgs args);
		void BuiltInCommandExecutionFailed(BuiltInCommandExecutionFailedArgs args);
	}

	public interface IRecorderEvents
	{
		void SetTargetWindow(int targetWindow, string controlId, string targetDescription);
		void HeardWord(string transcribedText);
		void SetMicrophone(int onOff);
	}

	public interface IRemoteScripting
	{
		/// <summary>
		/// Scripts arrive as a Script model, while ExecuteCommand takes the macro already
		/// serialized to a string plus the dictated text; both take variables as a string
		/// dictionary and a list of data sets.
		/// </summary>
		void ExecuteScript(Script script, System.Collections.Generic.Dictionary<string, string> variables, System.Collections.Generic.Dictionary<string, string> scriptMetaData, System.Collections.Generic.List<ApplicationInterfaceLib.Core.DataSets.DataSet> dataSets);
		void ExecuteCommand(string serializedMacro, string dictatedText, System.Collections.Generic.Dictionary<string, string> variables, System.Collections.Generic.List<ApplicationInterfaceLib.Core.DataSets.DataSet> dataSets);
		void SetBuiltinCommandIds(System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> commandIds);
	}

	public interface IRemoteScriptingEvents
	{
		void ScriptExecutionComplete(System.Collections.Generic.Dictionary<string, string> scriptMetaData);
		/// <summary>
		/// Both results carry a metadata dictionary of the same type that ExecuteScript accepts.
		/// </summary>
		void ScriptError(System.Collections.Generic.Dictionary<string, string> scriptMetaData, ScriptException error);
	}

	public interface IWindowTargeting
	{
		bool CanTargetWindow();
		/// <summary>
		/// Returns a RemoteAppWindow, giving the caller the title, process id and handle of the
		/// window.
		/// </summary>
		RemoteAppWindow SetTargetWindow();
		void ClearTargetWindow();
	}
}
