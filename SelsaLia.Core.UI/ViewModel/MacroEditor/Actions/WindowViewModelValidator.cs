using SelsaLia.Core.UI.Validations;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor.Actions
{
    /// <summary>
    /// Registers no rules, matching the empty property list in WindowViewModel.
    /// </summary>
    public class WindowViewModelValidator : ViewModelValidator<WindowViewModel>
    {
    }
}
