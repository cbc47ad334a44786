/*
 * Once a binding context is set, adds an explanatory tooltip to the change-password button. This
 * happens only when the account view model reports that the UI is not blocked, the password has
 * not expired and it has not already been changed.
 */
using SelsaLia.Core.UI.Behaviors;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.ViewModel.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountSettingsCtrl : ContentView
    {
        public AccountSettingsCtrl()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // If any condition fails, the tooltip settings are left untouched. Nothing here
            // disables a tooltip that an earlier binding context turned on.
            if (BindingContext is AccountSettingsViewModel viewModel
                && !viewModel.UiBlocked
                && !viewModel.PasswordExpired
                && !viewModel.PasswordHasBeenChanged)
            {
                // make it clear that the password change button is disabled because it's not
                // necessary yet
                ToolTipBehavior.SetIsEnabled(ChangeButton, true);
                ToolTipBehavior.SetMessage(ChangeButton, "You are not required to change your password at this time.");
                ToolTipBehavior.SetIsFlipped(ChangeButton, true);
            }
        }
    }
}
