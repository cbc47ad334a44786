/*
 * Lists feedback categories and, when one is tapped, runs that category's OpenCategoryForm command
 * with the category itself as the parameter.
 */
using SelsaLia.Core.UI.ViewModel.Feedback;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.Feedback
{
    public partial class CategorySelectView : ContentView
    {
        public CategorySelectViewViewModel ViewModel => (CategorySelectViewViewModel)BindingContext;

        public CategorySelectView()
        {
            InitializeComponent();
            this.BindingContext = new CategorySelectViewViewModel();
        }

        void Handle_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            var categoryType = e.SelectedItem as CategorySelectViewViewModel.CategoryType;
            // Clearing the selection lets the same row be tapped again. The ItemSelected event
            // that this raises carries a null item, and this check skips it.
            if (categoryType != null)
            {
                // Clear the selection
                categoryListView.SelectedItem = null;

                // Execute the command
                categoryType.OpenCategoryForm.Execute(categoryType);
            }
        }
    }
}
