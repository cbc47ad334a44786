/*
 * A content view holding a specialty search bar and a list of specialties. It lets callers remove
 * focus from the search bar and scroll the list to a given item.
 */
using SelsaLia.Core.UI.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.Specialty
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpecialtySelectorControl : ContentView
    {
        public SpecialtySelectorControl()
        {
            InitializeComponent();
        }

        public void UnFocus()
        {
            SearchBar.Unfocus();
        }

        public void ScrollTo(SpecialtyItemViewModel viewModel)
        {
            // Scrolls with animation only as far as needed to bring the item into view.
            SpecialtiesListView.ScrollTo(viewModel, ScrollToPosition.MakeVisible, true);
        }
    }
}
