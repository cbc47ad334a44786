using SelsaLia.Core.UI.Validations;
using FluentValidation;

namespace SelsaLia.Core.UI.ViewModel.Feedback
{
    /// <summary>
    /// General feedback needs a message.
    /// </summary>
    public class GeneralFeedbackViewViewModelValidator : ViewModelValidator<GeneralFeedbackViewViewModel>
    {
        public GeneralFeedbackViewViewModelValidator()
        {
            // NotEmpty rejects null, empty and whitespace-only text, so a new view model fails
            // validation.
            RuleFor(vm => vm.Message).NotEmpty();
        }
    }
}
