/*
 * An Entry subclass that carries a key-preview delegate, a validation predicate and a
 * focus-clearing request event. KeyMapTextBox sets the delegate to its keyboard handler and raises
 * the request just before it unfocuses this entry.
 */
using ApplicationInterfaceLib.Core;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element.Mapping
{
    public class KeyPreviewEntry : Entry
    {
        /// <summary>
        /// In KeyMapTextBox, the delegate returns true when it took the key as a mapping.
        /// </summary>
        public static readonly BindableProperty PreviewKeyDownProperty
            = BindableProperty.Create(nameof(PreviewKeyDown), typeof(System.Func< FdKey, bool>), typeof(KeyPreviewEntry), null, BindingMode.OneWay);

        public static readonly BindableProperty KeyValidationPredicateProperty = BindableProperty.Create(
            "KeyValidationPredicate", typeof(System.Predicate<object>), typeof(KeyPreviewEntry),
            null, BindingMode.OneWay);

        public System.Func< FdKey, bool> PreviewKeyDown
        {
            get { return (System.Func< FdKey, bool>)GetValue(PreviewKeyDownProperty); }
            set { SetValue(PreviewKeyDownProperty, value); }
        }

        public System.Predicate<object> KeyValidationPredicate
        {
            get => (System.Predicate<object>)GetValue(KeyValidationPredicateProperty);
            set => SetValue(KeyValidationPredicateProperty, value);
        }

        public event System.EventHandler ClearNativeFocusRequested;
        /// <summary>
        /// Raises ClearNativeFocusRequested; with no subscriber it does nothing.
        /// </summary>
        public void RequestClearNativeFocus()
        {
            this.ClearNativeFocusRequested?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
