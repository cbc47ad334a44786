/*
 * Validates a macro view model's name and actions with FluentValidation rules, each reporting a
 * localized message. Name rules cover emptiness, a required space when pauses are not required,
 * length, forbidden characters and duplicates. The duplicate rule is reported as a warning rather
 * than an error. Each action is checked by the validator matching its runtime type.
 */
using ApplicationInterfaceLib.Core.Macros;
using SelsaLia.Core.Macros;
using SelsaLia.Core.UI.ViewModel.MacroEditor;
using SelsaLia.Core.UI.ViewModel.MacroEditor.Actions;
using SelsaLia.Core.UI.Validations;
using FluentValidation;
using FluentValidation.Validators;
using ResourceManagement;
using System;
using System.Linq;

namespace SelsaLia.Core.UI.ViewModel
{
    public class MacroViewModelValidator : ViewModelValidator<MacroViewModel>
    {
        private readonly char[] _illegalNameChars;

        public MacroViewModelValidator()
        {
            _illegalNameChars = new char[] { '#', ';', '<', '>', '|', '(', ')', '{', '}', '[', ']', '"', '*', '/', '\\', '=', '+' };

            RuleFor(macroVm => macroVm.Name).NotEmpty().WithMessage(Localization.Get("Macros.Edit.Error.NoName"));
            // The first argument is the view model and the second is the name, so this passes when
            // DoNotRequirePauses is false or the name contains a space.
            RuleFor(macroVm => macroVm.Name).Must((arg1, arg2) => !arg1.DoNotRequirePauses || arg2?.Contains(" ") == true).WithMessage(Localization.Get("Macros.Edit.Error.NameWithoutPauses"));
            // Allows names of at most 99 characters.
            RuleFor(macroVm => macroVm.Name).Length(0, 99).WithMessage(Localization.Get("Macros.Edit.Error.LongName"));
            // A null name passes here because the null-conditional comparison yields false for
            // every character.
            RuleFor(macroVm => macroVm.Name).Must((arg1, arg2) => !_illegalNameChars.Any(c => arg2?.Contains(c) == true)).WithMessage(Localization.Get("Macros.Edit.Error.InvalidName"));
            // The message text comes from the CustomMessage argument that NotDuplicate supplies.
            RuleFor(macroVm => macroVm.Name).Must(NotDuplicate).WithState(x => ValidationType.Warning).WithMessage("{CustomMessage}");

            RuleFor(macroVm => macroVm.Actions).NotEmpty().WithMessage(Localization.Get("Macros.Edit.Error.NoActions"));
            // Actions whose type has no registered validator are not checked by this rule.
            RuleFor(macroVm => macroVm.Actions).SetValidator(new PolymorphicValidator<BaseActionViewModel>()
                .Add(new TextSnippetViewModelValidator())
                .Add(new DelayViewModelValidator())
                .Add(new CommentViewModelValidator())
                .Add(new KeyPressViewModelValidator())
                .Add(new WindowViewModelValidator())
                .Add(new MouseViewModelvalidator())
                .Add(new BuiltInCommandViewModelValidator()));
        }

        /// <summary>
        /// The returned flag is true when another macro already uses the name, and the message says
        /// whether it is in the same group. For example, a macro that keeps its own name matches
        /// only itself and gets ("", false).
        /// </summary>
        public static (string message, bool valid) ValidateDuplicate(string macroName, Guid? macroUID, MacroGroup group, MacroDuplicationList dupeList)
        {
            var dupes = dupeList.MacrosByDisplayForm(macroName);
            if (dupes.Count > 0)
            {
                foreach (var dupe in dupes)
                {
                    if (macroUID.HasValue == true)
                    {
                        if (dupe.Macro.Macro.MacroID.Equals(macroUID.Value) == true)
                        {
                            // Skips the macro being edited so it does not count as its own
                            // duplicate.
                            continue;
                        }
                    }

                    var match = dupe.MacroGroup;

                    // Returns on the first matching entry, so later duplicates are not reported.
                    if (group.Equals(match))
                    {
                        return (Localization.Get("Macros.Edit.Error.DupeInSameGroup"), true);
                    }
                    else
                    {
                        return (Localization.GetFormat("Macros.Edit.Error.DupeInDiffGroup", match.DisplayForm), true);
                    }
                }
            }

            return ("", false);
        }

        private bool NotDuplicate(MacroViewModel vm, string macroName, PropertyValidatorContext context)
        {
            // Only check for dupes if we have a valid name and group
            if (!string.IsNullOrEmpty(vm.Name) && vm.Group != null)
            {
                var returnData = ValidateDuplicate(vm.Name, vm.SourceMacro?.Macro.MacroID, vm.Group.MacroGroup, vm.DuplicationList);
                context.MessageFormatter.AppendArgument("CustomMessage", returnData.message);
                return !returnData.valid;
            }

            // An empty name or missing group passes here, and the NotEmpty rule reports an empty
            // name.
            return true;
        }
    }
}
