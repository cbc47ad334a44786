using SelsaLia.Core.UI.Validations;
using FluentValidation;

namespace SelsaLia.Core.UI.ViewModel.Feedback
{
    /// <summary>
    /// A recognition report needs the utterance it is about and the words that were said.
    /// </summary>
    public class RecognitionIssueViewViewModelValidator : ViewModelValidator<RecognitionIssueViewViewModel>
    {
        public RecognitionIssueViewViewModelValidator()
        {
            RuleFor(vm => vm.SelectedUtterance).NotNull();
            RuleFor(vm => vm.ExpectedText).NotEmpty();
        }
    }
}
