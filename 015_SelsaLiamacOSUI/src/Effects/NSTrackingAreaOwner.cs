/*
 * A responder that can own an NSTrackingArea and forwards its mouse callbacks as .NET events.
 * Entering raises RaiseMouseEntered and moving raises RaiseMouseMoved, each carrying the NSEvent.
 * Exiting raises RaiseMouseExited, and a mouse press or release raises it too, so subscribers see
 * a click as an exit.
 */
using System;
using WelreVan.Common;
using AppKit;

namespace SelsaLia.macOS.UI.Effects
{
    public class NSTrackingAreaOwner : NSResponder
    {
        public event EventHandler<EventArgs<NSEvent>> RaiseMouseEntered;
        public override void MouseEntered(NSEvent theEvent)
        {
            RaiseMouseEntered?.Invoke(this, new EventArgs<NSEvent>(theEvent));
        }

        /// <summary>
        /// Declared as a plain EventHandler, so subscribers receive the args typed as EventArgs and
        /// must cast them to read the NSEvent.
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
    }
}
