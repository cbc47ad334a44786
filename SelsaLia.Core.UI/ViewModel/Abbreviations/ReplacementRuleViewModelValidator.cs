/*
 * Validation rules for an abbreviation edit. Both texts must be present, they must differ ignoring
 * case and surrounding spaces, and the spoken form must not match another rule.
 */
using System;
using System.Linq;
using SelsaLia.Core.UI.Validations;
using FluentValidation;
using ResourceManagement;

namespace SelsaLia.Core.UI.ViewModel.Abbreviations
{
    public class ReplacementRuleViewModelValidator : ViewModelValidator<ReplacementRuleViewModel>
    {
        public ReplacementRuleViewModelValidator()
        {
            RuleFor(vm => vm.SourceText).NotEmpty()
                .WithMessage(Localization.Get("Abbreviations.Edit.Error.NoSpokenForm"));

            RuleFor(vm => vm.TargetText).NotEmpty().WithMessage(Localization.Get("Abbreviations.Edit.Error.NoOutcome"));

            // This rule runs on the whole view model, so WithName labels its failure as
            // TargetText. For example, " BTW" and "btw" fail it.
            RuleFor(vm => vm).Must((vm, arg) =>
                   !string.IsNullOrEmpty(vm.TargetText) && !vm.TargetText.Trim().Equals(vm.SourceText?.Trim(),
                       StringComparison.CurrentCultureIgnoreCase))
               .WithMessage(Localization.Get("Abbreviations.Edit.Error.Match"))
               .WithName("TargetText");

            RuleFor(vm => vm.SourceText).Must(NotDuplicate).WithMessage(Localization.Get("Abbreviations.Edit.Error.Dupe"));
        }

        bool NotDuplicate(ReplacementRuleViewModel vm, string arg)
        {
            if (vm.SourceText == null || vm.UnavailableSourceRules() == null)
            {
                return true;
            }

            // Excluding the rule's own RunTimeUID keeps an edited rule from matching itself.
            var items = vm.UnavailableSourceRules().FindAll(x => x.RunTimeUID != vm.RunTimeUID);

            // Only the view model's text is trimmed, so "btw " matches an existing "BTW" but not
            // an existing "btw ".
            return items == null || !items.Any(x =>
                       !string.IsNullOrEmpty(vm.SourceText) && vm.SourceText.Trim()
                           .Equals(x.SourceText, StringComparison.CurrentCultureIgnoreCase));
        }
    }
}
