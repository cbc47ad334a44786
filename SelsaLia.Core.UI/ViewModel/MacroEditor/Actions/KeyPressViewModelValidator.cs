/*
 * Rejects a key-press action whose Keys list is empty, reporting the localized no-keys message.
 */
using SelsaLia.Core.UI.Validations;
using FluentValidation;
using ResourceManagement;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor.Actions
{
    public class KeyPressViewModelValidator : ViewModelValidator<KeyPressViewModel>
    {
        public KeyPressViewModelValidator()
        {
            RuleFor(x => x.Keys).NotEmpty().WithMessage(Localization.Get("Macros.Actions.KeyPress.Error.NoKeys"));
        }
    }
}
