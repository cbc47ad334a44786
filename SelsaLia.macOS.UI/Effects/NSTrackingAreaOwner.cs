/*
 * Responder that turns mouse-tracking callbacks into .NET events for subscribers. Entering raises
 * RaiseMouseEntered, and moving raises RaiseMouseMoved. Exiting, pressing and releasing the mouse
 * each raise RaiseMouseExited, so any hover state is cleared on a press or release.
 */
using System;
using AppKit;
using WelreVan.Common;

namespace SelsaLia.macOS.UI.Effects
{
    public class NSTrackingAreaOwner : NSResponder
    {
        #region Events

        public event EventHandler<EventArgs<NSEvent>> RaiseMouseEntered;

        public override void MouseEntered(NSEvent theEvent)
        {
            RaiseMouseEntered?.Invoke(this, new EventArgs<NSEvent>(theEvent));
        }

        /// <summary>
        /// Declared as a plain EventHandler, so subscribers reach the NSEvent only by casting the
        /// args to EventArgs&lt;NSEvent&gt;.
        /// </summary>
        public event EventHandler RaiseMouseExited;

        public override void MouseExited(NSEvent theEvent)
        {
            RaiseMouseExited?.Invoke(this, new EventArgs<NSEvent>(theEvent));
        }

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
            RaiseMouseExited?.Invoke(this, new EventArgs<NSEvent>(theEvent));
        }

        public override void MouseUp(NSEvent theEvent)
        {
            base.MouseUp(theEvent);
            RaiseMouseExited?.Invoke(this, new EventArgs<NSEvent>(theEvent));
        }

        public event EventHandler<EventArgs<NSEvent>> RaiseMouseMoved;

        public override void MouseMoved(NSEvent theEvent)
        {
            base.MouseMoved(theEvent);
            RaiseMouseMoved?.Invoke(this, new EventArgs<NSEvent>(theEvent));
        }

        #endregion
    }
}
