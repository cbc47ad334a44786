/*
 * Renders a custom macOS button whose look is built from Core Animation layers, and a separate
 * tray button renderer with corner-shaped gradients. StandardButtonRenderer wraps a FormNSButton;
 * text, font, border, background and enabled state are pushed to it when an element is attached
 * and again on matching property changes. The gradient and hover overlay are rebuilt on every size
 * change and on colour, hover or style changes, and they replace earlier layers instead of
 * stacking on them. FormNSButton draws its own focus ring layer and passes single mouse clicks
 * back to the renderer. TrayOpenButtonRenderer picks one of six outline paths from the grid row
 * and page flags and masks a fixed grey gradient with it.
 */
using System;
using System.ComponentModel;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.Lib;
using Foundation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI.Renderers
{
	public class StandardButtonRenderer : ViewRenderer<StandardButton, NSButton>
	{
		/// <summary>
		/// Gradient and overlay layers now in the control's layer tree, kept so the next rebuild
		/// can swap them in place with ReplaceSublayer instead of adding new ones.
		/// </summary>
		private CAGradientLayer? _currentGradient;
		private CALayer? _currentOverlay;

		protected override void OnElementChanged(ElementChangedEventArgs<StandardButton> e)
		{
			base.OnElementChanged(e);

			if (e.OldElement != null)
			{
				// Detach from the old element so its size changes stop rebuilding layers on this
				// control.
				e.OldElement.SizeChanged -= NewElement_SizeChanged;
			}

			if (e.NewElement != null)
			{
				if (Control == null)
				{
					// The native control is created only once, and the renderer's OnClick is
					// handed in as its click action; a later element reuses the same button.
					SetNativeControl(new FormNSButton(OnClick));
				}

				e.NewElement.SizeChanged += NewElement_SizeChanged;

				// A borderless, layer-backed square button, so that the border, corner radius and
				// gradient come only from the layers set up below.
				Control.SetButtonType(NSButtonType.MomentaryLightButton);
				Control.BezelStyle = NSBezelStyle.RegularSquare;
				Control.Bordered = false;
				Control.WantsLayer = true;

				Control.FocusRingType = NSFocusRingType.None;
				if (Control.Cell != null)
				{
					Control.Cell.FocusRingType = NSFocusRingType.None;
				}

				// The gradient is not built here: it first appears on the element's SizeChanged or
				// on one of the properties watched in OnElementPropertyChanged.
				UpdateText();
				UpdateFont();
				UpdateBorder();
				UpdateEnabled();
			}
		}

		private void UpdateFont()
		{
			Control.Font = Element.Font.ToNSFont();
		}

		private void UpdateBorder()
		{
			var control = Control;
			var element = Element;

			// With the default border colour the layer keeps whatever border colour it already
			// has, but the width and radius are always applied.
			if (element.BorderColor != Color.Default)
			{
				control.Layer.BorderColor = element.BorderColor.ToCGColor();
			}
			control.Layer.BorderWidth = (float)element.BorderWidth;
			control.Layer.CornerRadius = (float)element.CornerRadius;

			// Left unmasked so the focus ring, which sits outside the bounds, is not clipped.
			control.Layer.MasksToBounds = false;

			// Match the focus ring's corner radius to the button's and refresh the focus ring.
			if (control is FormNSButton formButton)
			{
				formButton.MaskCornerRadius = (nfloat)element.CornerRadius;
				formButton.ApplyFocusChrome();
			}

			// Runs after every border update as well as on background colour changes.
			UpdateBackgroundVisibility();
		}

		/// <summary>
		/// Sets the cell background only for a non-default colour; switching back to Default leaves
		/// the last colour in place.
		/// </summary>
		private void UpdateBackgroundVisibility()
		{
			var element = Element;
			if (element.BackgroundColor != Color.Default)
			{
				Control.Cell.BackgroundColor = element.BackgroundColor.ToNSColor();
			}
		}

		private void OnClick()
		{
			// Clicks on a disabled element are dropped here, because UpdateEnabled leaves the
			// native control enabled and only dims it.
			if (Element == null) return;
			if (!Element.IsEnabled) return;

			// A bound Command takes priority and runs only when CanExecute is true; Clicked is
			// raised only when there is no Command.
			if (Element.Command != null)
			{
				if (Element.Command.CanExecute(Element.CommandParameter))
				{
					Element.Command.Execute(Element.CommandParameter);
				}
			}
			else
			{
				((IButtonController?)Element)?.SendClicked();
			}
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			// This first check is not part of the else-if chain below, so one change can both
			// rebuild the gradient layers and run one of the updates below.
			if(e.PropertyName == "Renderer" ||
			e.PropertyName == StandardButton.StartColorProperty.PropertyName ||
			e.PropertyName == StandardButton.EndColorProperty.PropertyName ||
			e.PropertyName == StandardButton.IsMouseOverProperty.PropertyName ||
			e.PropertyName == StandardButton.ButtonColorProperty.PropertyName ||
			e.PropertyName == VisualElement.StyleProperty.PropertyName)
			{
				// Null sender and empty args are fine because the handler reads only the
				// renderer's own Element and Control.
				NewElement_SizeChanged(null, EventArgs.Empty);
			}
			if(e.PropertyName == Button.TextProperty.PropertyName ||
			   e.PropertyName == Button.TextColorProperty.PropertyName ||
			   e.PropertyName == StandardButton.HorizontalTextAlignmentProperty.PropertyName)
			{
				UpdateText();
			}
			else if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
			{
				UpdateEnabled();
			}
			else if (e.PropertyName == Button.FontProperty.PropertyName)
			{
				UpdateFont();
			}
			else if (e.PropertyName == Button.BorderWidthProperty.PropertyName
				|| e.PropertyName == Button.CornerRadiusProperty.PropertyName
				|| e.PropertyName == Button.BorderColorProperty.PropertyName)
			{
				UpdateBorder();
			}
			else if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
			{
				UpdateBackgroundVisibility();
			}

		}

		private void NewElement_SizeChanged(object? sender, EventArgs e)
		{
			// The gradient is sized from the element's Width and Height, not from the control
			// bounds, which is why it is rebuilt whenever the element's size changes.
			var element = Element as StandardButton;
			if (element != null && Control != null)
			{
				var startColor = element.StartColor;
				var endColor = element.EndColor;
				var buttonGradient = new CAGradientLayer()
				{
					NeedsDisplayOnBoundsChange = true,
					CornerRadius = (float)element.CornerRadius,
					MasksToBounds = true,
					Colors = new[]
					{
						startColor.ToCGColor(),
						endColor.ToCGColor()
					},
					Frame = new CGRect(0, 0, Element.Width, Element.Height)
				};
				var newGradient = buttonGradient;

				Control.WantsLayer = true;
				if (_currentGradient != null)
				{
					// Replacing the old gradient keeps it at the bottom of the sublayers; only the
					// first build inserts at index 0, beneath the other sublayers.
					Control.Layer.ReplaceSublayer(_currentGradient, newGradient);
				}
				else
				{
					Control.Layer.InsertSublayer(newGradient, 0);
				}

				_currentGradient = newGradient;

				// When the element is disabled the overlay is left exactly as it is, so hover
				// changes have no effect.
				if (element.IsEnabled)
				{
					if (element.IsMouseOver)
					{
						// A visible overlay (opacity not 0) means the hover state is already
						// shown; the gradient has still been replaced above, and the existing
						// overlay is kept.
						if (_currentOverlay != null && !_currentOverlay.Opacity.Equals(0))
						{
							//check to see if we're already overlaying, if we are, just return. We don't need to re-apply it
							return;
						}

						// A white layer at 20% opacity that lightens the gradient while the
						// pointer is over the button, with matching corner radius and frame.
						var radialDarkener = new CALayer
						{
							NeedsDisplayOnBoundsChange = true,
							CornerRadius = (float)element.CornerRadius,
							MasksToBounds = true,
							BackgroundColor = NSColor.White.CGColor,
							Opacity = 0.2f,
							Frame = new CGRect(0, 0, Element.Width, Element.Height)
						};

						if (_currentOverlay == null)
						{
							// Placing it directly above the current gradient keeps the overlay
							// under any other sublayers, such as the focus ring.
							Control.Layer.InsertSublayerAbove(radialDarkener, _currentGradient);
						}
						else
						{
							Control.Layer.ReplaceSublayer(_currentOverlay, radialDarkener);
						}

						_currentOverlay = radialDarkener;
					}
					else
					{
						if (_currentOverlay != null)
						{
							// Instead of removing the overlay, it is swapped for an invisible
							// zero-opacity layer, so _currentOverlay stays non-null and the next
							// hover replaces it in place.
							var opacityLayer = new CALayer
							{
								BackgroundColor = NSColor.Clear.CGColor,
								Opacity = 0
							};
							Control.Layer.ReplaceSublayer(_currentOverlay, opacityLayer);
							_currentOverlay = opacityLayer;
						}
					}
				}
			}
		}

		private void UpdateEnabled()
		{
			var element = Element;
			if (element != null && Control != null)
			{
				if (element.IsEnabled)
				{
					Control.AlphaValue = 1;
					Control.Enabled = true;
					Control.RefusesFirstResponder = false;
					Control.Cell.AccessibilityEnabled = true;
				}
				else
				{
					// The disabled look is 65% alpha, no keyboard focus and no accessibility. The
					// control itself stays enabled, and OnClick is what blocks the click.
					Control.AlphaValue = 0.65f;
					Control.Enabled = true;
					Control.RefusesFirstResponder = true;
					Control.Cell.AccessibilityEnabled = false;
				}
			}
		}

		private void UpdateText()
		{
			var element = Element;
			if (element != null)
			{
				var txtColor = Element.TextColor;

				// Without a text colour a plain title is used, and font and alignment come only
				// from the control; with a colour, an attributed title carries font, colour and
				// alignment together.
				if (txtColor == Color.Default)
				{
					Control.Title = Element.Text ?? "";
				}
				else
				{
					var font = Element.Font.ToNSFont();

					var formsColor = txtColor.ToNSColor();

					NSUnderlineStyle strikeThroughStyle = NSUnderlineStyle.None;

					NSUnderlineStyle underlineStyle = NSUnderlineStyle.None;

					var paragraphStyrle = new NSMutableParagraphStyle();

					// For example, TextAlignment.Start becomes Left in the paragraph style.
					paragraphStyrle.Alignment = GetNSTextAlignment(element.HorizontalTextAlignment);

					var txt = new NSAttributedString(
						Element.Text ?? "",
						font,
						formsColor,
						null, //BackgroundColor
						null, //StrokeColor
						null, //UnderlineColor
						null, //StrikethroughColor
						strikeThroughStyle,
						underlineStyle,
						paragraphStyrle);

					//set the control to the value we defined
					Control.AttributedTitle = txt;

					//draw it in the control
					Control.AttributedStringValue = txt;
				}
			}
		}

		/// <summary>
		/// Maps Start to Left and End to Right, and falls back to Center for Center or any other
		/// value.
		/// </summary>
		private NSTextAlignment GetNSTextAlignment(Xamarin.Forms.TextAlignment textAlignment)
		{
			NSTextAlignment nsAlignment = NSTextAlignment.Center;
			switch (textAlignment)
			{
				case TextAlignment.Center:
					nsAlignment = NSTextAlignment.Center;
					break;
				case TextAlignment.Start:
					nsAlignment = NSTextAlignment.Left;
					break;
				case TextAlignment.End:
					nsAlignment = NSTextAlignment.Right;
					break;
			}

			return nsAlignment;
		}
	}

	/// <summary>
	/// <see cref="NSButton"/> that draws its own corner-matched focus ring. The native focus ring is
	/// suppressed and a faint ring is added to the button's layer hierarchy so it follows the
	/// button's rounded shape.
	/// </summary>
	internal class FormNSButton : NSButton
	{
		// Distance by which the ring extends beyond the button bounds on every side.
		private const float FocusOutset = 3f;

		/// <summary>
		/// Called on a single mouse click; the renderer passes its OnClick here.
		/// </summary>
		private readonly Action? _action;
		private CALayer? _focusRing;
		private NSWindow? _observedWindow;

		/// <summary>
		/// Corner radius of the button, to which FocusOutset is added to get the ring's radius.
		/// UpdateBorder overwrites it, and the default is 5.
		/// </summary>
		public nfloat MaskCornerRadius { get; set; } = 5f;

		public FormNSButton(Action action)
		{
			_action = action;
			FocusRingType = NSFocusRingType.None;
			WantsLayer = true;
		}

		public override bool BecomeFirstResponder()
		{
			// The ring is refreshed even if the base call refuses focus, because ShowsFocusChrome
			// checks the real first responder.
			var result = base.BecomeFirstResponder();
			ApplyFocusChrome();
			return result;
		}

		public override bool ResignFirstResponder()
		{
			var result = base.ResignFirstResponder();
			// If giving up focus was refused the button is still focused, so the ring is applied
			// again instead of hidden.
			if (result)
			{
				HideFocusChrome();
			}
			else
			{
				ApplyFocusChrome();
			}
			return result;
		}

		public override void ViewDidMoveToWindow()
		{
			base.ViewDidMoveToWindow();
			// The previous window's key-state handlers are removed before new ones are added, so a
			// button moved between windows does not keep handlers on the old one.
			UnhookWindow();
			if (Window != null)
			{
				_observedWindow = Window;
				_observedWindow.DidBecomeKey += HandleWindowKeyChanged;
				_observedWindow.DidResignKey += HandleWindowKeyChanged;
			}
			// Also runs when the button leaves a window (Window is null), which hides the ring
			// because ShowsFocusChrome then returns false.
			ApplyFocusChrome();
		}

		private void HandleWindowKeyChanged(object? sender, EventArgs args)
		{
			ApplyFocusChrome();
		}

		/// <summary>
		/// Each layout pass resizes the ring to the new bounds.
		/// </summary>
		public override void Layout()
		{
			base.Layout();
			ApplyFocusChrome();
		}

		public void ApplyFocusChrome()
		{
			// With no backing layer there is nothing to attach the ring to, so nothing is created.
			if (Layer == null)
			{
				return;
			}

			EnsureFocusRing();
			LayoutFocusRing();
			// EnsureFocusRing has just set _focusRing, so the null-forgiving access cannot see
			// null here.
			_focusRing!.Hidden = !ShowsFocusChrome();
		}

		private void HideFocusChrome()
		{
			if (_focusRing != null)
			{
				_focusRing.Hidden = true;
			}
		}

		private void LayoutFocusRing()
		{
			// Outset the ring around the button; its colour follows the system accent colour
			// and its corner radius follows the button's.
			_focusRing!.Frame = new CGRect(
				-FocusOutset, -FocusOutset,
				Bounds.Width + (FocusOutset * 2), Bounds.Height + (FocusOutset * 2));
			// For example, bounds of 100×30 with radius 5 give a frame of (-3, -3, 106, 36) and a
			// ring radius of 8, so the ring stays evenly spaced around the rounded corners.
			_focusRing.CornerRadius = MaskCornerRadius + FocusOutset;
			_focusRing.BorderWidth = 2f;
			_focusRing.BorderColor = NSColor.ControlAccentColor.CGColor;
		}

		private bool ShowsFocusChrome()
		{
			// The ring is shown only when the button accepts focus, sits in the key window and is
			// that window's first responder.
			return !RefusesFirstResponder
				&& Window != null
				&& Window.IsKeyWindow
				&& Window.FirstResponder == this;
		}

		private void EnsureFocusRing()
		{
			if (_focusRing != null)
			{
				return;
			}

			// A high zPosition keeps the ring above the button's other sublayers.
			_focusRing = new CALayer
			{
				BackgroundColor = NSColor.Clear.CGColor,
				ZPosition = 100f
			};
			// Created once and added to the button's own layer, so later calls only move and show
			// or hide it.
			Layer!.AddSublayer(_focusRing);
		}

		private void UnhookWindow()
		{
			if (_observedWindow == null)
			{
				return;
			}
			_observedWindow.DidBecomeKey -= HandleWindowKeyChanged;
			_observedWindow.DidResignKey -= HandleWindowKeyChanged;
			_observedWindow = null;
		}

		public override void MouseDown(NSEvent theEvent)
		{
			base.MouseDown(theEvent);

			// The action runs only when ClickCount is 1, so the second press of a double click
			// does not fire it again.
			if (theEvent.ClickCount == 1)
			{
				_action?.Invoke();
			}
		}
	}

	public class TrayOpenButtonRenderer : MacButtonRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
		{
			base.OnElementChanged(e);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			// Width and height changes rebuild the gradient so it follows the control's new size.
			if (e.PropertyName == "Render" ||e.PropertyName == VisualElement.WidthProperty.PropertyName || e.PropertyName == VisualElement.HeightProperty.PropertyName)
			{
				ApplyGradient();
			}
		}

		private void ApplyGradient()
		{
			if (Control == null || Element == null)
			{
				return;
			}

			var gradient = MakeGradient();

			if (gradient == null)
			{
				return;
			}

			// Make the control to be rendered as a transparent. When the window background was white, this was rendering as white so not needed before but is
			// now because the window background is the same color as the gradient start color so we need the background to be transparent otherwise we can't
			// see the gradient.
			Control.Cell.BackgroundColor = NSColor.Clear;

			Control.WantsLayer = true;

			// A fresh root layer each time throws away the previous gradient, so rebuilds do not
			// stack.
			Control.Layer = new CALayer();

			Control.Layer.AddSublayer(gradient);

			// A negative z position places this layer behind sibling layers.
			Control.Layer.ZPosition = -1;
		}

		/// <summary>
		/// Create a gradient layer
		/// </summary>
		/// <returns></returns>
		CAGradientLayer? MakeGradient()
		{
			var colors = new CGColor[]
			{
				NSColor.FromRgb(95,95,95).CGColor,
				NSColor.FromRgb(61,61,61).CGColor
			};

			// Only buttons whose grandparent is a SelsaLia_Core_UIPage get a gradient; for any
			// other button nothing is applied.
			if (Element.Parent?.Parent is not SelsaLia_Core_UIPage page) return null;

			// Before the first layout the bounds are 0, so the requested size is used instead; if
			// that is also below 1 (for example, unset), no gradient is made yet.
			nfloat width = Control.Bounds.Width > 0 ? Control.Bounds.Width : (nfloat)Element.WidthRequest;
			nfloat height = Control.Bounds.Height > 0 ? Control.Bounds.Height : (nfloat)Element.HeightRequest;

			if (width < 1 || height < 1)
			{
				return null;
			}

			CGRect rectangleRect = new CGRect(0, 0, width, height);

			CGPath cgPath;

			// The grid row chooses between the two path families, and NearLeft/NearRight choose
			// the corner variant. The element's margin and width request are set here as a side
			// effect on every rebuild: 195 for an edge button with a single 15 margin, and 180
			// with 15 on both sides otherwise.
			if (Grid.GetRow(Element) == 0)
			{
				if (page.NearLeft)
				{
					Element.Margin = new Thickness(0, 0, 15, 0);
					Element.WidthRequest = 195;
					var flatBottomLeft = GetFlatBottomLeftPath(rectangleRect);
					cgPath = ToCGPath(flatBottomLeft);
				}
				else if (page.NearRight)
				{
					Element.Margin = new Thickness(15, 0, 0, 0);
					Element.WidthRequest = 195;
					var flatBottomRight = GetFlatBottomRightPath(rectangleRect);
					cgPath = ToCGPath(flatBottomRight);
				}
				else
				{
					Element.Margin = new Thickness(15, 0, 15, 0);
					Element.WidthRequest = 180;
					var flatBottom = GetFlatBottomPath(rectangleRect);
					cgPath = ToCGPath(flatBottom);
				}
			}
			else
			{
				if (page.NearLeft)
				{
					Element.Margin = new Thickness(0, 0, 15, 0);
					Element.WidthRequest = 195;
					var flatTopLeft = GetFlatTopLeftPath(rectangleRect);
					cgPath = ToCGPath(flatTopLeft);
				}
				else if (page.NearRight)
				{
					Element.Margin = new Thickness(15, 0, 0, 0);
					Element.WidthRequest = 195;
					var flatTopRight = GetFlatTopRightPath(rectangleRect);
					cgPath = ToCGPath(flatTopRight);
				}
				else
				{
					Element.Margin = new Thickness(15, 0, 15, 0);
					Element.WidthRequest = 180;
					var flatTopPath = GetFlatTopPath(rectangleRect);
					cgPath = ToCGPath(flatTopPath);
				}
			}

			// The shape layer serves only as a mask, so the gradient shows through inside the
			// chosen path and is clipped outside it.
			var backingLayer = new CAShapeLayer
			{
				NeedsDisplayOnBoundsChange = true,
				Path = cgPath,
				BackgroundColor = NSColor.Clear.CGColor,
				Frame = rectangleRect
			};

			var fillLayer = new CAGradientLayer
			{
				Mask = backingLayer,
				NeedsDisplayOnBoundsChange = true,
				Colors = colors,
				Locations = new NSNumber[] { 0.0, 0.591 },
				Frame = rectangleRect
			};
			return fillLayer;
		}

		/// <summary>
		/// Create a rectangle with flat bottom
		/// </summary>
		/// <param name="rectangleRect"></param>
		/// <returns></returns>
		NSBezierPath GetFlatTopPath(CGRect rectangleRect)
		{
			var rectanglePath = new NSBezierPath();
			// Runs along the minY edge from corner to corner, then adds 10-point arcs at the two
			// maxY corners. ClosePath joins the last arc back to the start.
			rectanglePath.MoveTo(new CGPoint(rectangleRect.GetMinX(), rectangleRect.GetMinY()));
			rectanglePath.LineTo(new CGPoint(rectangleRect.GetMaxX(), rectangleRect.GetMinY()));
			rectanglePath.AppendPathWithArc(new CGPoint(rectangleRect.GetMaxX() - 10, rectangleRect.GetMaxY() - 10), 10, 360, 90);
			rectanglePath.AppendPathWithArc(new CGPoint(rectangleRect.GetMinX() + 10, rectangleRect.GetMaxY() - 10), 10, 90, 180);
			rectanglePath.ClosePath();
			rectanglePath.LineCapStyle = NSLineCapStyle.Round;
			return rectanglePath;
		}

		/// <summary>
		/// Rounded top left corner
		/// </summary>
		/// <param name="rect"></param>
		/// <returns></returns>
		NSBezierPath GetFlatTopLeftPath(CGRect rect)
		{
			var topLeftPath = new NSBezierPath();
			// Only the maxX/maxY corner gets a 10-point arc; the other three corners are square.
			topLeftPath.MoveTo(new CGPoint(rect.GetMaxX(), rect.GetMinY()));
			topLeftPath.AppendPathWithArc(new CGPoint(rect.GetMaxX() - 10, rect.GetMaxY() - 10), 10, 360, 90);
			topLeftPath.LineTo(new CGPoint(rect.GetMinX(), rect.GetMaxY()));
			topLeftPath.LineTo(new CGPoint(rect.GetMinX(), rect.GetMinY()));
			topLeftPath.ClosePath();
			topLeftPath.LineCapStyle = NSLineCapStyle.Round;
			return topLeftPath;
		}

		/// <summary>
		/// Rouned top right corner
		/// </summary>
		/// <param name="rect"></param>
		/// <returns></returns>
		NSBezierPath GetFlatTopRightPath(CGRect rect)
		{
			var topRightPath = new NSBezierPath();
			// Only the minX/maxY corner gets a 10-point arc, and straight lines trace the other
			// three corners.
			topRightPath.AppendPathWithArc(new CGPoint(rect.GetMinX() + 10, rect.GetMaxY() - 10), 10, 90, 180);
			topRightPath.LineTo(new CGPoint(rect.GetMinX(), rect.GetMinY()));
			topRightPath.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMinY()));
			topRightPath.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMaxY()));
			topRightPath.ClosePath();
			topRightPath.LineCapStyle = NSLineCapStyle.Round;
			return topRightPath;
		}

		/// <summary>
		/// Rounded bottom left and bottom right corners
		/// </summary>
		/// <param name="rect"></param>
		/// <returns></returns>
		NSBezierPath GetFlatBottomPath(CGRect rect)
		{
			var flatBottmPath = new NSBezierPath();

			// Both arcs have their centres on the maxY edge, so each quarter arc ends on that
			// edge, 10 points in from the side.
			flatBottmPath.AppendPathWithArc(new CGPoint(rect.GetMinX() + 10, rect.GetMaxY()), 10, 180, 270);
			flatBottmPath.AppendPathWithArc(new CGPoint(rect.GetMaxX() - 10, rect.GetMaxY()), 10, 270, 360);
			flatBottmPath.ClosePath();
			flatBottmPath.LineCapStyle = NSLineCapStyle.Round;
			return flatBottmPath;
		}

		/// <summary>
		/// Bottom Left Corner
		/// </summary>
		/// <param name="rect"></param>
		/// <returns></returns>
		NSBezierPath GetFlatBottomLeftPath(CGRect rect)
		{
			var flatBottmPath = new NSBezierPath();
			// Only the maxX side gets an arc; the path then runs straight to the two minX corners.
			flatBottmPath.AppendPathWithArc(new CGPoint(rect.GetMaxX() - 10, rect.GetMaxY()), 10, 270, 360);
			flatBottmPath.LineTo(new CGPoint(rect.GetMinX(), rect.GetMaxY()));
			flatBottmPath.LineTo(new CGPoint(rect.GetMinX(), rect.GetMinY()));
			flatBottmPath.ClosePath();
			flatBottmPath.LineCapStyle = NSLineCapStyle.Round;
			return flatBottmPath;
		}

		/// <summary>
		/// Bottom Right Corner
		/// </summary>
		/// <param name="rect"></param>
		/// <returns></returns>
		NSBezierPath GetFlatBottomRightPath(CGRect rect)
		{
			var flatBottmPath = new NSBezierPath();
			// Only the minX side gets an arc; straight lines then reach the two maxX corners.
			flatBottmPath.AppendPathWithArc(new CGPoint(rect.GetMinX() + 10, rect.GetMaxY()), 10, 180, 270);
			flatBottmPath.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMinY()));
			flatBottmPath.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMaxY()));
			flatBottmPath.ClosePath();
			flatBottmPath.LineCapStyle = NSLineCapStyle.Round;
			return flatBottmPath;
		}

		/// <summary>
		/// Copies the Bezier path into a CGPath one element at a time. MoveTo and LineTo use one
		/// point, CurveTo uses two control points and an end point, and element kinds other than
		/// these four are skipped.
		/// </summary>
		static CGPath ToCGPath(NSBezierPath nsPath)
		{
			var path = new CGPath();
			CGPoint[] points = null;

			for (int i = 0; i < nsPath.ElementCount; i++)
			{
				var mode = nsPath.ElementAt(i, out points);
				switch (mode)
				{
					case NSBezierPathElement.MoveTo:
						path.MoveToPoint(points[0]);
						break;
					case NSBezierPathElement.LineTo:
						path.AddLineToPoint(points[0]);
						break;
					case NSBezierPathElement.CurveTo:
						path.AddCurveToPoint(points[0], points[1], points[2]);
						break;
					case NSBezierPathElement.ClosePath:
						path.CloseSubpath();
						break;
				}
			}

			return path;
		}
	}
}
