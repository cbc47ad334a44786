// Stand-in for Xamarin.Forms.Platform.macOS (macOS host): the renderers of views that show a native
// control, written from their callers.
using System.ComponentModel;
using AppKit;
using CoreGraphics;

namespace Xamarin.Forms.Platform.MacOS
{
    /// <summary>A view renderer without a control of its own: it holds the views of the element's children.</summary>
    public class ViewRenderer : ViewRenderer<View, NSView>
    {
    }

    /// <summary>
    /// A renderer whose element is shown by a native control: the control fills the renderer, follows
    /// IsEnabled, measures the element, and is what the element's effects work on.
    /// </summary>
    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View
        where TNativeView : NSView
    {
        public TNativeView Control { get; private set; }

        internal override NSView EffectControl => (NSView)Control ?? this;

        /// <summary>Makes the control the element's native control, above the child views it covers, sized to the renderer.</summary>
        protected void SetNativeControl(TNativeView control)
        {
            Control?.RemoveFromSuperview();
            Control = control;
            if (control == null)
                return;
            control.Frame = new CGRect(CGPoint.Empty, Bounds.Size);
            control.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
            AddSubview(control);
            if (Element != null)
            {
                UpdateIsEnabled();
                SetBackgroundColor(Element.BackgroundColor);
            }
        }

        public override SizeRequest GetDesiredSize(double widthConstraint, double heightConstraint) =>
            Control == null ? base.GetDesiredSize(widthConstraint, heightConstraint) : Control.GetSizeRequest(widthConstraint, heightConstraint);

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
                UpdateIsEnabled();
        }

        void UpdateIsEnabled()
        {
            if (Control is NSControl control && Element != null)
                control.Enabled = Element.IsEnabled;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Control != null)
            {
                Control.RemoveFromSuperview();
                Control.Dispose();
                Control = null;
            }
            base.Dispose(disposing);
        }
    }
}
