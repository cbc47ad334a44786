/*
 * Makes a HyperLinkLabel act like a link on hover. A tracking area over the label reports mouse
 * enter and exit to an NSTrackingAreaOwner, which raises events. Entering sets the pointing-hand
 * cursor and underlines the whole text; exiting restores the arrow cursor and strips the
 * underline. OnElementChanged must create the owner before any size change, because each size
 * change rebuilds the tracking area around that owner.
 */
using System;
using AppKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.UI.Effects;
using SelsaLia.macOS.UI.Renderers;
using Rectangle = CoreGraphics.CGRect;
using Foundation;
using CoreGraphics;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.HyperLinkLabel), typeof(SelsaLia.macOS.UI.Renderers.HyperLinkLabelRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
	public class HyperLinkLabelRenderer : LabelRenderer
	{
		/// <summary>
		/// Created for each new element and passed as the owner of every tracking area built for
		/// it.
		/// </summary>
		NSTrackingAreaOwner _nsTrackingAreaOwner;
		/// <summary>
		/// The current area is kept so it can be removed before a replacement is added; otherwise
		/// areas with old sizes would pile up.
		/// </summary>
		NSTrackingArea _nsTrackingArea;
		protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement != null)
			{
				this._nsTrackingAreaOwner = new NSTrackingAreaOwner();
				this._nsTrackingAreaOwner.RaiseMouseEntered += this._nsTrackingAreaOwner_RaiseMouseEntered;
				this._nsTrackingAreaOwner.RaiseMouseExited += this._nsTrackingAreaOwner_RaiseMouseExited;
				e.NewElement.SizeChanged += NewElement_SizeChanged;
			}
		}

		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
		}

		private void NewElement_SizeChanged(object sender, EventArgs e)
		{
			if (this.Element.Width > 0 && this.Element.Height > 0)
			{
				if (this._nsTrackingArea != null)
				{
					Control.RemoveTrackingArea(this._nsTrackingArea);
				}
				// The rectangle follows the element's size, for example 120 by 20 gives (0, 0,
				// 120, 20); ActiveAlways reports hovering even when the window is not key.
				this._nsTrackingArea = new NSTrackingArea(new Rectangle(0, 0, this.Element.Width, this.Element.Height), NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited, this._nsTrackingAreaOwner, null);
				Control.AddTrackingArea(this._nsTrackingArea);
			}
		}

		private void _nsTrackingAreaOwner_RaiseMouseExited(object sender, EventArgs e)
		{
			NSCursor.ArrowCursor.Set();
			// Only the underline is removed; the other attributes the label had are kept.
			NSMutableAttributedString plainString = new NSMutableAttributedString(Control.AttributedStringValue);
			plainString.RemoveAttribute(NSStringAttributeKey.UnderlineStyle, new NSRange(0, plainString.Length));
			Control.AttributedStringValue = plainString;
		}

		private void _nsTrackingAreaOwner_RaiseMouseEntered(object sender, EventArgs e)
		{
			NSCursor.PointingHandCursor.Set();
			// A copy of the current attributed text is used, so its other attributes stay; the
			// range covers the whole string.
			NSMutableAttributedString underlinedString = new NSMutableAttributedString(Control.AttributedStringValue);
			// A value of 1 is the single-line underline style.
			underlinedString.AddAttribute(NSStringAttributeKey.UnderlineStyle, new NSNumber(1), new NSRange(0, underlinedString.Length));
			Control.AttributedStringValue = underlinedString;
		}
	}
}
