using System;
using System.Linq;
using System.Threading;
using ApplicationControl.Core;
using Interop.AnyModalCaptureCLR;
using ResourceManagement;
using SelsaLia.Core.UI.Pages.Settings;
using SelsaLia.Core.UI.ViewModel.Settings;
using SelsaLia.Tests.Windows;
using Xunit;

namespace SelsaLia.Tests.Setup
{
    [Collection("settings")]
    public class AccountSettingsTests
    {
        [Fact]
        public void AChangedSettingIsSavedIntoTheUsersSettings()
        {
            // The host supplies the page factory that builds the settings window.
            var host = new WindowsHost("");
            var userSettings = AmccFactories.RecognizerFactory.constructUserSettings("spk");
            var userManager = Fake.Create<IUserManager>(out var userManagerFake);
            // The user manager and settings reach the wizard only through the shared provider.
            CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(null, userManager, userSettings));
            try
            {
                // As the pill's menu opens the settings window.
                var window = host.PageFactory.Create<AccountSettingsWizard, AccountSettingsWizardViewModel>();
                var wizard = (AccountSettingsWizardViewModel)window.BindingContext;
                var closed = false;
                wizard.Close += () => closed = true;
                var step = (SettingsViewModel)wizard.CurrentPage.BindingContext;
                // Fresh settings start with automatic sleep off.
                Assert.False(step.ViewModel.AutomaticallySleep);

                step.ViewModel.AutomaticallySleep = true;
                // Next on the only step saves the change and closes the wizard.
                step.NextCommand.Execute(null);

                // The flag is stored as the string "True".
                Assert.Equal("True", userSettings.getProperty(UserSettingsConstants.AutomaticallySleep));
                Assert.True(closed);
                // The save to the user manager may come later, so the test polls every 50 ms for
                // up to 10 seconds.
                var deadline = DateTime.Now.AddSeconds(10);
                while (!userManagerFake.Calls.Any(c => c.Name == nameof(IUserManager.saveUserSettingsWithClientInfo)) && DateTime.Now < deadline)
                {
                    Thread.Sleep(50);
                }
                // The user manager must receive the same settings object that was changed, not a
                // copy.
                Assert.Same(userSettings, userManagerFake.Calls.First(c => c.Name == nameof(IUserManager.saveUserSettingsWithClientInfo)).Args[0]);
            }
            finally
            {
                CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(null, null, null));
            }
        }
    }
}
