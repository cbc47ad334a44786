/*
 * A search field cell registered with the Objective-C runtime as CustomSearchFieldCell. Both
 * drawing overrides only call the base, so it draws like a standard NSSearchFieldCell.
 */
using Foundation;
using AppKit;
using CoreGraphics;

namespace SelsaLia.macOS.UI.Renderers
{
    [Register("CustomSearchFieldCell")]
    public class CustomSearchFieldCell : NSSearchFieldCell
    {
        public override void DrawFocusRing(CGRect cellFrameMask, NSView inControlView)
        {
            base.DrawFocusRing(cellFrameMask, inControlView);
        }

        public override void DrawWithFrame(CGRect cellFrame, NSView inView)
        {
            base.DrawWithFrame(cellFrame, inView);
        }
    }
}
