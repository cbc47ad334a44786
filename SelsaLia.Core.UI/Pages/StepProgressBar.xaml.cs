/*
 * Draws step progress as a row of dots with SkiaSharp: one dot for each step from 0 through
 * TotalSteps. Dots up to CurrentStep are filled blue and the rest are outlined in gray. Changing
 * either bindable property invalidates the canvas so the paint handler runs again, and that
 * handler also sets the control's width.
 */
using SkiaSharp.Views.Forms;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StepProgressBar : ContentView
    {

        /// <summary>
        /// With both defaults at 0, the loop draws a single dot and fills it, since 0 &lt;= 0.
        /// </summary>
        public static readonly BindableProperty CurrentStepProperty =
        BindableProperty.Create("CurrentStep", typeof(int), typeof(StepProgressBar), 0);

        public static readonly BindableProperty TotalStepsProperty =
            BindableProperty.Create("TotalSteps", typeof(int), typeof(StepProgressBar), 0);

        public int CurrentStep
        {
            get { return (int)GetValue(CurrentStepProperty); }
            set { SetValue(CurrentStepProperty, value); }
        }

        public int TotalSteps
        {
            get { return (int)GetValue(TotalStepsProperty); }
            set { SetValue(TotalStepsProperty, value); }
        }

        /// <summary>
        /// Replaces the content loaded from XAML as the only child of this view.
        /// </summary>
        private readonly SKCanvasView canvasView;

        public StepProgressBar()
        {
            InitializeComponent();
            canvasView = new SKCanvasView();
            canvasView.PaintSurface += OnCanvasViewPaintSurface;
            Content = canvasView;
        }
        /// <summary>
        /// Only the two step properties trigger a repaint; other property changes pass through to
        /// the base class.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName.Equals(CurrentStepProperty.PropertyName) || propertyName.Equals(TotalStepsProperty.PropertyName))
            {
                canvasView.InvalidateSurface();
            }
        }

        private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            // Radius and vertical center are both circleSize / 2, which is 3 with integer
            // division.
            int circleSize = 6;

            SkiaSharp.SKImageInfo info = args.Info;
            SkiaSharp.SKCanvas canvas = args.Surface.Canvas;
            canvas.Clear();

            // Each dot is 6 wide with a 7 gap; e.g. 5 steps draws 6 dots: 6*6 + 5*7 = 71.
            WidthRequest = (TotalSteps + 1) * circleSize + TotalSteps * 7;

            var colorButtonSKPaint = new SkiaSharp.SKPaint
            {
                Style = SkiaSharp.SKPaintStyle.Fill,
                Color = Color.FromHex("#0962ac").ToSKColor()
            };

            var colorGraySKPaint = new SkiaSharp.SKPaint
            {
                Style = SkiaSharp.SKPaintStyle.Stroke,
                Color = Color.Gray.ToSKColor(),
                StrokeWidth = 1
            };

            // Runs TotalSteps + 1 times, so 5 steps give dots at indexes 0 to 5.
            for (int i = 0; i <= TotalSteps; i++)
            {
                if (i <= CurrentStep)
                {
                    // The center x is 3 + 13 * i; for example, i = 2 gives 29. A dot is filled
                    // when i <= CurrentStep, so CurrentStep 0 fills the first dot, and any value
                    // at or above TotalSteps fills them all.
                    canvas.DrawCircle(circleSize / 2 + 7 * i + circleSize * i, circleSize / 2, circleSize / 2, colorButtonSKPaint);
                }
                else
                {
                    canvas.DrawCircle(circleSize / 2 + 7 * i + circleSize * i, circleSize / 2, circleSize / 2, colorGraySKPaint);
                }
            }
        }
    }
}
