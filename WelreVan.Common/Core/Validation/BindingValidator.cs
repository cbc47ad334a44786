using System;
using WelreVan.Common.Wpf.Controls;

namespace WelreVan.Common.Core.Validation
{
    /// <summary>
    /// Input for a ValidationRequested handler: the bound property name and its proposed value.
    /// </summary>
    [CLSCompliant(true)]
    public class ValidationRequestedArgs : EventArgs
    {
        /// <summary>
        /// The bound property name of the TextBox, PasswordBox or CustomDatePicker control.
        /// </summary>
        public string BoundPropertyName { get; }

        /// <summary>
        /// The new value on the TextBox, PasswordBox or CustomDatePicker control
        /// </summary>
        public object NewValue { get; }

        public ValidationRequestedArgs(string propertyName, object newValue)
        {
            this.BoundPropertyName = propertyName;
            this.NewValue = newValue;
        }

    }

    /// <summary>
    /// A handler returns a result string for the property; see ValidationConstants for the
    /// recognised prefixes.
    /// </summary>
    public delegate string ValidationRequestedEventHandler(ValidationRequestedArgs args);
}
