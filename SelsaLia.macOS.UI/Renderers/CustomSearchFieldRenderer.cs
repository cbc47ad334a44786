/*
 * Renders CustomSearchField on macOS as a restyled search field. When an element is attached, the
 * control's cell is swapped for CustomSearchFieldCell. Then border, colors and placeholder are
 * set, and the focus ring is turned off. Each time the element gets a positive size, a layer gives
 * the field a light gray one-point border with ends rounded into a pill shape.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using SelsaLia.Core.UI.Element;
using System.ComponentModel;
using SelsaLia.macOS.UI.Renderers;
using AppKit;
using CoreGraphics;
using Foundation;

using Color = Xamarin.Forms.Color;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.CustomSearchField), typeof(SelsaLia.macOS.UI.Renderers.CustomSearchFieldRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class CustomSearchFieldRenderer : SearchBarRenderer
    {
        protected override void OnElementChanged (ElementChangedEventArgs<SearchBar> e)
		{
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                this.Element.SizeChanged += NewElement_SizeChanged;

                // The cell is replaced first and the settings below come after it, so they are
                // applied to the new cell rather than the one it replaces.
                Control.Cell = new CustomSearchFieldCell();
                Control.Bordered = true;
                Control.Bezeled = true;
                Control.BezelStyle = NSTextFieldBezelStyle.Square;
                Control.Enabled = true;
                Control.Editable = true;
                Control.Selectable = true;
                Control.BackgroundColor = NSColor.White;
                Control.TextColor = NSColor.Black;
                // A null placeholder becomes an empty string.
                Control.PlaceholderString = Element.Placeholder ?? "";
                Control.CentersPlaceholder = false;
                Control.FocusRingType = NSFocusRingType.None;
            }
        }

        protected override void OnElementPropertyChanged (object sender, PropertyChangedEventArgs e)
		{
            base.OnElementPropertyChanged(sender, e);
        }

        private void NewElement_SizeChanged(object sender, EventArgs e)
        {
			// Zero sizes, as before the first layout, are skipped.
			if (this.Element.Width > 0 && this.Element.Height > 0)
			{
                Control.WantsLayer = true;
                Control.Layer.BorderColor = Color.LightGray.ToCGColor();
                Control.Layer.BorderWidth = 1;
                // Half the height rounds the ends fully: a height of 30 gives a radius of 15.
                Control.Layer.CornerRadius = (float)(this.Element.Height / 2);
            }
        }
    }
}
