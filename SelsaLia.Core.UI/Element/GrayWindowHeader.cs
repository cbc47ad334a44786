/*
 * A Grid carrying a bindable ShowTopLeftArrow flag, one-way and false by default, for styles or
 * templates to read; the class itself draws nothing.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class GrayWindowHeader : Grid
    {
        public static readonly BindableProperty ShowTopLeftArrowProperty = BindableProperty.Create(
            nameof(ShowTopLeftArrow),
            typeof(bool),
            typeof(GrayWindowHeader),
            default(bool),
            BindingMode.OneWay);

        public bool ShowTopLeftArrow
        {
            get => (bool)GetValue(ShowTopLeftArrowProperty);
            set => SetValue(ShowTopLeftArrowProperty, value);
        }
    }
}
