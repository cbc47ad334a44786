using System.Collections.Generic;
using System.Linq;
using ApplicationControl.Core.DictationTarget;
using ApplicationControl.Core.Recording;
using DesktopDictation.DictationTarget;
using SelsaLia.Core.DictationTarget;

namespace SelsaLia.Core.Feedback
{
    /// <summary>
    /// Keeps the most recent dictation results that were written into an application, so the
    /// feedback form can offer them (with their audio) as formatting examples.
    /// </summary>
    public class FeedbackDataCache
    {
        public const int MaxFormattingResults = 10;

        private readonly IApplicationTextFieldMonitor _textFieldMonitor;
        private readonly object _lock = new object();
        private readonly LinkedList<Utterance> _formattingResults = new LinkedList<Utterance>();

        public FeedbackDataCache(IApplicationTextFieldMonitor textFieldMonitor, DictationResultManager dictationResultManager)
        {
            _textFieldMonitor = textFieldMonitor;
            dictationResultManager.ResultFinalized += DictationResultManager_ResultFinalized;
        }

        /// <summary>
        /// Newest first.
        /// </summary>
        public List<Utterance> GetFormattingResults()
        {
            lock (_lock)
            {
                return _formattingResults.ToList();
            }
        }

        private void DictationResultManager_ResultFinalized(object sender, ResultFinalizedEventArgs args)
        {
            // Only final dictation that had an application to go into is formatting worth reporting.
            if (args.IsPartialResult || args.FieldId != SharedRecognizerFieldIds.TextFieldDictationFieldId
                || string.IsNullOrWhiteSpace(args.DictationText) || _textFieldMonitor.GetActiveApp() == null)
            {
                return;
            }

            lock (_lock)
            {
                _formattingResults.AddFirst(new Utterance(args.DictationText, args.Result?.resultAudio));
                while (_formattingResults.Count > MaxFormattingResults)
                {
                    _formattingResults.RemoveLast();
                }
            }
        }
    }
}
