namespace ApplicationInterfaceLib.Core.Macros
{
    /// <summary>
    /// One step of a macro.
    /// </summary>
    public interface IMacroAction
    {
        string ParameterName { get; set; }
        string ParameterValue { get; set; }

        IMacroAction CloneDeep();

        /// <summary>
        /// The action's own equality, which may leave some properties out.
        /// </summary>
        bool Equals(IMacroAction other);
    }

    /// <summary>
    /// A voice macro.
    /// </summary>
    public interface IMacro
    {
    }
}
