// Stand-in for Xamarin.Forms.Platform.macOS (macOS host): the renderer of scroll views, written from its callers.
using System;
using System.ComponentModel;
using AppKit;

namespace Xamarin.Forms.Platform.MacOS
{
    /// <summary>A ScrollView as an NSScrollView whose document view is its content's view.</summary>
    public class ScrollViewRenderer : NSScrollView, IVisualElementRenderer, IEffectControlProvider
    {
        ElementPackager packager;

        public ScrollViewRenderer()
        {
            WantsLayer = true;
            // This stub always sets up a vertical scroller and ignores Orientation and ScrollTo
            // requests; Xamarin.Forms follows both.
            HasVerticalScroller = true;
            AutohidesScrollers = true;
        }

        public VisualElement Element { get; private set; }

        public NSView NativeView => this;

        public NSViewController ViewController => null;

        public override bool IsFlipped => true;

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement == element)
                return;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
                ((IElementController)oldElement).EffectControlProvider = null;
                packager?.Dispose();
                packager = null;
            }

            Element = element;

            if (element != null)
            {
                if (Platform.GetRenderer(element) != this)
                    Platform.SetRenderer(element, this);
                element.PropertyChanged += OnElementPropertyChanged;
                ElementTracker.Update(element, this);
                packager = new ElementPackager(element, view => DocumentView = view);
            }

            OnElementChanged(new VisualElementChangedEventArgs(oldElement, element));

            if (element != null)
                ((IElementController)element).EffectControlProvider = this;
        }

        protected virtual void OnElementChanged(VisualElementChangedEventArgs e) => ElementChanged?.Invoke(this, e);

        void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ElementTracker.Tracks(e.PropertyName))
                ElementTracker.Update(Element, this);
        }

        public SizeRequest GetDesiredSize(double widthConstraint, double heightConstraint) =>
            this.GetSizeRequest(widthConstraint, heightConstraint);

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(this);
                platformEffect.SetControl(this);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Platform.Release(this, Element, OnElementPropertyChanged, ref packager);
                Element = null;
            }
            base.Dispose(disposing);
        }
    }
}
