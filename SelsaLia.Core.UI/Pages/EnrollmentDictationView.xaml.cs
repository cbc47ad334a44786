/*
 * Code-behind for the enrollment dictation view: it loads the layout and exposes its typed view
 * model.
 */
using SelsaLia.Core.UI.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EnrollmentDictationView : ContentView
	{
		/// <summary>
		/// Null unless the binding context is an EnrollmentDictationViewModel.
		/// </summary>
		public EnrollmentDictationViewModel ViewModel => BindingContext as EnrollmentDictationViewModel;

		public EnrollmentDictationView()
		{
			InitializeComponent();
		}
	}
}
