using ApplicationControl.Core.ButtonMapping;
using ApplicationControl.Core.ButtonMapping.Actions;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor.Actions.BuiltInCommand
{
    /// <summary>
    /// One built-in command a step can run: its id and the phrase shown for it.
    /// </summary>
    public class BuiltInCommandItem
    {
        public BuiltInCommandItem(string commandId)
        {
            CommandId = commandId;
            DisplayName = new MapActionBuiltInCommand(commandId, null).DisplayName;
        }

        public string CommandId { get; }

        public string DisplayName { get; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
