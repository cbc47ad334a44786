/*
 * Image view that reports the pointer entering and leaving it through OnMouseEntered and
 * OnMouseExited. AppKit calls UpdateTrackingAreas when the view's geometry changes, and each call
 * replaces the tracking area with one covering the current bounds.
 */
using System;
using System.Reflection;
using AppKit;
using CoreGraphics;
using log4net;

namespace SelsaLia.macOS.UI.Controls
{
    public class ValidationImageView : NSImageView
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        
        public ValidationImageView(CGRect rect) : base(rect) { }
        public event EventHandler OnMouseEntered;

        private NSTrackingArea _trackingArea;
        
        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);
            OnMouseEntered?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler OnMouseExited;
        
        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            OnMouseExited?.Invoke(this, EventArgs.Empty);
        }

        public override void UpdateTrackingAreas()
        {
            Log.Info("Validation image view updating tracking areas");
            base.UpdateTrackingAreas();
            // The old area is removed first, so only one area, matching the latest bounds, stays
            // registered.
            if (_trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
            }
            // ActiveAlways delivers enter and exit events even when the application is not active.
            var options = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways;

            _trackingArea = new NSTrackingArea(Bounds, options, this, null);
            AddTrackingArea(_trackingArea);
            Log.Info($"Validation image view tracking area rect => {Bounds}");
        }
    }
}
