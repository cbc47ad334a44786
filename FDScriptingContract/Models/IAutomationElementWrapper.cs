/*
 * Gives scripts one UI element as read-mostly properties, tree navigation and pattern actions.
 * Queries take a conditionSet string and return either one wrapper or a ScriptingArray. Navigation
 * members return further wrappers, so a script walks the tree one element at a time.
 */
using System.Runtime.InteropServices;

namespace FDScriptingContract.Models
{
    /// <summary>
    /// Wrapper for IUIAutomationElement from UIAutomationClient
    /// </summary>
    [ComVisible(true)]
    public interface IAutomationElementWrapper
    {
        #region Properties

        string AcceleratorKey { get; }

        string AccessKey { get; }

        string AutomationId { get; }

        BoundingRectangleWrapper BoundingRectangle { get; }

        /// <summary>
        /// Children, RangeValue and Value are the only settable properties.
        /// </summary>
        ScriptingArray Children { get; set; }

        string ClassName { get; }

        string ControlTypeName { get; }

        string ExpandCollapseStatus { get; }

        string FrameworkId { get; }

        bool HasKeyboardFocus { get; }

        string HelpText { get; }

        bool IsChecked { get; }

        bool IsCollapsed { get; }

        bool IsContentElement { get; }

        bool IsControlElement { get; }

        bool IsEnabled { get; }

        bool IsExpanded { get; }

        bool IsKeyboardFocusable { get; }

        bool IsOffscreen { get; }

        bool IsPassword { get; }

        bool IsRequiredForForm { get; }

        bool IsSelected { get; }

        string ItemStatus { get; }

        string ItemType { get; }

        /// <summary>
        /// The label is itself a wrapper, so the same properties and queries apply to it.
        /// </summary>
        IAutomationElementWrapper LabeledBy { get; }

        string LocalizedControlType { get; }

        string Name { get; }

        int NativeWindowHandle { get; }

        string Orientation { get; }

        int ProcessId { get; }

        double RangeValue { get; set; }

        /// <summary>
        /// Each Supports flag reports one pattern, and the action members such as ExpandControl,
        /// InvokeControl, SelectControl and ToggleControl are named after the same patterns.
        /// </summary>
        bool SupportsExpandCollapsePattern { get; }

        bool SupportsInvokePattern { get; }

        bool SupportsRangeValuePattern { get; }

        bool SupportsScrollPattern { get; }

        bool SupportsSelectionItemPattern { get; }

        bool SupportsSelectionPattern { get; }

        bool SupportsTextPattern { get; }

        bool SupportsTogglePattern { get; }

        bool SupportsValuePattern { get; }

        string Text { get; }

        string Value { get; set; }

        #endregion Properties

        void CollapseControl();

        void ExpandControl();

        /// <summary>
        /// FindAllElements, FindElement and FindImmediateChildren all take a conditionSet string.
        /// FindElement yields one wrapper, and the other two yield a ScriptingArray.
        /// </summary>
        ScriptingArray FindAllElements(string conditionSet);

        IAutomationElementWrapper FindElement(string conditionSet);

        ScriptingArray FindImmediateChildren(string conditionSet);

        IAutomationElementWrapper GetAutomationTree();

        /// <summary>
        /// Reading returns an array, while SetComboBoxSelectedItem takes a single item string.
        /// </summary>
        ScriptingArray GetComboxBoxSelectedItem();

        IAutomationElementWrapper GetNextSibling();

        IAutomationElementWrapper GetPreviousSibling();

        ScriptingArray GetSupportedPatterns();

        void InvokeControl();

        /// <summary>
        /// The scroll amount is an int, here and in ScrollVertical.
        /// </summary>
        void ScrollHorizontal(int amount);

        void ScrollVertical(int amount);

        void SelectControl();

        void SetComboBoxSelectedItem(string item);

        /// <summary>
        /// A native window handle, if NativeWindowHandle is 0, error will be thrown.
        /// </summary>
        void SetFocus();

        void ToggleControl();

        /// <summary>
        /// Serialises the element to a JSON string for scripts.
        /// </summary>
        string ToJsonString();
    }
}
