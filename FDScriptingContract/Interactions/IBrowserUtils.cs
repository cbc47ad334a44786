using System.Runtime.InteropServices;

namespace FDScriptingContract.Interactions
{
    /// <summary>
    /// Browser utils to support view of lite mode webapps
    /// </summary>
    [ComVisible(true)]
    public interface IBrowserUtils
    {
        /// <summary>
        /// This lets scripts branch on the browser kind before they call the other members.
        /// </summary>
        bool IsInternetExplorer { get; }
        /// <summary>
        /// variableName is optional and null by default, so a function can be run without naming a
        /// target variable.
        /// </summary>
        string ExecuteFunction(string funcInfo, string variableName = null);
        object GetMainBodyElement();
    }
}
