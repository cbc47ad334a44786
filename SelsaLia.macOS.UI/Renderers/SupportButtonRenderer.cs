/*
 * Renders SupportButton as a macOS help-style push button with an empty title. The native button
 * is built once, for the first non-null element, and before the base runs, so the base sees an
 * existing control. A click runs the element's Command.
 */
using System;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.UI.Renderers;
using AppKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using ObjCRuntime;
using System.Drawing;
using Rectangle = CoreGraphics.CGRect;

using Size = CoreGraphics.CGSize;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.SupportButton), typeof(SelsaLia.macOS.UI.Renderers.SupportButtonRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class SupportButtonRenderer : ViewRenderer<SupportButton, NSButton>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<SupportButton> e)
        {
            if (e.NewElement != null)
            {
                // An existing control is kept when the element changes.
                if (this.Control == null)
                {
                    var nsButton = new NSButton();
                    nsButton.SetButtonType(NSButtonType.MomentaryPushIn);
                    nsButton.BezelStyle = NSBezelStyle.HelpButton;
                    nsButton.Bordered = true;
                    nsButton.AutoresizesSubviews = true;
                    nsButton.Title = "";
                    nsButton.Activated += OnButtonActivated;
                    SetNativeControl(nsButton);
                }
            }

            base.OnElementChanged(e);
        }

        void OnButtonActivated(object sender, EventArgs args)
        {
            var supportButton = this.Element;
            if (supportButton != null)
            {
                // The command receives a null parameter, and CanExecute is not checked first.
                supportButton.Command?.Execute(null);
            }
        }
    }
}
