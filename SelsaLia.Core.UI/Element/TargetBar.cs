using SelsaLia.Core.UI.ViewModel;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    /// <summary>
    /// Bar under the pill that names the dictation target. Its content is a Grid holding
    /// targetAppNameLabel and targetXButton; the platform renderer narrows it to RenderWidth,
    /// hiding the name and the X button in micro mode.
    /// </summary>
    public partial class TargetBar : ContentView
    {
        public TargetBar(TargetBarViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }

        public TargetBarViewModel ViewModel => BindingContext as TargetBarViewModel;

        public static readonly BindableProperty RenderForWidthProperty = BindableProperty.Create(
            "RenderForWidth",
            typeof(double),
            typeof(TargetBar),
            default(double),
            BindingMode.OneWay);

        public double RenderWidth
        {
            get => (double)GetValue(RenderForWidthProperty);
            private set => SetValue(RenderForWidthProperty, value);
        }

        /// <summary>
        /// The same width again still raises the change, so the renderer lays the bar out anew
        /// each time the pill is refreshed.
        /// </summary>
        public void RenderForWidth(double width)
        {
            if (RenderWidth == width)
            {
                OnPropertyChanged(RenderForWidthProperty.PropertyName);
            }
            else
            {
                RenderWidth = width;
            }
        }
    }
}
