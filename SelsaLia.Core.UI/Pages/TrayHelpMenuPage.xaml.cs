/*
 * A help menu page bound to the view model passed to its constructor. CalculateHeight reports how
 * tall a layout's children need to be at the page's requested width.
 */
using System;
using SelsaLia.Core.UI.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrayHelpMenuPage : ContentPage
    {
        public TrayHelpMenuPage(TrayHelpMenuPageViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }
        public double CalculateHeight(Layout view)
        {
            double return_height = 0;
            foreach (Xamarin.Forms.Element element in view.Children)
            {
                // Each child is measured at the requested width with unbounded height, and the
                // larger of its requested and minimum heights is added. For example, children
                // requesting 20 and 30 with smaller minimums give 50. The cast throws if a child
                // is not a VisualElement.
                SizeRequest sizeRequest = ((VisualElement)element).Measure(WidthRequest, Double.PositiveInfinity);
                return_height += sizeRequest.Request.Height > sizeRequest.Minimum.Height ? sizeRequest.Request.Height : sizeRequest.Minimum.Height;
            }
            return return_height;
        }
    }
}
