// Stand-in for Xamarin.Forms.Platform.macOS (macOS host): the renderer of pages, written from its callers.
using System;
using System.ComponentModel;
using AppKit;
using CoreGraphics;

namespace Xamarin.Forms.Platform.MacOS
{
    /// <summary>
    /// A page as a view controller. Its view lays the page out at the view's size, holds the views of
    /// the page's content, and tells the page it appears while the view is in a window.
    /// </summary>
    public class PageRenderer : NSViewController, IVisualElementRenderer, IEffectControlProvider
    {
        ElementPackager packager;

        public PageRenderer()
        {
        }

        public VisualElement Element { get; private set; }

        public NSView NativeView => View;

        public NSViewController ViewController => this;

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        public override void LoadView()
        {
            View = new PageView(this);
        }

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
                packager = new ElementPackager(element, NativeView.AddSubview);
                UpdateBackgroundColor();
                LayoutPage();
            }

            OnElementChanged(new VisualElementChangedEventArgs(oldElement, element));

            if (element != null)
                ((IElementController)element).EffectControlProvider = this;
        }

        protected virtual void OnElementChanged(VisualElementChangedEventArgs e) => ElementChanged?.Invoke(this, e);

        void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
                UpdateBackgroundColor();
        }

        void UpdateBackgroundColor()
        {
            var color = Element.BackgroundColor;
            NativeView.Layer.BackgroundColor = color == Color.Default ? null : color.ToCGColor();
        }

        /// <summary>Lays the page out to fill its view.</summary>
        void LayoutPage()
        {
            var size = NativeView.Bounds.Size;
            if (Element != null && size.Width > 0 && size.Height > 0)
                Element.Layout(new Rectangle(0, 0, size.Width, size.Height));
        }

        void MovedToWindow(NSWindow window)
        {
            if (Element is not Page page)
                return;
            if (window != null)
                page.SendAppearing();
            else
                page.SendDisappearing();
        }

        public SizeRequest GetDesiredSize(double widthConstraint, double heightConstraint) =>
            NativeView.GetSizeRequest(widthConstraint, heightConstraint);

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(NativeView);
                platformEffect.SetControl(NativeView);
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

        /// <summary>The page's view: top-down coordinates, the page laid out at its size.</summary>
        class PageView : NSView
        {
            readonly PageRenderer renderer;

            public PageView(PageRenderer renderer)
            {
                this.renderer = renderer;
                WantsLayer = true;
            }

            public override bool IsFlipped => true;

            public override void SetFrameSize(CGSize newSize)
            {
                base.SetFrameSize(newSize);
                renderer.LayoutPage();
            }

            public override void ViewDidMoveToWindow()
            {
                base.ViewDidMoveToWindow();
                renderer.MovedToWindow(Window);
            }
        }
    }
}
