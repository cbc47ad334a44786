/*
 * Backs a view for reporting formatting issues: the constructor fills four localized issue-type
 * drop-down options and takes the utterances to report from the feedback cache, and a command
 * plays back an utterance's audio.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using SelsaLia.Core.Feedback;
using static SelsaLia.Core.UI.Element.DropDown;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.Feedback
{
    public class FormattingIssueViewViewModel
    {
        public List<DropDownItem> IssueTypePickerOptions { get; set; }

        public DropDownItem SelectedIssueType { get; set; }

        public List<Utterance> Utterances { get; private set; }

        public ICommand PlayAudioCommand
        {
            get
            {
                // Each read of the property builds a new Command, whose parameter is cast to
                // Utterance; because AsyncRecognizer is reached with ?., the audio source handed
                // to PlaybackAudio may be null.
                return new Command(obj =>
                {
                    Utterance utterance = obj as Utterance;
                    var audioEventSource = CommonResourceProvider.Instance.GetBundle().AsyncRecognizer?.getAudioEventSource();
                    utterance.PlaybackAudio(audioEventSource);
                });
            }
        }

        public FormattingIssueViewViewModel(FeedbackDataCache feedbackDataCache)
        {
            // Keys run from Feedback.Formatting.Type.1 to Feedback.Formatting.Type.4, each with a
            // matching .Desc key for the subtitle; for i = 2 the title comes from
            // Feedback.Formatting.Type.2.
            IEnumerable<DropDownItem> dropDownItems = Enumerable.Range(1, 4)
                .Select(i =>
                {
                    return new DropDownItem()
                    {
                        Title = Localization.Get($"Feedback.Formatting.Type.{i}"),
                        SubTitle = Localization.Get($"Feedback.Formatting.Type.{i}.Desc")
                    };
                });

            IssueTypePickerOptions = new List<DropDownItem>();
            IssueTypePickerOptions.AddRange(dropDownItems.ToList());

            this.Utterances = feedbackDataCache.GetFormattingResults();

        }
    }
}
