/*
 * Gives scripts one web element as mostly settable properties and conditionSet queries that return
 * wrappers or ScriptingArrays, and also returns the body and html elements as dictionaries.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FDScriptingContract.Models
{
    /// <summary>
    ///  Interface for scriptable wrapper around WebElement
    /// </summary>
    [ComVisible(true)]
    public interface IWebElementWrapper
    {
        #region Properties

        string AutomationId { get; set; }

        BoundingRectangleWrapper BoundingRectangle { get; set; }

        /// <summary>
        /// Children is the only read-only property here.
        /// </summary>
        ScriptingArray Children { get; }

        string ClassName { get; set; }

        string ControlTypeName { get; set; }

        bool HasKeyboardFocus { get; set; }

        bool IsChecked { get; set; }

        bool IsKeyboardFocusable { get; set; }

        bool IsPassword { get; set; }

        bool IsRequiredForForm { get; set; }

        string ItemType { get; set; }

        string Text { get; set; }

        string TextContent { get; set; }

        string Value { get; set; }

        #endregion Properties

        ScriptingArray FindAllElements(string conditionSet);

        IWebElementWrapper FindElement(string conditionSet);

        /// <summary>
        /// The only conditionSet with a default, "{}", so a script can call it without arguments.
        /// </summary>
        ScriptingArray FindImmediateChildren(string conditionSet = "{}");

        Dictionary<string, object> GetBodyElement();

        Dictionary<string, object> GetHtmlElement();

        /// <summary>
        /// Takes a conditions string and returns a string, unlike the void InvokeControl on the
        /// automation wrapper.
        /// </summary>
        string InvokeControl(string conditions);

        string ToJsonString();
    }
}
