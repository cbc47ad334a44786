using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    /// <summary>
    /// Window title bar whose platform renderer fills it with a dark or light vertical gradient,
    /// chosen by ThemeColor, each time its size changes.
    /// </summary>
    public class TitleBar : View
    {
        public enum Theme
        {
            Dark,
            Light
        }

        public static readonly BindableProperty ThemeColorProperty = BindableProperty.Create(
            nameof(ThemeColor),
            typeof(Theme),
            typeof(TitleBar),
            Theme.Dark,
            BindingMode.OneWay);

        public Theme ThemeColor
        {
            get => (Theme)GetValue(ThemeColorProperty);
            set => SetValue(ThemeColorProperty, value);
        }
    }
}
