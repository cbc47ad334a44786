using ApplicationInterfaceLib.Core.Macros;

namespace SelsaLia.Core.Macros
{
    /// <summary>
    /// A command as the command editor shows it: the macro and its lock.
    /// </summary>
    public class MacroModel
    {
        public MacroModel()
            : this(new Macro())
        {
        }

        public MacroModel(Macro macro)
        {
            Macro = macro;
        }

        public Macro Macro { get; }

        public bool DoNotRequirePauses
        {
            get => Macro.DoNotRequirePauses;
            set => Macro.DoNotRequirePauses = value;
        }

        public LockData LockData { get; set; }
    }
}
