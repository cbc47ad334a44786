using System;
using System.Reflection;
using ApplicationControl.Core;
using ApplicationControl.Core.ApplicationState;
using ApplicationControl.Core.DictationHistory;
using ApplicationControl.Core.DictationTarget;
using ApplicationControl.Core.Recording;
using ApplicationInterfaceLib.Core;
using DesktopDictation.DictationTarget;
using Interop.AnyModalCaptureCLR;
using log4net;
using ResourceManagement;
using SelsaLia.Core.Feedback;
using SelsaLia.Core.RecognizerMonitoring;

namespace SelsaLia.Core.DictationTarget
{
    /// <summary>
    /// The field managers of the program: the dictation field of the active text field (kept up to
    /// date with the text around the caret, and writing final dictation into the field), the
    /// chosen dictation target, the voice-command (macro) fields and the script fields.
    /// </summary>
    public class FieldManagers : ICommonResourceSubscriber
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly HistoryStore _history;
        private readonly IApplicationTextFieldMonitor _textFieldMonitor;
        private readonly FieldExecutorAME _fieldExecutorAme;
        private readonly TextFieldTextInserter _textInserter;
        private readonly IAmeSpeechControl _ameSpeechControl;
        /// <summary>
        /// Guards only _recognizer and _lastContext; recognizer calls and text reads happen outside
        /// the lock.
        /// </summary>
        private readonly object _lock = new object();
        private IAsyncRecognizer _recognizer;
        private Context _lastContext;

        public FieldManagerDictationTarget DictationTarget { get; }

        public FieldManagerMacros Macros { get; }

        public FieldManagerScript Script { get; }

        public CommonResources DesiredResources => CommonResources.AsyncRecognizer;

        public FieldManagers(HistoryStore history, IApplicationTextFieldMonitor textFieldMonitor, FeedbackDataCache feedbackDataCache,
            FieldExecutorAME fieldExecutorAme, ApplicationHandlerHistory applicationHandlerHistory,
            ApplicationStateChangeManager appStateChangeManager, IKeyboard keyboard, DictationTextProcessing dictationTextProcessing,
            FieldExecutorTextField fieldExecutorTextField, TextFieldTextInserter textInserter,
            DictationResultManager dictationResultManager, MicrophoneStatus microphoneStatus, IAmeSpeechControl ameSpeechControl)
        {
            _history = history;
            _textFieldMonitor = textFieldMonitor;
            _fieldExecutorAme = fieldExecutorAme;
            _textInserter = textInserter;
            _ameSpeechControl = ameSpeechControl;

            DictationTarget = new FieldManagerDictationTarget();
            Macros = new FieldManagerMacros(dictationResultManager);
            Script = new FieldManagerScript(dictationResultManager);

            _textFieldMonitor.ActiveAppUpdated += TextFieldMonitor_ActiveAppUpdated;
            fieldExecutorTextField.UpdateFieldsRequested += (s, e) => UpdateTextFields();
            dictationResultManager.ResultFinalized += DictationResultManager_ResultFinalized;
            // Subscribed last, after the field managers and handlers exist, because subscribing
            // can call UpdateCommonResources at once.
            CommonResourceProvider.Instance.Subscribe(this);
        }

        /// <summary>
        /// Reads the text around the caret of the active text field and gives it to the
        /// recognizer's dictation field as context.
        /// </summary>
        public void UpdateTextFields()
        {
            IAsyncRecognizer recognizer;
            // The recognizer is copied under the lock, so a concurrent UpdateCommonResources
            // cannot swap it partway through this method.
            lock (_lock)
            {
                recognizer = _recognizer;
            }

            // The context is read and stored even when there is no recognizer yet, so a result
            // inserted later still has the text around the caret.
            var activeApp = _textFieldMonitor.GetActiveApp();
            var context = activeApp != null
                ? _textInserter.GetContext(activeApp, TextFieldTextInserter.LeftWordCt, TextFieldTextInserter.RightWordCt)
                : null;
            lock (_lock)
            {
                _lastContext = context;
            }

            if (recognizer == null)
            {
                return;
            }

            try
            {
                // Without an active field, both sides go to the recognizer as empty strings rather
                // than null.
                recognizer.addDictationField(SharedRecognizerFieldIds.TextFieldDictationFieldId, false, context?.Left ?? string.Empty, context?.Right ?? string.Empty);
                recognizer.commitChanges();
            }
            catch (Exception ex)
            {
                // Errors from either recognizer call are logged and the method returns normally.
                _log.Error("failed to update the dictation field", ex);
            }
        }

        void ICommonResourceSubscriber.UpdateCommonResources(CommonResourcesBundle bundle)
        {
            lock (_lock)
            {
                // The same recognizer again means nothing to do, so no field update follows.
                if (bundle.AsyncRecognizer == _recognizer)
                {
                    return;
                }
                _recognizer = bundle.AsyncRecognizer;
            }

            // A null recognizer is stored, but no field update follows.
            if (bundle.AsyncRecognizer != null)
            {
                // Called after the lock is released; UpdateTextFields reads _recognizer again
                // itself.
                UpdateTextFields();
            }
        }

        private void TextFieldMonitor_ActiveAppUpdated(IApplicationTextFieldMonitor appTextFieldMonitor, IAppWindow focusAppWin, IAppWindow dictationAppWin, IApplicationTextField activeApp)
        {
            // Commands for an editor with its own speech control go through that control.
            var ame = activeApp as IApplicationAME;
            // Any other app clears both the application and the speech control on the executor.
            _fieldExecutorAme.SetApplication(ame, ame != null ? _ameSpeechControl : null);

            UpdateTextFields();
        }

        private void DictationResultManager_ResultFinalized(object sender, ResultFinalizedEventArgs args)
        {
            // Only final, non-empty results of the text-field dictation field are inserted here.
            // Partial results and results of other fields are ignored.
            if (args.IsPartialResult || args.FieldId != SharedRecognizerFieldIds.TextFieldDictationFieldId || string.IsNullOrEmpty(args.DictationText))
            {
                return;
            }

            var activeApp = _textFieldMonitor.GetActiveApp();
            if (activeApp == null)
            {
                _log.Info($"no active text field for resultId={args.ResultId}");
                return;
            }

            Context context;
            lock (_lock)
            {
                // This is the context stored by the last UpdateTextFields, which can be older than
                // the field's current text.
                context = _lastContext;
            }

            try
            {
                _textInserter.InsertText(activeApp, context, args.DictationText);
                if (HistoryStore.ShouldUseHistoryStore(activeApp))
                {
                    // History gets the field's whole text after the insert.
                    _history.Commit(activeApp, activeApp.GetAllText());
                }
            }
            catch (Exception ex)
            {
                _log.Error($"failed to insert resultId={args.ResultId}", ex);
            }

            // Runs even when the insert failed, so the recognizer's context follows the field's
            // current text.
            UpdateTextFields();
        }
    }
}
