using System;
using System.Collections.Generic;
using System.Linq;
using ApplicationInterfaceLib.Core.Macros;

namespace SelsaLia.Core.Macros
{
    /// <summary>
    /// All commands of all groups by name, to find commands that share a name. Names compare
    /// without case and surrounding spaces.
    /// </summary>
    public class MacroDuplicationList
    {
        private readonly Dictionary<string, List<MacroGroupLinker>> _byName = new Dictionary<string, List<MacroGroupLinker>>(StringComparer.CurrentCultureIgnoreCase);

        public void Build(IEnumerable<MacroGroupModel> groups)
        {
            _byName.Clear();
            foreach (var group in groups)
            {
                foreach (var macro in group.Macros)
                {
                    var name = Key(macro.Macro.DisplayForm);
                    if (!_byName.TryGetValue(name, out var linkers))
                    {
                        _byName[name] = linkers = new List<MacroGroupLinker>();
                    }
                    linkers.Add(new MacroGroupLinker(macro, group));
                }
            }
        }

        /// <summary>
        /// Every command with this name, in any group.
        /// </summary>
        public List<MacroGroupLinker> MacrosByDisplayForm(string displayForm)
        {
            return _byName.TryGetValue(Key(displayForm), out var linkers) ? linkers.ToList() : new List<MacroGroupLinker>();
        }

        public List<MacroGroupLinker> MacrosByDisplayForm(Macro macro)
        {
            return MacrosByDisplayForm(macro.DisplayForm);
        }

        /// <summary>
        /// The commands of the group whose name another command (in any group) has too.
        /// </summary>
        public List<MacroModel> DuplicatesByGroup(MacroGroupModel group)
        {
            return _byName.Values.Where(linkers => linkers.Count > 1)
                .SelectMany(linkers => linkers)
                .Where(linker => linker.MacroGroup == group)
                .Select(linker => linker.Macro)
                .ToList();
        }

        private static string Key(string displayForm)
        {
            return displayForm?.Trim() ?? string.Empty;
        }
    }
}
