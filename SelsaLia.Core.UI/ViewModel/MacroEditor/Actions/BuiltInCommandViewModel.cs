using System.Collections.Generic;
using System.Linq;
using ApplicationControl.Core.ButtonMapping;
using ApplicationInterfaceLib.Core.Macros;
using SelsaLia.Core.UI.Validations;
using SelsaLia.Core.UI.ViewModel.MacroEditor.Actions.BuiltInCommand;
using FluentValidation;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor.Actions
{
    /// <summary>
    /// Editor state for a step that runs one of the program's built-in commands, with the text
    /// some of them take.
    /// </summary>
    public class BuiltInCommandViewModel : BaseActionViewModel
    {
        private string _commandId;
        private string _commandParameter;

        public BuiltInCommandViewModel() : this(null)
        {
        }

        public BuiltInCommandViewModel(ActionBuiltInCommand action)
        {
            // Sorted by shown phrase, so the list order follows the display text rather than the
            // ids.
            Commands = BuiltInCommandIds.GetKeys().Select(id => new BuiltInCommandItem(id)).OrderBy(c => c.DisplayName).ToList();
            if (action != null)
            {
                CommandId = action.CommandId;
                CommandParameter = action.CommandParameter;
                ParameterName = action.ParameterName;
                ParameterValue = action.ParameterValue;
            }
            // The setters above mark the step edited. Loading is not an edit, so the flag is
            // cleared last.
            IsDirty = false;
        }

        /// <summary>
        /// The built-in commands to choose from, by their shown phrase.
        /// </summary>
        public List<BuiltInCommandItem> Commands { get; }

        public BuiltInCommandItem SelectedCommand
        {
            // Null when CommandId is null or matches none of the listed commands.
            get => Commands.FirstOrDefault(c => c.CommandId == CommandId);
            // A null selection clears CommandId, which the validator then rejects as empty.
            set => CommandId = value?.CommandId;
        }

        public string CommandId
        {
            get => _commandId;
            set
            {
                if (_commandId == value)
                    return;
                _commandId = value;
                NotifyPropertyChanged(nameof(CommandId));
                // SelectedCommand is derived from CommandId, so the picker is told as well.
                NotifyPropertyChanged(nameof(SelectedCommand));
                IsDirty = true;
            }
        }

        public string CommandParameter
        {
            get => _commandParameter;
            set
            {
                if (_commandParameter == value)
                    return;
                _commandParameter = value;
                NotifyPropertyChanged(nameof(CommandParameter));
                IsDirty = true;
            }
        }

        public override object Clone()
        {
            // The copy builds its own Commands list in the parameterless constructor. Its setters
            // run after that constructor clears the flag, so the copy starts dirty whenever a
            // copied value is not null.
            return new BuiltInCommandViewModel { CommandId = CommandId, CommandParameter = CommandParameter, ParameterName = ParameterName, ParameterValue = ParameterValue, AdvancedMode = AdvancedMode };
        }

        public override string[] GetValidatedProperties()
        {
            return new[] { nameof(CommandId) };
        }
    }

    public class BuiltInCommandViewModelValidator : ViewModelValidator<BuiltInCommandViewModel>
    {
        public BuiltInCommandViewModelValidator()
        {
            // A step must name the command it runs.
            RuleFor(vm => vm.CommandId).NotEmpty();
        }
    }
}
