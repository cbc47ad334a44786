using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    /// <summary>
    /// A MenuItem with a bindable IsVisible flag that defaults to true. It also has a plain
    /// IsSeparator flag, which is not bindable, so changing it raises no change notification.
    /// </summary>
    public class ExtendedMenuItem : MenuItem
    {
        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(ExtendedMenuItem), true);
        public bool IsSeparator { get; set; }

        public bool IsVisible
        {
            set => SetValue(IsVisibleProperty, value);
            get => (bool)GetValue(IsVisibleProperty);
        }
    }
}
