/*
 * Draws a TabItemButton on macOS as a borderless square button filled with a gradient layer from
 * StartColor to EndColor, plus a translucent white overlay while the mouse is over it. The layers
 * are rebuilt on each size change and on changes to colours, hover state, style or renderer. The
 * two fields remember which sublayers to replace next time, so repeated redraws swap layers
 * instead of piling new ones up. Text, text colour or alignment changes rebuild the title, as an
 * attributed string when a text colour is set.
 */
using System;
using System.ComponentModel;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.UI.Renderers;
using Foundation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: ExportRenderer(typeof(TabItemButton), typeof(TabItemButtonRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
	public class TabItemButtonRenderer : ButtonRenderer
	{
		// Store current overlay and gradient references
		private CAGradientLayer _currentGradient;
		/// <summary>
		/// On mouse leave this holds a transparent zero-opacity layer rather than null, so the next
		/// hover replaces it in place.
		/// </summary>
		private CALayer _currentOverlay;

		protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
		{
			base.OnElementChanged(e);

			// Cleanup previous subscriptions
			if (e.OldElement is not null)
			{
				// A reused renderer would otherwise keep redrawing for the old element's size
				// changes.
				e.OldElement.SizeChanged -= NewElement_SizeChanged;
			}

			if (e.NewElement is not null && Control is not null)
			{
				e.NewElement.SizeChanged += NewElement_SizeChanged;

				Control.SetButtonType(NSButtonType.MomentaryLightButton);
				Control.BezelStyle = NSBezelStyle.RegularSquare;
				// Hide the default border
				Control.Bordered = false;

				UpdateText();
			}
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			// "Renderer" is raised when the renderer is attached, which gives the first paint; the
			// size handler is called directly because it redraws from the current element state.
			if (e.PropertyName == "Renderer" ||
				e.PropertyName == StandardButton.StartColorProperty.PropertyName ||
				e.PropertyName == StandardButton.EndColorProperty.PropertyName ||
				e.PropertyName == StandardButton.IsMouseOverProperty.PropertyName ||
				e.PropertyName == StandardButton.ButtonColorProperty.PropertyName ||
				e.PropertyName == VisualElement.StyleProperty.PropertyName)
			{
				NewElement_SizeChanged(null, EventArgs.Empty);
			}

			if (e.PropertyName == Button.TextProperty.PropertyName ||
				e.PropertyName == Button.TextColorProperty.PropertyName ||
				e.PropertyName == StandardButton.HorizontalTextAlignmentProperty.PropertyName)
			{
				UpdateText();
			}
		}

		private void NewElement_SizeChanged(object sender, EventArgs e)
		{
			if (Element is TabItemButton controlButton)
			{
				// Create gradient layer with native sizing
				var gradientLayer = new CAGradientLayer
				{
					NeedsDisplayOnBoundsChange = true,
					Colors = [controlButton.StartColor.ToCGColor(), controlButton.EndColor.ToCGColor()],
					Frame = new CGRect(
						Control.Frame.X,
						Control.Frame.Y,
						Element.Width,
						Element.Height)
				};

				Control.WantsLayer = true;

				// Replace or insert gradient based on existence
				if (_currentGradient is not null)
				{
					// Replacing the stored layer keeps its position; the first gradient goes in at
					// index 0, beneath the button's other sublayers.
					Control.Layer.ReplaceSublayer(_currentGradient, gradientLayer);
				}
				else
				{
					Control.Layer.InsertSublayer(gradientLayer, 0);
				}
				_currentGradient = gradientLayer;

				if (controlButton.IsMouseOver)
				{
					// Reuse existing overlay if possible
					if (_currentOverlay is null || _currentOverlay.Opacity.Equals(0))
					{
						// A new overlay is made only when none exists or the current one is the
						// transparent placeholder; a visible overlay is kept while hovering.
						var newOverlay = new CALayer
						{
							NeedsDisplayOnBoundsChange = true,
							BackgroundColor = NSColor.White.CGColor,
							Opacity = 0.2f,
							Frame = new CGRect(
								Control.Frame.X,
								Control.Frame.Y,
								Element.Width,
								Element.Height)
						};

						if (_currentOverlay is null)
						{
							// The first overlay is placed directly above the gradient.
							Control.Layer.InsertSublayerAbove(newOverlay, _currentGradient);
						}
						else
						{
							Control.Layer.ReplaceSublayer(_currentOverlay, newOverlay);
						}
						_currentOverlay = newOverlay;
					}
				}
				else if (_currentOverlay is not null)
				{
					// Update existing overlay instead of removing
					var transparentOverlay = new CALayer
					{
						BackgroundColor = NSColor.Clear.CGColor,
						Opacity = 0,
					};
					// Swapping in a transparent layer keeps a sublayer in that slot for the next
					// hover to replace.
					Control.Layer.ReplaceSublayer(_currentOverlay, transparentOverlay);
					_currentOverlay = transparentOverlay;
				}
			}
		}

		private void UpdateText()
		{
			if (Element is TabItemButton controlButton)
			{
				var textColor = Element.TextColor;
				// With the default text colour a plain title is used, leaving colour and alignment
				// to the platform.
				if (textColor == Color.Default)
				{
					Control.Title = Element.Text ?? "";
					return;
				}

				// Create attributed string with explicit color
				var attributedString = new NSAttributedString(
					Element.Text ?? "",
					Element.Font.ToNSFont(),
					textColor.ToNSColor(),
					null, // backgroundColor
					null, // strokeColor
					null, // underlineColor
					null, // strikethroughColor
					NSUnderlineStyle.None,
					NSUnderlineStyle.None,
					new NSMutableParagraphStyle
					{
						Alignment = GetNSTextAlignment(controlButton.HorizontalTextAlignment),
					}
				); ;

				Control.AttributedTitle = attributedString;
				Control.AttributedStringValue = attributedString;
			}
		}

		/// <summary>
		/// Start maps to Left and End to Right; any other value stays Center.
		/// </summary>
		private NSTextAlignment GetNSTextAlignment(TextAlignment textAlignment)
		{
			var horizontalTextAlignment = NSTextAlignment.Center;

			switch (textAlignment)
			{
				case TextAlignment.Start:
					horizontalTextAlignment = NSTextAlignment.Left;
					break;

				case TextAlignment.Center:
					horizontalTextAlignment = NSTextAlignment.Center;
					break;

				case TextAlignment.End:
					horizontalTextAlignment = NSTextAlignment.Right;
					break;
			}

			return horizontalTextAlignment;
		}
	}
}
