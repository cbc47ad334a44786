/*
 * Code-behind for the enrollment dictation controller view: it only loads its layout and exposes
 * the binding context as its view model.
 */
using SelsaLia.Core.UI.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EnrollmentDictationControllerView : ContentView
	{
		/// <summary>
		/// Null when the binding context is of any other type.
		/// </summary>
		private EnrollmentDictationControllerViewModel ViewModel => BindingContext as EnrollmentDictationControllerViewModel;

		public EnrollmentDictationControllerView()
		{
			InitializeComponent();


		}
	}
}
