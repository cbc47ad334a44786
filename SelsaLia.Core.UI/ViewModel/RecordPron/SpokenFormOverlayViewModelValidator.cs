using SelsaLia.Core.UI.Validations;
using FluentValidation;
using ResourceManagement;

namespace SelsaLia.Core.UI.ViewModel.RecordPron
{
    /// <summary>
    /// A spoken form can be saved only when it holds some text.
    /// </summary>
    public class SpokenFormOverlayViewModelValidator : ViewModelValidator<SpokenFormOverlayViewModel>
    {
        public SpokenFormOverlayViewModelValidator()
        {
            RuleFor(vm => vm.SpokenForm).NotEmpty().WithMessage(Localization.Get("Dictionary.Edit.Error.NoWord"));
        }
    }
}
