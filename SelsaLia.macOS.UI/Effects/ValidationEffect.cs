/*
 * Marks a native control as invalid when the shared ValidationEffect is also attached to its Forms
 * element. The container gets a colored 1.5-point border and an error or warning icon near its
 * right edge, and hovering the icon shows the validation message in a popover. Entries rebuild the
 * icon on every focus change. OnDetached removes the icon, closes the popover and clears the
 * border.
 */
using AppKit;
using CoreGraphics;
using System;
using System.Linq;
using SelsaLia.Core.UI.Validations;
using SelsaLia.macOS.UI.Controls;
using SelsaLia.macOS.UI.Effects;
using log4net;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;


[assembly: ExportEffect(typeof(SelsaLia.macOS.UI.Effects.ValidationEffect), "ValidationEffect")]

namespace SelsaLia.macOS.UI.Effects
{
    public class ValidationEffect : PlatformEffect
    {
        private ValidationImageView _nsImageView;
        private SelsaLia.Core.UI.Validations.ValidationEffect _effect;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private NSPopover _popover = new NSPopover();

        protected override void OnAttached()
        {
            // The shared effect supplies Type, ValidationMessage and AdditionalRightMargin;
            // without it nothing is drawn or subscribed.
            _effect = (SelsaLia.Core.UI.Validations.ValidationEffect)Element.Effects.FirstOrDefault(x => x is SelsaLia.Core.UI.Validations.ValidationEffect);

            if (_effect != null)
            {
                AddValidationImage(_effect);

                if (Element is Xamarin.Forms.Entry)
                {
                    var entry = Element as Xamarin.Forms.Entry;
                    entry.Focused += Entry_Focused;
                    entry.Unfocused += Entry_Unfocused;
                }

                Container.WantsLayer = true;
                // Error type gets one border color; every other type gets the warning color.
                Container.Layer.BorderColor = _effect.Type == ValidationType.Error ? Color.FromHex("B01C38").ToCGColor() : Color.FromHex("F0BD8A").ToCGColor();
                Container.Layer.BorderWidth = 1.5f;
                Container.NeedsDisplay = true;
            }
        }

        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            // The old icon is removed before a new one is added, so the container keeps a single
            // icon.
            _nsImageView?.RemoveFromSuperview();
            AddValidationImage(_effect);

        }
        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            _nsImageView?.RemoveFromSuperview();
            AddValidationImage(_effect);
        }

        /// <summary>
        /// Vertical origin for the 12-point icon: container height minus the icon size minus 5, so
        /// a 30-point frame gives 13.
        /// </summary>
        private float GetHeight()
        {
            return (float)this.Container.Frame.Height - 12 - 5;
        }
        protected override void OnDetached()
        {
            if (_nsImageView != null)
                _nsImageView.RemoveFromSuperview();

            if (Element is Xamarin.Forms.Entry)
            {
                var entry = Element as Xamarin.Forms.Entry;
                entry.Focused -= Entry_Focused;
                entry.Unfocused -= Entry_Unfocused;
            }
            _popover.Close();
            Container.WantsLayer = true;
            Container.Layer.BorderColor = Color.Transparent.ToCGColor();
            Container.Layer.BorderWidth = 0;
        }

        private void AddValidationImage(SelsaLia.Core.UI.Validations.ValidationEffect effect)
        {
            // X is width minus 18 minus the extra margin, so a 200-point container with no margin
            // places the 12-point icon at 182–194, 6 points inside the right edge.
            _nsImageView = new ValidationImageView(new CGRect((nfloat)Container.Frame.Width - 18 - (nfloat)effect.AdditionalRightMargin, (nfloat)GetHeight(), (nfloat)12, (nfloat)12));
            _nsImageView.Image = new NSImage(effect.Type == ValidationType.Error ? "ValidationError.png" : "ValidationWarning.png");
            _nsImageView.ImageFrameStyle = NSImageFrameStyle.None;
            _nsImageView.ImageScaling = NSImageScale.ProportionallyUpOrDown;
            _nsImageView.OnMouseEntered += (sender, e) =>
            {
                Log.Info("Validation image view mouse entered event listener fired");
                _popover.Show(this._nsImageView.Bounds, this._nsImageView, NSRectEdge.MaxYEdge, effect.ValidationMessage, effect.Type == ValidationType.Error ? NSColor.FromRgb(176, 28, 56) : NSColor.FromRgb(237, 110, 0),
                                NSColor.White, NSColor.FromRgb(192, 192, 192), NSFont.SystemFontOfSize(NSFont.SystemFontSize), float.MaxValue, false);
            };
            _nsImageView.OnMouseExited += (sender, e) =>
            {
                Log.Info("Validation image view mouse exited event listener fired");
                _popover.Close();

            };
            // Above with a null relative view places the icon over all existing subviews.
            Container.AddSubview(_nsImageView, NSWindowOrderingMode.Above, null);
            Log.Info("Validation image view added");
        }
    }
}
