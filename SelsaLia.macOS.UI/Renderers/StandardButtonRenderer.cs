/*
 * Renders the shared StandardButton element as a borderless AppKit button with a two-color
 * gradient, an optional hover highlight, border, text styling and an enabled look. Element
 * property changes are routed to small Update methods, and gradient or hover changes rebuild the
 * layers through the size-changed handler. FormNSButton turns mouse presses into a timer that
 * calls back into OnClick, which runs the element's command or raises Clicked.
 */
using System;
using System.ComponentModel;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using SelsaLia.Core.UI.Element;
using ApplicationControl.Core;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.StandardButton), typeof(SelsaLia.macOS.UI.Renderers.StandardButtonRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
	public class StandardButtonRenderer : ViewRenderer<StandardButton, NSButton>
	{
		/// <summary>
		/// The gradient and overlay layers currently in the control's layer tree, kept so each
		/// rebuild swaps the old layer in place instead of adding another.
		/// </summary>
		CAGradientLayer _currentGradient;
		CALayer _currentOverlay;

		protected override void OnElementChanged(ElementChangedEventArgs<StandardButton> e)
		{
			base.OnElementChanged(e);

			if (e.OldElement != null) {
				// Detaching from the old element stops its size changes from redrawing this
				// control.
				e.OldElement.SizeChanged -= NewElement_SizeChanged;
			}
			if (e.NewElement != null) {
				if (Control == null) {
					SetNativeControl(new FormNSButton(OnClick));
				}
				e.NewElement.SizeChanged += NewElement_SizeChanged;
				Control.SetButtonType(NSButtonType.MomentaryLightButton);
				Control.BezelStyle = NSBezelStyle.RegularSquare;
				Control.Bordered = false;
				UpdateText();
				UpdateFont();
				UpdateBorder();
				UpdateEnabled();
			}
		}

		void UpdateFont()
		{
			Control.Font = Element.Font.ToNSFont();
		}

		void UpdateBorder()
		{
			var button = Control;
			var element = Element;
			// A default border color leaves the layer's current color alone, but width and corner
			// radius are always applied.
			if (element.BorderColor != Color.Default) {
				button.Layer.BorderColor = element.BorderColor.ToCGColor();
			}
			button.Layer.BorderWidth = (float)element.BorderWidth;
			button.Layer.CornerRadius = (nfloat)element.CornerRadius;

			UpdateBackgroundVisibility();
		}

		void UpdateBackgroundVisibility()
		{
			var element = Element;
			// A default background color returns early and keeps the cell's existing background.
			if (element.BackgroundColor == Color.Default) {
				return;
			}

			Control.Cell.BackgroundColor = element.BackgroundColor.ToNSColor();
		}

		/// <summary>
		/// Skips disabled elements. A command, if set, runs only when CanExecute allows it, and in
		/// that case Clicked is not raised; otherwise Clicked is raised.
		/// </summary>
		void OnClick()
		{
			if (Element == null) {
				return;
			}

			if (!Element.IsEnabled) {
				return;
			}

			if (Element.Command != null) {
				if (Element.Command.CanExecute(Element.CommandParameter)) {
					Element.Command.Execute(Element.CommandParameter);
				}
			} else {
				((IButtonController)Element)?.SendClicked();
			}
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			// Changes to the gradient colors, hover state, style or the "Renderer" property
			// rebuild the layers as if the size had changed; the checks below can still run for
			// the same event.
			if (e.PropertyName == "Renderer" || e.PropertyName == StandardButton.StartColorProperty.PropertyName ||
				    e.PropertyName == StandardButton.EndColorProperty.PropertyName ||
				    e.PropertyName == StandardButton.IsMouseOverProperty.PropertyName ||
				    e.PropertyName == StandardButton.ButtonColorProperty.PropertyName || e.PropertyName == VisualElement.StyleProperty.PropertyName
			    ) {
				NewElement_SizeChanged(null, EventArgs.Empty);
			}

			// Each later branch returns after its update, so a property name triggers at most one
			// of these updates.
			if (e.PropertyName == Button.TextProperty.PropertyName || e.PropertyName == Button.TextColorProperty.PropertyName
			                                                       || e.PropertyName == StandardButton.HorizontalTextAlignmentProperty.PropertyName) {
				UpdateText();
				return;
			}
			if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName) {
				UpdateEnabled();
				return;
			}
			if (e.PropertyName == Button.FontProperty.PropertyName) {
				UpdateFont();
				return;
			}
			if (e.PropertyName == Button.BorderWidthProperty.PropertyName ||
				    e.PropertyName == Button.CornerRadiusProperty.PropertyName ||
				    e.PropertyName == Button.BorderColorProperty.PropertyName) {
				UpdateBorder();
				return;
			}
			if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName) {
				UpdateBackgroundVisibility();
			}
		}

		/// <summary>
		/// Builds a new gradient layer sized to the element's current Width and Height on every
		/// call, then adjusts the hover overlay, which sits directly above the gradient.
		/// </summary>
		void NewElement_SizeChanged(object sender, EventArgs e)
		{

			var element = Element;
			if (element != null) {
				var startColor = element.StartColor;
				var endColor = element.EndColor;
				var gradient = new CAGradientLayer()
				{
					NeedsDisplayOnBoundsChange = true,
					Colors = new CGColor[] { startColor.ToCGColor(), endColor.ToCGColor() },
					Frame = new CGRect(Control.Frame.X, Control.Frame.Y, Element.Width, Element.Height)
				};

				Control.WantsLayer = true;
				// The first gradient goes in at index 0, behind the button's own content; later
				// ones replace it at that spot.
				if (_currentGradient != null) {
					Control.Layer.ReplaceSublayer(_currentGradient, gradient);
				} else {
					Control.Layer.InsertSublayer(gradient, 0);
				}
				_currentGradient = gradient;

				// A disabled element leaves the overlay as it is.
				if (element.IsEnabled) {
					if (element.IsMouseOver) {
						// A 20% white overlay is created only when none exists or the current one
						// is hidden (opacity 0), so repeated hover notifications don't replace a
						// visible highlight.
						if (_currentOverlay == null || _currentOverlay.Opacity.Equals(0f)) {
							var overLayLayer = new CALayer()
							{
								NeedsDisplayOnBoundsChange = true,
								BackgroundColor = NSColor.White.CGColor,
								Opacity = 0.2f,
								Frame = new CGRect(Control.Frame.X, Control.Frame.Y, Element.Width, Element.Height)
							};
							if (_currentOverlay == null) {
								Control.Layer.InsertSublayerAbove(overLayLayer, _currentGradient);
							} else {
								Control.Layer.ReplaceSublayer(_currentOverlay, overLayLayer);
							}
							_currentOverlay = overLayLayer;
						}
					} else {
						// Leaving hover swaps the overlay for a transparent, zero-opacity layer
						// rather than removing it, which lets the next hover take the replace
						// branch.
						if (_currentOverlay != null) {
							var overLayLayer = new CALayer()
							{
								BackgroundColor = NSColor.Clear.CGColor,
								Opacity = 0
							};
							Control.Layer.ReplaceSublayer(_currentOverlay, overLayLayer);
							_currentOverlay = overLayLayer;
						}
					}
				}
			}
		}

		void UpdateEnabled()
		{
			var element = Element;
			if (element != null && Control != null) {
				// Disabled buttons are drawn at 40% opacity and stop taking clicks.
				if (element.IsEnabled) {
					Control.AlphaValue = 1.0f;
					Control.Enabled = true;
				} else {
					Control.AlphaValue = 0.4f;
					Control.Enabled = false;
				}
			}
		}

		void UpdateText()
		{
			var element = Element;
			if (element != null) {
				var textColor = Element.TextColor;
				// With the default text color the plain title is used; any other color builds an
				// attributed title carrying font, color and alignment, and sets it as both
				// AttributedTitle and AttributedStringValue.
				if (textColor == Color.Default) {
					Control.Title = Element.Text ?? "";
				} else {
					NSStringAttributes attributes = new NSStringAttributes();
					var title = Element.Text ?? "";
					var font = Element.Font.ToNSFont();
					var color = textColor.ToNSColor();
					NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle();
					paragraphStyle.Alignment = GetNSTextAlignment(element.HorizontalTextAlignment);
					var attributedTitle = new NSAttributedString(title, font, color, null, null, null, null, NSUnderlineStyle.None, NSUnderlineStyle.None, paragraphStyle);
					Control.AttributedTitle = attributedTitle;
					Control.AttributedStringValue = attributedTitle;
				}
			}
		}

		NSTextAlignment GetNSTextAlignment(TextAlignment textAlignment)
		{
			// Center is the result for Center and for any value not matched below.
			var alignment = NSTextAlignment.Center;

			switch (textAlignment) {
				case TextAlignment.End:
					alignment = NSTextAlignment.Right;
					break;
				case TextAlignment.Start:
					alignment = NSTextAlignment.Left;
					break;
				case TextAlignment.Center:
					alignment = NSTextAlignment.Center;
					break;
			}

			return alignment;
		}
	}


	/// <summary>
	/// NSButton subclass that defers its action until the system double-click interval has passed
	/// after a press, instead of calling it during the mouse event.
	/// </summary>
	internal class FormNSButton : NSButton
	{
		Action _action;
		NSTimer _doubleClickTimer;

		public FormNSButton(Action action) : base()
		{
			_action = action;
		}

		public override void MouseDown(NSEvent theEvent)
		{
			base.MouseDown(theEvent);

			// On the second press of a double click the pending timer is invalidated and a new one
			// started, so a double click runs the action once, one interval after the last press.
			if (theEvent.ClickCount > 1) {
				_doubleClickTimer?.Invalidate();
				OnClick();
				return;
			}

			if (theEvent.ClickCount == 1) {
				OnClick();
			}
		}
		void OnClick()
		{
			UiThreadUtil.AssertIsMainUiThread();

			// Must run on the main UI thread. The timer is also added to the main run loop in
			// Common modes, so it can fire while the run loop is in other modes, such as during
			// event tracking.
			_doubleClickTimer = NSTimer.CreateScheduledTimer(NSEvent.DoubleClickInterval, (obj) => {
		
				_action?.Invoke();
			});
			NSRunLoop.Main.AddTimer(_doubleClickTimer, NSRunLoopMode.Common);
		}
	}

}
