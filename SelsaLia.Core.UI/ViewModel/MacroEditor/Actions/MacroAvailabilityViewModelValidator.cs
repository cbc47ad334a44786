/*
 * Validates the macro availability editor: depending on the chosen availability mode, either
 * window titles must be present or at least one listed application must be checked.
 */
using System.Linq;
using SelsaLia.Core.Macros;
using SelsaLia.Core.UI.Validations;
using FluentValidation;
using ResourceManagement;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor.Actions
{
    public class MacroAvailabilityViewModelValidator : ViewModelValidator<MacroAvailabilityViewModel>
    {
        public MacroAvailabilityViewModelValidator()
        {
            // Only checked in window-title mode, so titles left over from another mode never block
            // saving.
            RuleFor(vm => vm.WindowTitles).NotEmpty()
                .When(x => x.Availability == AvailabilityType.WindowTitle);

            RuleFor(vm => vm.ApplicationsForListBox)
                .Must(x => Enumerable.Any(x, item => item.IsChecked))
                .When(x => x.Availability == AvailabilityType.Application)
                .WithMessage(Localization.Get("Macros.Group.Error.NoApps"));

            // Blacklist mode repeats the application check and message, so an unchecked list fails
            // in both modes.
            RuleFor(vm => vm.ApplicationsForListBox)
                .Must(x => Enumerable.Any(x, item => item.IsChecked))
                .When(x => x.Availability == AvailabilityType.ApplicationBlacklist)
                .WithMessage(Localization.Get("Macros.Group.Error.NoApps"));
        }
    }
}
