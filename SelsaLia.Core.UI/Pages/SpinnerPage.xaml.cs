/*
 * Sizes a spinner page to fit its message, measured in a 13-point bold system font, plus 25
 * horizontal and 55 vertical units of padding.
 */
using SelsaLia.Core.UI.Layouts;
using SelsaLia.Core.UI.ViewModel;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SpinnerPage : Xamarin.Forms.ContentPage
	{
        SpinnerViewModel ViewModel => BindingContext as SpinnerViewModel;
        private readonly ITextRenderer textRenderer;

        public SpinnerPage (SpinnerViewModel viewModel, ITextRenderer textRenderer)
		{
            // Assigned before BindingContext, because setting the context calls
            // OnBindingContextChanged, which uses the renderer.
            this.textRenderer = textRenderer;
            InitializeComponent ();
            BindingContext = viewModel;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var msgMaxWidth = textRenderer.MeasureText(ViewModel.MessageText, Xamarin.Forms.Font.SystemFontOfSize(13, Xamarin.Forms.FontAttributes.Bold));
            WidthRequest = msgMaxWidth.Width + 25;
            HeightRequest = msgMaxWidth.Height + 55;
        }
    }
}
