/*
 * Renders TrayButton as a borderless native button with a clear background and a left-aligned
 * white title padded by three spaces, and adds hover handling. Once the element has a size, a
 * tracking area routes mouse enter and exit to a nested responder, which shades the button and
 * raises the element's matching events.
 */
using System;
using System.ComponentModel;
using AppKit;
using Foundation;
using SelsaLia.Core.UI.Element;
using Xamarin.Forms.Platform.MacOS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.TrayButton), typeof(SelsaLia.macOS.UI.Renderers.TrayButtonRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
	public class TrayButtonRenderer : ButtonRenderer
	{
		TrayButtonResponder _responder;
        protected override void OnElementChanged(Xamarin.Forms.Platform.MacOS.ElementChangedEventArgs<Xamarin.Forms.Button> e)
		{
			base.OnElementChanged(e);

            if (e.NewElement != null)
			{
				// Created here so that OnElementPropertyChanged has an owner to pass when it adds
				// the tracking area.
				_responder = new TrayButtonResponder(Control, (TrayButton)Element);

				Control.Cell.BackgroundColor = NSColor.Clear;
				Control.Cell.Bordered = false;
				Control.Cell.Bezeled = false;

				var p = (NSMutableParagraphStyle)NSParagraphStyle.DefaultParagraphStyle.MutableCopy();
				p.Alignment = NSTextAlignment.Left;

				// Font name and size are copied from the control's current font, so only alignment
				// and color change.
				var attributes = new NSDictionary(NSStringAttributeKey.ParagraphStyle, p,	NSStringAttributeKey.Font, NSFont.FromFontName(Control.Font.FontName,Control.Font.PointSize),	NSStringAttributeKey.ForegroundColor, NSColor.White);
				var att = new NSMutableAttributedString("   " +Control.Title, attributes);
				Control.AttributedTitle = att;
			}
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
            // The tracking area is added only once, after layout gives the element more than 1x1,
            // because none is added while one already exists.
            if (Element.Width > 1 && Element.Height > 1 && Control.TrackingAreas().Length == 0)
			{
				var trackingArea = new NSTrackingArea(
					new CoreGraphics.CGRect(Control.Frame.X, Control.Frame.Y, (nfloat)Element.Width, (nfloat)Element.Height),
					(NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInActiveApp),
					_responder, null);

				Control.AddTrackingArea(trackingArea);
			}
		}

		class TrayButtonResponder : NSResponder
		{
			NSButton _nsButton;
			TrayButton _element;

			public TrayButtonResponder(NSButton button, TrayButton element) 
			{
				_nsButton = button;
				_element = element;
			}

			public override void MouseEntered(NSEvent theEvent)
			{
				base.MouseEntered(theEvent);
				_nsButton.Cell.BackgroundColor = NSColor.FromRgb(50, 50, 50);

				_element.RaiseMouseEntered();
			}

			/// <summary>
			/// Restores the clear background set at creation, then tells the element.
			/// </summary>
			public override void MouseExited(NSEvent theEvent)
			{
				base.MouseExited(theEvent);
				_nsButton.Cell.BackgroundColor = NSColor.Clear;

				_element.RaiseMouseExited();
			}
		}
	}
}
