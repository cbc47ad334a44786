// Stand-in for Xamarin.Forms.Platform.macOS (macOS host): the renderer registry of elements and the
// event arguments of renderers, written from its callers.
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.MacOS;

// The renderers of this assembly, for the elements no other registration covers.
[assembly: ExportRenderer(typeof(Button), typeof(ButtonRenderer))]
[assembly: ExportRenderer(typeof(Label), typeof(LabelRenderer))]
[assembly: ExportRenderer(typeof(Entry), typeof(EntryRenderer))]
[assembly: ExportRenderer(typeof(Editor), typeof(EditorRenderer))]
[assembly: ExportRenderer(typeof(Frame), typeof(FrameRenderer))]
[assembly: ExportRenderer(typeof(Image), typeof(ImageRenderer))]
[assembly: ExportRenderer(typeof(Picker), typeof(PickerRenderer))]
[assembly: ExportRenderer(typeof(SearchBar), typeof(SearchBarRenderer))]
[assembly: ExportRenderer(typeof(ScrollView), typeof(ScrollViewRenderer))]
[assembly: ExportRenderer(typeof(Page), typeof(PageRenderer))]

namespace Xamarin.Forms.Platform.MacOS
{
    /// <summary>What every renderer is: an element shown by a native view.</summary>
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }
        NSView NativeView { get; }
        NSViewController ViewController { get; }
        event EventHandler<VisualElementChangedEventArgs> ElementChanged;
        void SetElement(VisualElement element);
        SizeRequest GetDesiredSize(double widthConstraint, double heightConstraint);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement)
        {
        }
    }

    /// <summary>Finds, creates and remembers the renderer of each element.</summary>
    public static class Platform
    {
        static readonly BindableProperty RendererProperty =
            BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        public static IVisualElementRenderer GetRenderer(VisualElement element) =>
            element == null ? null : (IVisualElementRenderer)element.GetValue(RendererProperty);

        /// <summary>Remembers the element's renderer; an element with a renderer takes part in measuring and layout.</summary>
        /// <summary>Detaches a disposed renderer from its element, its children's views and the element's renderer slot.</summary>
        internal static void Release(IVisualElementRenderer renderer, VisualElement element, System.ComponentModel.PropertyChangedEventHandler onPropertyChanged, ref ElementPackager packager)
        {
            element.PropertyChanged -= onPropertyChanged;
            ((IElementController)element).EffectControlProvider = null;
            packager?.Dispose();
            packager = null;
            if (GetRenderer(element) == renderer)
                SetRenderer(element, null);
        }

        public static void SetRenderer(VisualElement element, IVisualElementRenderer renderer)
        {
            element.SetValue(RendererProperty, renderer);
            element.IsPlatformEnabled = renderer != null;
        }

        /// <summary>
        /// Creates the renderer registered for the element's type (or the nearest base type's, through
        /// [assembly: ExportRenderer]), or a plain container view when none is, and gives it the element.
        /// </summary>
        public static IVisualElementRenderer CreateRenderer(VisualElement element)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element) ?? new DefaultRenderer();
            SetRenderer(element, renderer);
            renderer.SetElement(element);
            return renderer;
        }

        internal static IVisualElementRenderer GetOrCreateRenderer(VisualElement element) =>
            GetRenderer(element) ?? CreateRenderer(element);
    }

    /// <summary>The renderer of elements no renderer is registered for: a view holding its children's views.</summary>
    class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
    }

    /// <summary>
    /// Keeps a renderer's child views in step with the element's children: a renderer for each visual
    /// child, its view added to the parent's view (or handed to the given place), removed with the child.
    /// </summary>
    class ElementPackager : IDisposable
    {
        readonly VisualElement element;
        readonly Action<NSView> addView;
        readonly List<VisualElement> children = new List<VisualElement>();

        public ElementPackager(VisualElement element, Action<NSView> addView)
        {
            this.element = element;
            this.addView = addView;
            element.ChildAdded += OnChildAdded;
            element.ChildRemoved += OnChildRemoved;
            foreach (var child in ((IElementController)element).LogicalChildren)
                Add(child);
        }

        void OnChildAdded(object sender, ElementEventArgs e) => Add(e.Element);

        void OnChildRemoved(object sender, ElementEventArgs e)
        {
            if (e.Element is VisualElement child && children.Remove(child))
                Platform.GetRenderer(child)?.NativeView?.RemoveFromSuperview();
        }

        void Add(Element child)
        {
            if (child is not VisualElement visual || children.Contains(visual))
                return;
            children.Add(visual);
            var renderer = Platform.GetOrCreateRenderer(visual);
            var view = renderer.NativeView;
            if (view == null)
                return;
            view.Frame = new CGRect(visual.X, visual.Y, Math.Max(visual.Width, 0), Math.Max(visual.Height, 0));
            addView(view);
        }

        public void Dispose()
        {
            element.ChildAdded -= OnChildAdded;
            element.ChildRemoved -= OnChildRemoved;
            foreach (var child in children)
            {
                var renderer = Platform.GetRenderer(child);
                if (renderer == null)
                    continue;
                renderer.NativeView?.RemoveFromSuperview();
                renderer.Dispose();
                Platform.SetRenderer(child, null);
            }
            children.Clear();
        }
    }

    /// <summary>Keeps a native view's frame and visibility on the element's bounds and IsVisible.</summary>
    static class ElementTracker
    {
        public static bool Tracks(string propertyName) =>
            propertyName == VisualElement.XProperty.PropertyName ||
            propertyName == VisualElement.YProperty.PropertyName ||
            propertyName == VisualElement.WidthProperty.PropertyName ||
            propertyName == VisualElement.HeightProperty.PropertyName ||
            propertyName == VisualElement.IsVisibleProperty.PropertyName;

        public static void Update(VisualElement element, NSView view)
        {
            if (element == null || view == null)
                return;
            view.Hidden = !element.IsVisible;
            if (element.Width < 0 || element.Height < 0)
                return;
            var frame = new CGRect(element.X, element.Y, element.Width, element.Height);
            if (view.Frame != frame)
                view.Frame = frame;
        }
    }
}
