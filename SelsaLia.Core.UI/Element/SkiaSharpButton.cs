using System.Windows.Input;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    /// <summary>
    /// Icon button drawn with Skia. The platform renderer runs Command on a click and, while
    /// BoldOnMouseOver is true, doubles StrokeWidth when the pointer enters and halves it when it
    /// leaves.
    /// </summary>
    public class SkiaSharpButton : SKCanvasView
    {
        public enum Icon
        {
            None,
            Delete
        }

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command),
            typeof(ICommand),
            typeof(SkiaSharpButton),
            default(ICommand),
            BindingMode.OneWay);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
            nameof(CommandParameter),
            typeof(object),
            typeof(SkiaSharpButton),
            default(object),
            BindingMode.OneWay);

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public static readonly BindableProperty BoldOnMouseOverProperty = BindableProperty.Create(
            nameof(BoldOnMouseOver),
            typeof(bool),
            typeof(SkiaSharpButton),
            false,
            BindingMode.OneWay);

        public bool BoldOnMouseOver
        {
            get => (bool)GetValue(BoldOnMouseOverProperty);
            set => SetValue(BoldOnMouseOverProperty, value);
        }

        /// <summary>
        /// The renderer redraws the button when this changes.
        /// </summary>
        public static readonly BindableProperty IconTypeProperty = BindableProperty.Create(
            nameof(IconType),
            typeof(Icon),
            typeof(SkiaSharpButton),
            Icon.None,
            BindingMode.OneWay);

        public Icon IconType
        {
            get => (Icon)GetValue(IconTypeProperty);
            set => SetValue(IconTypeProperty, value);
        }

        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(
            nameof(StrokeWidth),
            typeof(float),
            typeof(SkiaSharpButton),
            2f,
            BindingMode.OneWay);

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        /// <summary>
        /// Delete draws an X across the surface, kept a stroke width in from every edge so the
        /// round caps are not cut off; None draws nothing.
        /// </summary>
        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            SKImageInfo info = e.Info;
            SKCanvas canvas = e.Surface.Canvas;

            canvas.Clear();

            if (IconType == Icon.Delete)
            {
                var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = Color.Gray.ToSKColor(),
                    StrokeWidth = StrokeWidth,
                    StrokeCap = SKStrokeCap.Round,
                    IsAntialias = true
                };

                float inset = StrokeWidth;
                canvas.DrawLine(inset, inset, info.Width - inset, info.Height - inset, paint);
                canvas.DrawLine(info.Width - inset, inset, inset, info.Height - inset, paint);
            }
        }
    }
}
