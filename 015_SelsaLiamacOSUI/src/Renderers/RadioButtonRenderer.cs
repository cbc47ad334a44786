/*
 * Shows the custom RadioButton as an NSButton whose RadioButtonCell draws a small circle. Clicking
 * writes the control's state into IsChecked, and changes to IsChecked or to the "Renderer"
 * property push it back through UpdateState. When no size is requested, the element is given a
 * 16-point square.
 */
using System;
using System.ComponentModel;
using AppKit;
using CoreGraphics;
using SelsaLia.Core.UI.Element;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using RadioButton = SelsaLia.Core.UI.Element.RadioButton;

namespace SelsaLia.macOS.UI.Renderers
{
	public class RadioButtonRenderer : ViewRenderer<RadioButton, NSButton>
	{
		/// <summary>
		/// Used both for the default size requests and for the cell's fixed size.
		/// </summary>
		private const double RadioSize = 16.0;
		private bool _disposed;

		private IElementController ElementController => Element;

		protected override void OnElementChanged(ElementChangedEventArgs<RadioButton> e)
		{
			// The object casts compare references directly and skip any overloaded equality.
			if ((object)e.NewElement != null)
			{
				if ((object)base.Control == null)
				{
					var nsButton = new NSButton
					{
						AllowsMixedState = false,
						Title = string.Empty
					};

					// Consistent radio button look with Windows (size + thinner stroke + filled selection)
					nsButton.Cell = new RadioButtonCell();
					// These settings are made after the custom cell is assigned, so they apply to
					// that cell.
					nsButton.SetButtonType(NSButtonType.Radio);
					nsButton.BezelStyle = NSBezelStyle.RegularSquare;
					nsButton.Bordered = false;
					nsButton.ImagePosition = NSCellImagePosition.ImageOnly;
					// The handler is only attached when the control is created, so it stays
					// single.
					nsButton.Activated += OnControlActivated;

					SetNativeControl(nsButton);
				}

				// Default to a square control if the XAML didn't set explicit size
				if (e.NewElement.WidthRequest < 0)
				{
					// A negative request means no size was set; -1 is the Forms default.
					e.NewElement.WidthRequest = RadioSize;
				}

				if (e.NewElement.HeightRequest < 0)
				{
					e.NewElement.HeightRequest = RadioSize;
				}

				UpdateState();
			}

			base.OnElementChanged(e);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if ((object)Element == null || (object)Control == null)
			{
				return;
			}

			// "Renderer" changes when a renderer is attached, which re-syncs the drawn state.
			if (e.PropertyName == "Renderer" || e.PropertyName == RadioButton.IsCheckedProperty.PropertyName)
			{
				UpdateState();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !_disposed)
			{
				_disposed = true;

				if ((object)base.Control != null)
				{
					base.Control.Activated -= OnControlActivated;
				}
			}
			base.Dispose(disposing);
		}

		private void OnControlActivated(object sender, EventArgs e)
		{
			// After a click the radio type has set the state, and On is written as true.
			ElementController?.SetValueFromRenderer(RadioButton.IsCheckedProperty, Control.State == NSCellStateValue.On);
		}

		private void OnElementToggled(object sender, EventArgs e)
		{
			UpdateState();
		}

		private void UpdateState()
		{
			if ((object)Element == null || (object)Control == null)
			{
				return;
			}

			// NeedsDisplay together with DisplayIfNeeded redraws right away, not on the next pass.
			Control.State = Element.IsChecked ? NSCellStateValue.On : NSCellStateValue.Off;
			Control.NeedsDisplay = true;
			Control.DisplayIfNeeded();
		}

		// Draws radio as a small circle with a thinner outline + filled blue dot when checked,
		// matching the Windows radio glyph instead of AppKit's default large stroke.
		private class RadioButtonCell : NSButtonCell
		{
			/// <summary>
			/// The 14-point circle sits inside the 16-point cell.
			/// </summary>
			private const float Diameter = 14f;
			private const float StrokeWidth = 1.5f;
			private const float InnerDotDiameter = 5f;

			public override void DrawWithFrame(CGRect cellFrame, NSView inView)
			{
				var diameter = Diameter;
				// Example: a 16x16 cell at 0,0 gives x = y = 1; the 0.75 inset then makes a
				// 12.5-point circle, so the 1.5 stroke stays inside 14.
				var x = cellFrame.X + (cellFrame.Width - diameter) / 2f;
				var y = cellFrame.Y + (cellFrame.Height - diameter) / 2f;
				var circleRect = new CGRect(x, y, diameter, diameter).Inset(StrokeWidth / 2f, StrokeWidth / 2f);
				var path = NSBezierPath.FromOvalInRect(circleRect);
				path.LineWidth = StrokeWidth;

				// A disabled button is drawn at 40% alpha in both states.
				var enabledAlpha = Enabled ? 1.0f : 0.4f;

				// Checked fills the whole circle in blue and adds a centred 5-point white dot;
				// unchecked only strokes a grey outline.
				if (State == NSCellStateValue.On)
				{
					// Filled accessory-blue outer ring with white inner dot, matching Windows' selected radio look.
					var accent = NSColor.FromRgb(0, 122, 255).ColorWithAlphaComponent(enabledAlpha);
					accent.SetFill();
					path.Fill();

					var innerDia = InnerDotDiameter;
					var innerRect = new CGRect(
						circleRect.X + (circleRect.Width - innerDia) / 2f,
						circleRect.Y + (circleRect.Height - innerDia) / 2f,
						innerDia,
						innerDia);
					NSColor.White.ColorWithAlphaComponent(enabledAlpha).SetFill();
					NSBezierPath.FromOvalInRect(innerRect).Fill();
				}
				else
				{
					NSColor.FromRgb(0xC0, 0xC0, 0xC0).ColorWithAlphaComponent(enabledAlpha).SetStroke();
					path.Stroke();
				}
			}

			public override CGSize CellSizeForBounds(CGRect bounds)
			{
				// The size is fixed whatever bounds are passed.
				return new CGSize(RadioSize, RadioSize);
			}
		}
	}
}
