/*
 * A Button that carries two bindable colors, OffColor (default silver) and OnColor (default gray),
 * and a Deactivated event that Deactivate raises. Neither property has a change callback, so this
 * class never applies either color to the button itself.
 */
using System;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class StickyButton : Button
    {
        public static readonly BindableProperty OffColorProperty = BindableProperty.Create(nameof(OffColor), typeof(Color), typeof(StickyButton), Color.Silver, defaultBindingMode: BindingMode.TwoWay, propertyChanged: null);
        public Color OffColor
        {
            get => (Color)GetValue(OffColorProperty);
            set => SetValue(OffColorProperty, value);
        }

        public static readonly BindableProperty OnColorProperty = BindableProperty.Create(nameof(OnColor), typeof(Color), typeof(StickyButton), Color.Gray, defaultBindingMode: BindingMode.TwoWay, propertyChanged: null);
        public Color OnColor
        {
            get => (Color)GetValue(OnColorProperty);
            set => SetValue(OnColorProperty, value);
        }

        public event EventHandler Deactivated;

        public StickyButton() { }

        public void Deactivate()
        {
            // The sender passed is null, so a handler cannot read the button from sender and needs
            // its own reference to it.
            Deactivated?.Invoke(null, EventArgs.Empty);
        }
    }
}
