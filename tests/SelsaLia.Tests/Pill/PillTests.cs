using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ApplicationControl.Core;
using ApplicationControl.Core.CDS;
using ApplicationControl.Core.NotificationDisplay;
using ApplicationControl.Core.Profile;
using ApplicationControl.Core.Recording;
using AppKit;
using Autofac;
using DesktopDictation.DictationTarget;
using Interop.AnyModalCaptureCLR;
using SelsaLia.Contracts.UI;
using SelsaLia.Core;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.Profiles;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.Layouts;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.ViewModel;
using SelsaLia.Tests.EngineStandIn;
using Xamarin.Forms;
using Xunit;

namespace SelsaLia.Tests.Pill
{
    /// <summary>
    /// Shares the "settings" collection so it never runs alongside other tests that replace the
    /// static container or resource bundle.
    /// </summary>
    [Collection("settings")]
    public class PillTests : IDisposable
    {
        readonly SpeakerServer _server;
        readonly Fake _windowManager;
        readonly SelsaLia_Core_UIPage _pill;

        /// <summary>
        /// The pill as the host builds it: from the container, on a profile server (a folder) whose
        /// directory holds the account alice with the password "secret-1".
        /// </summary>
        public PillTests()
        {
            // The UI host starts before any page is built or resolved.
            UiHost.Start();

            // alice (password "secret-1") on a profile server folder of the engine stand-in.
            _server = new SpeakerServer();
            var session = new UserSessionDetails { ServerConnection = AmccFactories.ServerConnectionFactory.constructServerConnection(_server.Endpoint, null, null, null) };

            var window = Fake.Create<INativeWindow>(out var windowFake);
            // Fixed geometry: a 250 by 55 window at (100, 100) on a 1440 by 900 screen, with a
            // visible area 875 high.
            windowFake.Answers["get_WindowFrame"] = _ => new WindowFrame { X = 100, Y = 100, Width = 250, Height = 55 };
            windowFake.Answers["get_ScreenFrame"] = _ => new WindowFrame { X = 0, Y = 0, Width = 1440, Height = 900 };
            windowFake.Answers["get_VisibleScreenFrame"] = _ => new WindowFrame { X = 0, Y = 0, Width = 1440, Height = 875 };
            var dataProtection = Fake.Create<IDataProtection>(out var protectionFake);
            // Protect and Unprotect hand back their input unchanged, so stored sign-in data
            // round-trips without real encryption.
            protectionFake.Answers["Protect"] = args => args[0];
            protectionFake.Answers["Unprotect"] = args => args[0];
            var windowManager = Fake.Create<IWindowManager>(out _windowManager);
            _windowManager.Answers["CloseAll"] = _ => true;
            var notifications = Fake.Create<INotificationDisplay>(out _);
            // The static notification display is the same fake the container hands out.
            Notification.NotificationDisplay = notifications;

            var cb = new ContainerBuilder();
            cb.RegisterInstance(session);
            cb.RegisterInstance(window).As<INativeWindow>();
            cb.RegisterInstance(windowManager).As<IWindowManager>();
            cb.RegisterInstance(notifications).As<INotificationDisplay>();
            cb.RegisterInstance(dataProtection).As<IDataProtection>();
            cb.RegisterInstance(new SelsaLia.macOS.UI.PageFactory()).As<IPageFactory>();
            cb.RegisterInstance(Fake.Create<IApplicationTextFieldMonitor>(out _)).As<IApplicationTextFieldMonitor>();
            cb.RegisterInstance(Fake.Create<IAdvancedModeIndicator>(out _)).As<IAdvancedModeIndicator>();
            cb.RegisterInstance(Fake.Create<IRecordingControl>(out _)).As<IRecordingControl>();
            cb.RegisterType<DictationResultManager>().SingleInstance();
            cb.RegisterType<CdsFactory>().As<ICdsFactory>().SingleInstance();
            cb.RegisterType<CdsCredentialVerifier>().As<ICredentialVerifier>();
            cb.RegisterType<LoginManager>().SingleInstance();
            cb.RegisterType<SelsaLia_Core_UIPage>();
            cb.RegisterType<MainViewModel>();
            cb.RegisterType<AuthViewModel>();
            cb.RegisterType<TargetBar>();
            cb.RegisterType<TargetBarViewModel>();
            cb.RegisterType<TrayHelpMenuPageViewModel>();
            cb.RegisterType<AboutPage>();
            // AppContainer.Container is static, so every test instance replaces it before
            // resolving anything.
            AppContainer.Container = cb.Build();

            // No auto-login left from an earlier test's sign-in.
            AutoLogin.EraseAutoLoginInformation(dataProtection);
            // The pill is resolved last, after every registration and the auto-login erase.
            _pill = AppContainer.Container.Resolve<SelsaLia_Core_UIPage>();
        }

        public void Dispose()
        {
            _server.Dispose();
            // The pill's voice commands would otherwise join the recognizers of later tests.
            ((FieldManagerGeneric)typeof(SelsaLia_Core_UIPage).GetField("_fieldManagerGeneric", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(_pill)).Dispose();
        }

        [Fact]
        public void TheTrayOpensTheHelpSubmenuAndItsAboutButtonOpensAbout()
        {
            _pill.FindByName<TrayOpenButton>("downArrow").SendClicked();
            Assert.True(_pill.TrayIsOpen);

            // The help button is taken to be the last TrayButton in the login tray.
            var help = _pill.FindByName<PillTray>("loginTray").Children.OfType<TrayButton>().Last();
            help.RaiseMouseEntered();

            // Hovering shows the help submenu through the window manager exactly once, and Single
            // fails if it is shown again.
            var submenu = (TrayHelpMenuPage)_windowManager.Calls.Single(c => c.Name == "ShowModalWindow").Args[0];
            var about = ((StackLayout)submenu.Content).Children.OfType<TrayButton>().First();
            about.SendClicked();

            // Last is used because the submenu was the first modal window shown.
            Assert.IsType<AboutPage>(_windowManager.Calls.Last(c => c.Name == "ShowModalWindow").Args[0]);
            Assert.False(_pill.TrayIsOpen);
        }
    }
}
