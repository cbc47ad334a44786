using System.Collections.Generic;
using System.Windows.Input;
using SelsaLia.Core.Feedback;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.Feedback
{
    /// <summary>
    /// A recognition problem: which recent utterance was misrecognized (each can be played) and
    /// what was said.
    /// </summary>
    public class RecognitionIssueViewViewModel : BaseViewModel
    {
        private Utterance _selectedUtterance;
        private string _expectedText;

        public RecognitionIssueViewViewModel(FeedbackDataCache feedbackDataCache)
        {
            // Reads the same formatting results as the formatting issue view. The returned list is
            // stored without a copy.
            Utterances = feedbackDataCache.GetFormattingResults();
        }

        public List<Utterance> Utterances { get; }

        /// <summary>
        /// Starts null, so the validator fails until an utterance is chosen.
        /// </summary>
        public Utterance SelectedUtterance
        {
            get => _selectedUtterance;
            set
            {
                _selectedUtterance = value;
                NotifyPropertyChanged(nameof(SelectedUtterance));
            }
        }

        public string ExpectedText
        {
            get => _expectedText;
            set
            {
                _expectedText = value;
                NotifyPropertyChanged(nameof(ExpectedText));
            }
        }

        /// <summary>
        /// Each read builds a new command. A null parameter plays nothing, and a missing async
        /// recognizer passes a null audio source.
        /// </summary>
        public ICommand PlayAudioCommand => new Command<Utterance>(utterance =>
            utterance?.PlaybackAudio(CommonResourceProvider.Instance.GetBundle().AsyncRecognizer?.getAudioEventSource()));
    }
}
