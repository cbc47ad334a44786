/*
 * Header view that moves its window when the user drags inside it.
 */
using AppKit;
using SelsaLia.Contracts;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.UI;

namespace SelsaLia.macOS.UI.Controls
{
    public class WindowHeaderView : NSView
    {
        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            base.MouseUp(theEvent);
        }

        public override void MouseDragged(NSEvent theEvent)
        {
            base.MouseDragged(theEvent);
            // PerformWindowDrag hands the drag to the window system, which then moves the window
            // along with the pointer.
            Window.PerformWindowDrag(theEvent);
        }
    }
}
