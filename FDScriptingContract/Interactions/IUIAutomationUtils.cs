/*
 * Gives scripts four entry points to automation elements, each returning an
 * IAutomationElementWrapper: a default element, one for a window handle passed as int, the focused
 * window and the top window.
 */
using System.Runtime.InteropServices;

namespace FDScriptingContract.Interactions
{
    /// <summary>
    /// UIAutomation Utils to support view of webapps
    /// </summary>
    [ComVisible(true)]
    public interface IUIAutomationUtils
    {
        Models.IAutomationElementWrapper GetAutomationElement();
        Models.IAutomationElementWrapper GetAutomationElementFromHandle(int handle);
        Models.IAutomationElementWrapper GetFocusWindowAutomationElement();
        Models.IAutomationElementWrapper GetTopWindowAutomationElement();
    }
}
