using ApplicationInterfaceLib.Core.Macros;

namespace SelsaLia.Core.Macros
{
    /// <summary>
    /// Describes in words where a command (or, with no command, its group) can be used.
    /// </summary>
    public interface IMacroAvailabilityDescription
    {
        string DescribeAvailability(MacroGroup group, Macro macro);
    }
}
