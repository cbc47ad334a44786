using System;
using System.Reflection;
using ApplicationControl.Core.ButtonMapping.Actions;
using ApplicationControl.Core.DictationHistory;
using ApplicationControl.Core.DictationTarget;
using ApplicationControl.Core.Macros;
using ApplicationControl.Core.Recording;
using ApplicationControl.Core.Speechbox;
using ApplicationInterfaceLib.Core;
using DesktopDictation.DictationTarget;
using log4net;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.ScreenScraper;

namespace SelsaLia.Core.BuiltInCommands
{
    /// <summary>
    /// Runs built-in commands for the client. Commands that open a window of the client raise the
    /// matching Show* event (the UI opens the window); the platform subclass gets the next chance;
    /// text commands then go to the editor's own speech control, or else to the active text field.
    /// </summary>
    public class Client_BuiltInCommandExecutor : IBuiltInCommandExecutor
    {
        /// <summary>
        /// Ids are matched against the command id upper-cased invariantly, so these must stay
        /// upper-case or their case never matches.
        /// </summary>
        public const string ShowCorrectionId = "SHOW_CORRECTION";
        public const string ShowSpellingId = "SHOW_SPELLING";
        public const string ShowSpeechBoxId = "SHOW_SPEECHBOX";
        public const string ShowAddWordId = "SHOW_ADD_WORD";
        public const string ShowCreateTextSnippetId = "SHOW_CREATE_TEXT_SNIPPET";
        public const string ShowMicSetupId = "SHOW_MIC_SETUP";
        public const string ShowAbbreviationsId = "SHOW_ABBREVIATIONS";
        public const string ShowDictionaryId = "SHOW_DICTIONARY";
        public const string ShowCommandsId = "SHOW_COMMANDS";
        public const string ShowButtonMappingsId = "SHOW_BUTTON_MAPPINGS";
        public const string ShowSpecialtiesId = "SHOW_SPECIALTIES";
        public const string ShowProfileTrainingId = "SHOW_PROFILE_TRAINING";
        public const string ShowFormattingId = "SHOW_FORMATTING";
        public const string ShowSettingsId = "SHOW_SETTINGS";
        public const string ShowActivityLogId = "SHOW_ACTIVITY_LOG";
        public const string TransferTextId = "TRANSFER_TEXT";

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IApplicationTextFieldMonitor _textFieldMonitor;
        private readonly FieldExecutorTextField _fieldExecutorTextField;
        private readonly FieldExecutorAME _fieldExecutorAme;
        private readonly FieldManagers _fieldManagers;

        public event ShowCorrectionDialogArgs ShowCorrectionDialog;
        public event EventHandler ShowSpellingDialog;
        public event ShowSpeechBoxArgs ShowSpeechBox;
        public event EventHandler ShowAddWordDialog;
        public event EventHandler ShowCreateTextSnippetDialog;
        public event EventHandler ShowMicSetup;
        public event EventHandler ShowAbbreviation;
        public event EventHandler ShowDictionary;
        public event EventHandler ShowCommands;
        public event EventHandler ShowButtonMappings;
        public event EventHandler ShowSpecialties;
        public event EventHandler ShowProfileTraining;
        public event EventHandler ShowFormatting;
        public event EventHandler ShowSettings;
        public event EventHandler ShowActivityLog;
        public event EventHandler TransferText;

        public Client_BuiltInCommandExecutor(IRecordingControl recordingControl, IApplicationTextFieldMonitor textFieldMonitor,
            HistoryStore history, TextEditorScreenScraper screenScraper, FieldExecutorTextField fieldExecutorTextField,
            FieldExecutorAME fieldExecutorAme, FieldManagers fieldManagers)
        {
            _textFieldMonitor = textFieldMonitor;
            _fieldExecutorTextField = fieldExecutorTextField;
            _fieldExecutorAme = fieldExecutorAme;
            _fieldManagers = fieldManagers;
        }

        public FieldExecutionResult Execute(MacroExecutionDetails executionDetails)
        {
            // The parameter passed on is whatever GetCommandParametersIfVoiceCommand returns for
            // these details.
            return Execute(executionDetails.CommandName, executionDetails.GetCommandParametersIfVoiceCommand(), executionDetails);
        }

        public FieldExecutionResult Execute(string builtInCommandId, string commandParameter, MacroExecutionDetails executionDetails, IApplicationTextField target = null)
        {
            return Execute(new MapActionBuiltInCommand(builtInCommandId, commandParameter), executionDetails, target);
        }

        public FieldExecutionResult Execute(MapActionBuiltInCommand builtInCommand, MacroExecutionDetails executionDetails, IApplicationTextField target = null)
        {
            _log.Info($"commandId={builtInCommand.CommandId}");

            // Client windows come first, so a platform subclass or a text field never sees these
            // ids.
            if (RaiseClientEvent(builtInCommand, target))
            {
                // Opening a window changes no text, so the text fields are not refreshed.
                return FieldExecutionResult.Handled_NoUpdate;
            }

            // The platform step runs before any text field is looked up, so it also works when no
            // field is active.
            var result = ExecutePlatformSpecific(builtInCommand);
            if (result.Handled)
            {
                return result;
            }

            // An explicitly given target wins; the active app is asked only when none was given.
            target = target ?? _textFieldMonitor.GetActiveApp();
            if (target == null)
            {
                _log.Info($"no text field for commandId={builtInCommand.CommandId}");
                return FieldExecutionResult.Unhandled;
            }

            // The editor's own speech control gets the command first; the text field runs it only
            // if that control declines.
            result = _fieldExecutorAme.Execute(builtInCommand.CommandId, builtInCommand.NumTokensToSelect);
            if (!result.Handled)
            {
                result = _fieldExecutorTextField.Execute(target, builtInCommand, builtInCommand.NumTokensToSelect, executionDetails);
            }

            // Fields are refreshed only when the executor that handled the command asks for it.
            if (result.MustUpdateFields)
            {
                _fieldManagers.UpdateTextFields();
            }
            return result;
        }

        /// <summary>
        /// Commands only a platform can run; the default handles none.
        /// </summary>
        protected virtual FieldExecutionResult ExecutePlatformSpecific(MapActionBuiltInCommand builtInCommand)
        {
            return FieldExecutionResult.Unhandled;
        }

        private bool RaiseClientEvent(MapActionBuiltInCommand builtInCommand, IApplicationTextField target)
        {
            // A null command id matches no case and falls to default, so the command continues to
            // the platform step.
            switch (builtInCommand.CommandId?.ToUpperInvariant())
            {
                case ShowCorrectionId:
                    // The target may still be null here when none was given and no app is active.
                    ShowCorrectionDialog?.Invoke(target ?? _textFieldMonitor.GetActiveApp(), _textFieldMonitor.DictationAppWin);
                    return true;
                case ShowSpeechBoxId:
                    // The parameter may name the display mode; otherwise the speech box floats.
                    if (!Enum.TryParse(builtInCommand.CommandParameter, true, out SpeechboxDisplayMode mode))
                    {
                        mode = SpeechboxDisplayMode.Floating;
                    }
                    ShowSpeechBox?.Invoke(mode);
                    return true;
                case ShowSpellingId:
                    return Raise(ShowSpellingDialog);
                case ShowAddWordId:
                    return Raise(ShowAddWordDialog);
                case ShowCreateTextSnippetId:
                    return Raise(ShowCreateTextSnippetDialog);
                case ShowMicSetupId:
                    return Raise(ShowMicSetup);
                case ShowAbbreviationsId:
                    return Raise(ShowAbbreviation);
                case ShowDictionaryId:
                    return Raise(ShowDictionary);
                case ShowCommandsId:
                    return Raise(ShowCommands);
                case ShowButtonMappingsId:
                    return Raise(ShowButtonMappings);
                case ShowSpecialtiesId:
                    return Raise(ShowSpecialties);
                case ShowProfileTrainingId:
                    return Raise(ShowProfileTraining);
                case ShowFormattingId:
                    return Raise(ShowFormatting);
                case ShowSettingsId:
                    return Raise(ShowSettings);
                case ShowActivityLogId:
                    return Raise(ShowActivityLog);
                case TransferTextId:
                    return Raise(TransferText);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns true even with no subscriber, so the command counts as handled and goes no
        /// further.
        /// </summary>
        private bool Raise(EventHandler handler)
        {
            handler?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }
}
