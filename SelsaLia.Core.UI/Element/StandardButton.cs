using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    /// <summary>
    /// Button drawn by the platform renderers with a StartColor to EndColor gradient, a light overlay
    /// while IsMouseOver is true and its caption aligned by HorizontalTextAlignment. This class never
    /// sets IsMouseOver itself; a binding or behavior does.
    /// </summary>
    public class StandardButton : Button
    {
        public static readonly BindableProperty StartColorProperty = BindableProperty.Create(
            nameof(StartColor),
            typeof(Color),
            typeof(StandardButton),
            Color.FromHex("#c0c0c0"),
            BindingMode.OneWay);

        public Color StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }

        public static readonly BindableProperty EndColorProperty = BindableProperty.Create(
            nameof(EndColor),
            typeof(Color),
            typeof(StandardButton),
            Color.FromHex("#fcfcfc"),
            BindingMode.OneWay);

        public Color EndColor
        {
            get => (Color)GetValue(EndColorProperty);
            set => SetValue(EndColorProperty, value);
        }

        public static readonly BindableProperty IsMouseOverProperty = BindableProperty.Create(
            nameof(IsMouseOver),
            typeof(bool),
            typeof(StandardButton),
            default(bool),
            BindingMode.OneWay);

        public bool IsMouseOver
        {
            get => (bool)GetValue(IsMouseOverProperty);
            set => SetValue(IsMouseOverProperty, value);
        }

        /// <summary>
        /// A change only makes the renderers redraw the background; the gradient itself comes from
        /// StartColor and EndColor.
        /// </summary>
        public static readonly BindableProperty ButtonColorProperty = BindableProperty.Create(
            nameof(ButtonColor),
            typeof(Color),
            typeof(StandardButton),
            Color.Default,
            BindingMode.OneWay);

        public Color ButtonColor
        {
            get => (Color)GetValue(ButtonColorProperty);
            set => SetValue(ButtonColorProperty, value);
        }

        /// <summary>
        /// Centred by default; it applies only when TextColor is set, as the renderers draw a plain
        /// title otherwise.
        /// </summary>
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(
            nameof(HorizontalTextAlignment),
            typeof(TextAlignment),
            typeof(StandardButton),
            TextAlignment.Center,
            BindingMode.OneWay);

        public TextAlignment HorizontalTextAlignment
        {
            get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
            set => SetValue(HorizontalTextAlignmentProperty, value);
        }
    }
}
