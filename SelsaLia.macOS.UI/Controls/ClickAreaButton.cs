/*
 * Button that turns one mouse press into either a click or, when Draggable is set, a window drag
 * whose progress it reports to the ClickArea element. MouseDown resets the drag totals and records
 * the window frame. Each MouseDragged adds the event deltas and reports the resulting frame.
 * MouseUp ends the gesture with RaiseMouseUp after a drag, or with PerformClick otherwise.
 */
using AppKit;
using CoreGraphics;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.Lib.UI;

namespace SelsaLia.macOS.UI.Controls
{
    public class ClickAreaButton : NSButton
    {
        private bool mouseIsDown;
        private bool isDragging;
        private CGRect preDragFrame;
        private float totalDeltaX;
        private float totalDeltaY;

        public bool Draggable { get; set; }

        public ClickAreaButton(ClickArea element)
        {
            _element = element;
        }

        public override bool AcceptsFirstResponder()
        {
            return true;
        }

        public override void MouseDown(NSEvent theEvent)
        {
            mouseIsDown = true;
            totalDeltaX = 0;
            totalDeltaY = 0;
            _element.RaiseMouseDown();
            preDragFrame = theEvent.Window.Frame;
        }

        public override void MouseDragged(NSEvent theEvent)
        {
            if (!Draggable)
            {
                return;
            }
            // The system window drag is started only on the first drag event of each press.
            if (!isDragging)
            {
                isDragging = true;
                Window.PerformWindowDrag(theEvent);
            }
            totalDeltaX += (float) theEvent.DeltaX;
            totalDeltaY += (float) theEvent.DeltaY;
            // X adds the summed DeltaX while Y subtracts the summed DeltaY: from a frame at (100,
            // 500), two drags of (5, 3) report (110, 494). The screen frame is sent as empty when
            // the window has no screen.
            var newFrame = new CGRect(
                preDragFrame.X + totalDeltaX,
                preDragFrame.Y - totalDeltaY,
                preDragFrame.Width,
                preDragFrame.Height
                );
            _element.RaiseMouseDragged(new WindowMovedEventArgs
            {
                WindowPosition = new MacFrame(newFrame),
                ScreenDimensions = new MacFrame(Window.Screen?.Frame ?? CGRect.Empty)
            });
        }

        public override void MouseUp(NSEvent theEvent)
        {
            // A mouse-up with no matching mouse-down on this button is ignored.
            if (!mouseIsDown)
            {
                return;
            }

            mouseIsDown = false;

            if (isDragging)
            {
                _element.RaiseMouseUp();
            }
            else
            {
                PerformClick(this);
            }
            isDragging = false;
        }

        private readonly ClickArea _element;
    }
}
