// Stand-in for Xamarin.Forms.Platform.macOS (macOS host): the base of the view renderers, written
// from its callers.
using System;
using System.ComponentModel;
using AppKit;

namespace Xamarin.Forms.Platform.MacOS
{
    /// <summary>
    /// A renderer that is itself the element's native view. It follows the element's bounds,
    /// visibility and background colour, holds its children's views, and attaches the element's
    /// platform effects to itself.
    /// </summary>
    public class VisualElementRenderer<TElement> : NSView, IVisualElementRenderer, IEffectControlProvider
        where TElement : VisualElement
    {
        ElementPackager packager;

        public VisualElementRenderer()
        {
            WantsLayer = true;
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public NSView NativeView => this;

        public virtual NSViewController ViewController => null;

        /// <summary>Element coordinates run top-down, as Xamarin.Forms lays them out.</summary>
        public override bool IsFlipped => true;

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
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
                ElementTracker.Update(element, NativeView);
                packager = new ElementPackager(element, AddSubview);
            }

            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));

            // Effects attach once the renderer has made its native control.
            if (element != null)
                ((IElementController)element).EffectControlProvider = this;
        }

        public virtual SizeRequest GetDesiredSize(double widthConstraint, double heightConstraint) =>
            NativeView.GetSizeRequest(widthConstraint, heightConstraint);

        /// <summary>Paints the new element's background colour and raises ElementChanged.</summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            if (e.NewElement != null)
                SetBackgroundColor(e.NewElement.BackgroundColor);
            ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(e.OldElement, e.NewElement));
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
                SetBackgroundColor(Element.BackgroundColor);
            else if (ElementTracker.Tracks(e.PropertyName))
                ElementTracker.Update(Element, NativeView);
        }

        /// <summary>Paints the view's layer in the colour; the default colour leaves it clear.</summary>
        protected virtual void SetBackgroundColor(Color color)
        {
            if (Layer == null)
                return;
            Layer.BackgroundColor = color == Color.Default ? null : color.ToCGColor();
        }

        /// <summary>The view effects work on: the renderer itself here, the native control in ViewRenderer.</summary>
        internal virtual NSView EffectControl => NativeView;

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(NativeView);
                platformEffect.SetControl(EffectControl);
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
