/*
 * Renders ClickArea elements as a borderless ClickAreaButton with a clear background, and forwards
 * its activation to the element as a Forms click. OnElementChanged creates the native button once
 * and then applies text, font, border and drag settings. OnElementPropertyChanged reapplies only
 * the group the change touches, and Dispose detaches the activation handler.
 */
using System.ComponentModel;

using AppKit;
using Foundation;
using SelsaLia.Core.UI.Element;
using Xamarin.Forms.Platform.MacOS;
using Button = Xamarin.Forms.Button;
using SelsaLia.macOS.UI.Controls;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.ClickArea), typeof(SelsaLia.macOS.UI.Renderers.ClickAreaRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
	public class ClickAreaRenderer : ViewRenderer<ClickArea, ClickAreaButton>
	{
		/// <summary>
		/// Unhooks the handler attached in OnElementChanged, so the native button no longer calls
		/// into this renderer.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (Control != null)
			{
				Control.Activated -= OnButtonActivated;
			}

			base.Dispose(disposing);
		}

		protected override void OnElementChanged(Xamarin.Forms.Platform.MacOS.ElementChangedEventArgs<ClickArea> e)
		{
			base.OnElementChanged(e);

			if (e.NewElement != null)
			{
				// The native button is built only once; a replacement element reuses it, and only
				// the Update calls below run again.
				if (Control == null)
				{
					var clickAreaButton = new ClickAreaButton(e.NewElement);

					clickAreaButton.SetButtonType(NSButtonType.MomentaryPushIn);

					SetNativeControl(clickAreaButton);
					Control.Activated += OnButtonActivated;
					Control.Cell.BackgroundColor = NSColor.Clear;
					Control.Bordered = false;	
			    }

			    UpdateText();
			    UpdateFont();
				UpdateBorder();
				UpdateDraggable();
			}
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			// Each branch returns after its update, so one property change runs exactly one update
			// group.
			if (e.PropertyName == Button.TextProperty.PropertyName ||
			    e.PropertyName == Button.TextColorProperty.PropertyName)
			{
				UpdateText();
				return;
			}

			if (e.PropertyName == Button.FontProperty.PropertyName)
			{
				UpdateFont();
				return;
			}

			if (e.PropertyName == Button.BorderWidthProperty.PropertyName || e.PropertyName == Button.CornerRadiusProperty.PropertyName || e.PropertyName == Button.BorderColorProperty.PropertyName)
			{
				UpdateBorder();
				return;
			}

			if (e.PropertyName == Xamarin.Forms.VisualElement.BackgroundColorProperty.PropertyName)
			{
				UpdateBackgroundVisibility();
				return;
			}

			if (e.PropertyName == ClickArea.CanDragWindowProperty.PropertyName)
			{
				UpdateDraggable();
				return;
			}
		}

		/// <summary>
		/// Forwards a native activation as the element's Clicked event; nothing is sent when
		/// Element is null.
		/// </summary>
		void OnButtonActivated(object sender, System.EventArgs eventArgs)
		{
			((Xamarin.Forms.IButtonController)Element)?.SendClicked();
		}

		void UpdateDraggable()
		{
			Control.Draggable = Element.CanDragWindow;
		}

		/// <summary>
		/// Keeps the clear background set at creation while the element's color is Default.
		/// </summary>
		void UpdateBackgroundVisibility()
		{
			ClickArea clickArea = Element;
			if (clickArea.BackgroundColor != Xamarin.Forms.Color.Default)
			{
				Control.Cell.BackgroundColor = clickArea.BackgroundColor.ToNSColor();
			}
		}

		/// <summary>
		/// Border color is applied only when set, but width and radius always overwrite the layer;
		/// the method ends by refreshing the background.
		/// </summary>
		void UpdateBorder()
		{
			ClickAreaButton button = Control;
			ClickArea clickArea = Element;
			if (clickArea.BorderColor != Xamarin.Forms.Color.Default)
			{
				button.Layer.BorderColor = clickArea.BorderColor.ToCGColor();
			}

			button.Layer.BorderWidth = (float)clickArea.BorderWidth;
			button.Layer.CornerRadius = (float)clickArea.CornerRadius;

			UpdateBackgroundVisibility();
		}

		void UpdateFont()
		{
			ClickAreaButton button = Control;
			ClickArea clickArea = Element;

			button.Font = clickArea.Font.ToNSFont();
		}

		/// <summary>
		/// With the default text color a plain title is used; otherwise a centered attributed title
		/// in the element's font and color replaces it. Null text becomes empty.
		/// </summary>
		void UpdateText()
		{
			ClickAreaButton button = Control;
			ClickArea clickArea = Element;
			Xamarin.Forms.Color textColor = clickArea.TextColor;
			if (textColor == Xamarin.Forms.Color.Default)
			{
				button.Title = clickArea.Text ?? "";
				return;
			}

			string text = clickArea.Text ?? "";

			NSFont font = clickArea.Font.ToNSFont();

			NSColor color = textColor.ToNSColor();
			NSUnderlineStyle underline = NSUnderlineStyle.None;
			NSUnderlineStyle strikethrough = NSUnderlineStyle.None;
			NSParagraphStyle paragraph = new NSMutableParagraphStyle { Alignment = NSTextAlignment.Center };
			NSAttributedString attr = new NSAttributedString(text, font, color, null, null, null, null,
					  underline, strikethrough, paragraph, 0f, null, null, false, null, NSLigatureType.Default,
					  0f, 0f, 0f, 0f, null, null, 0, null, null, false, NSTextLayoutOrientation.Horizontal,
					  null, NSSpellingState.None);

			button.AttributedTitle = attr;
		}
	}
}
