using SelsaLia.Core.UI.Validations;
using FluentValidation;

namespace SelsaLia.Core.UI.ViewModel.Dictionary
{
    /// <summary>
    /// The word text is checked by the view model's own ValidateVm, whose message (null when the
    /// text is valid) becomes the error on WordText.
    /// </summary>
    public class WordViewModelValidator : ViewModelValidator<WordViewModel>
    {
        public WordViewModelValidator()
        {
            RuleFor(vm => vm.WordText).Custom((wordText, context) =>
            {
                var instance = (WordViewModel)context.ParentContext.InstanceToValidate;
                var error = instance.ValidateVm(nameof(WordViewModel.PropsToValidate.WordText), wordText);
                if (error != null)
                    context.AddFailure(error);
            });
        }
    }
}
