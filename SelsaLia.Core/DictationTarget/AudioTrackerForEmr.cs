using System.Collections.Generic;
using System.Reflection;
using ApplicationControl.Core;
using ApplicationControl.Core.DictationTarget;
using ApplicationControl.Core.Recording;
using ApplicationInterfaceLib.Core;
using DesktopDictation.DictationTarget;
using log4net;

namespace SelsaLia.Core.DictationTarget
{
    /// <summary>
    /// How speech-box text reached the target application.
    /// </summary>
    public enum TextTransferredMethod
    {
        ButtonMapperTransfer,
    }

    /// <summary>
    /// Follows dictated audio on its way into the record (EMR): the ids of dictation results are
    /// collected until the speech-box text they produced is transferred, and then each result is
    /// annotated with the application and method of the transfer.
    /// </summary>
    public class AudioTrackerForEmr
    {
        public const string SpeechboxTextTransferredKey = "DD.SpeechboxTextTransferred";

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IApplicationTextFieldMonitor _textFieldMonitor;
        private readonly object _lock = new object();
        private readonly List<int> _untransferredResultIds = new List<int>();

        public AudioTrackerForEmr(IApplicationTextFieldMonitor textFieldMonitor, DictationResultManager dictationResultManager)
        {
            _textFieldMonitor = textFieldMonitor;
            dictationResultManager.ResultFinalized += DictationResultManager_ResultFinalized;
        }

        /// <summary>
        /// Annotates the results dictated since the last transfer with targetApp and method when
        /// the transfer succeeded; either way they are no longer tracked.
        /// </summary>
        public void SpeechboxTextTransferred(IApplicationTextField targetApp, TextTransferredMethod method, bool transferSucceeded)
        {
            List<int> resultIds;
            lock (_lock)
            {
                resultIds = new List<int>(_untransferredResultIds);
                _untransferredResultIds.Clear();
            }

            _log.Info($"target={targetApp} method={method} succeeded={transferSucceeded} results={resultIds.Count}");
            if (!transferSucceeded)
            {
                return;
            }

            var value = $"{method}:{targetApp}";
            foreach (var resultId in resultIds)
            {
                OfflineResultAnnotationLog.Singleton.AddLog(resultId, SpeechboxTextTransferredKey, value);
            }
        }

        private void DictationResultManager_ResultFinalized(object sender, ResultFinalizedEventArgs args)
        {
            if (args.IsPartialResult || args.FieldId != SharedRecognizerFieldIds.TextFieldDictationFieldId
                || _textFieldMonitor.DictationAppWin == null)
            {
                return;
            }

            lock (_lock)
            {
                _untransferredResultIds.Add(args.ResultId);
            }
        }
    }
}
