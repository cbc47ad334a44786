using System.Collections.Generic;
using System.Linq;
using ApplicationInterfaceLib.Core.Macros;

namespace SelsaLia.Core.Macros
{
    /// <summary>
    /// A command group as the command editor shows it: the group, its commands and its lock. It
    /// converts to its MacroGroup, so a MacroGroup compares equal to the model of an equal group.
    /// </summary>
    public class MacroGroupModel
    {
        public MacroGroupModel(MacroGroup macroGroup)
        {
            MacroGroup = macroGroup;
            Macros = macroGroup.Macros.Select(m => new MacroModel(m)).ToList();
        }

        public MacroGroup MacroGroup { get; }

        public List<MacroModel> Macros { get; }

        public string DisplayForm
        {
            get => MacroGroup.DisplayForm;
            set => MacroGroup.DisplayForm = value;
        }

        public LockData LockData { get; set; }

        public static implicit operator MacroGroup(MacroGroupModel model)
        {
            return model?.MacroGroup;
        }
    }
}
