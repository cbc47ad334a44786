/*
 * A content view whose two commands show or hide an advanced-options panel. Each command sets the
 * panel's visibility directly and, when the binding context is a MicrophoneSetupPageViewModel,
 * copies the same state into its ShowAdvanced flag. The view also exposes the key map text box and
 * the advanced panel from its XAML.
 */
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.Element.Mapping;
using SelsaLia.Core.UI.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.MicrophoneSetup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceConfiguration : ContentView
    {
        /// <summary>
        /// Each read of these properties builds a new Command, so every binding that reads them
        /// gets a separate command object.
        /// </summary>
        public System.Windows.Input.ICommand HideAdvancedOptions => new Command(HandleHideAdvancedOptions);
        public System.Windows.Input.ICommand ShowAdvancedOptions => new Command(HandleShowAdvancedOptions);

        public KeyMapTextBox KeyMapTB => this.TheKeyMapTextBox;

        public StackLayout AdvStackLayout => this.AdvancedStackLayout;

        public DeviceConfiguration()
        {
            InitializeComponent();

        }
        private void HandleHideAdvancedOptions()
        {
            // The panel's visibility changes even when the binding context is another type, so the
            // view still hides the panel without this view model.
            this.AdvStackLayout.IsVisible = false;
            if (this.BindingContext is MicrophoneSetupPageViewModel viewModel)
            {
                viewModel.ShowAdvanced = false;
            }
        }
        private void HandleShowAdvancedOptions()
        {
            this.AdvStackLayout.IsVisible = true;
            if (this.BindingContext is MicrophoneSetupPageViewModel viewModel)
            {
                viewModel.ShowAdvanced = true;
            }
        }
    }
}
