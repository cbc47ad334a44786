namespace SelsaLia.Core.Macros
{
    /// <summary>
    /// A command together with the group it is in.
    /// </summary>
    public class MacroGroupLinker
    {
        public MacroGroupLinker(MacroModel macro, MacroGroupModel macroGroup)
        {
            Macro = macro;
            MacroGroup = macroGroup;
        }

        public MacroModel Macro { get; }

        public MacroGroupModel MacroGroup { get; }
    }
}
