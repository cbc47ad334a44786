/*
 * Defines what a script must expose: its code, language and signature, deep cloning, comparison
 * with another script, and validation that returns a ScriptValidationResult.
 */
namespace FDScriptingContract
{
    public enum ScriptLanguage
    {
        /// <summary>
        /// JScript comes first, so it is 0 and default(ScriptLanguage). An uninitialised field
        /// therefore reads as JScript, not None.
        /// </summary>
        JScript,
        None,
        VBScript,
        IEFunction,
        CSharp,
        VBNet,
        /// <summary>
        /// VBNET aliases VBNet (5), and AutoItV3 follows the alias, so it gets 6, not 7.
        /// </summary>
        VBNET = VBNet,
        AutoItV3,
    }

    public enum ScriptValidationResult
    {
        Valid,
        MissingScriptLanguage,
        ScriptLanguageNotSupported,
        MissingScriptCode
    }

    /// <summary>
    /// Interface for generic script, can be used in ActionBlock or CommandActionBlock
    /// </summary>
    public interface IScript
    {
        string Code { get; set; }
        ScriptLanguage Language { get; set; }
        string Signature { get; set; }

        IScript CloneAndWrapWithRunMethod();

        IScript CloneDeep();

        bool IsSameAs(IScript script);

        ScriptValidationResult Validate();
    }
}
