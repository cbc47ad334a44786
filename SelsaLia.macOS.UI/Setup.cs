/*
 * Extends the shared AppSetup registrations with the macOS implementations of each platform
 * service, for the container that OnChecksPassed builds. Types marked SingleInstance share one
 * object per container, even where one type serves several interfaces. Types without that marking
 * are built new on each resolve. AutoActivate types are created as soon as the container is built,
 * so they run without anyone asking for them.
 */
using Foundation;
using AppKit;
using SelsaLia.Core.UI;
using SelsaLia.macOS.Lib;
using SelsaLia.macOS.UI.NativeWindow;
using Autofac;
using SelsaLia.Contracts.UI;
using log4net;
using SelsaLia.Core.ButtonMapping.HotKey;
using DesktopDictation;
using DesktopDictation.Config;
using SelsaLia.macOS.Lib.UI;
using SelsaLia.macOS.Lib.TextFields;
using SelsaLia.macOS.Lib.HID;
using DesktopDictation.DictationTarget;
using SelsaLia.macOS.Lib.TextControls;
using SelsaLia.macOS.UI.Controls;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.Layouts;
using ApplicationControl.Core;
using ApplicationControl.Core.Macros;
using Configuration.Core;
using SelsaLia.Core;
using SelsaLia.Core.Settings;
using HidControl;
using ResourceManagement;
using ApplicationInterfaceLib.Core;
using ApplicationControl.Core.NotificationDisplay;
using ApplicationControl.Core.SSO;
using SelsaLia.Core.BuiltInCommands;
using SelsaLia.Core.WelreVan;
using WelreVan.Common.Core.Validation;
using Xamarin.Forms;
using CoreGraphics;
using CoreFoundation;
using HidControl.Core;
using SkiaSharp.Views.Forms;
using SelsaLia.Core.UI.NativeWindow;

namespace SelsaLia.macOS.UI
{
    public class Setup : AppSetup
    {
        protected override void RegisterDependencies(ContainerBuilder cb)
        {
            // The base registrations go first; for any service registered in both places, Autofac
            // resolves the registration made here, since the last one is the default.
            base.RegisterDependencies(cb);

            // Main builds its own AppDelegate, so a resolve through this registration returns a
            // different object from the running delegate.
            cb.RegisterType<AppDelegate>().As<INSApplicationDelegate>().SingleInstance();
            cb.RegisterType<PillWindow>().As<INativeWindow>().SingleInstance();
            // The same MacWindowManager object serves both interfaces, and Main casts the
            // IWindowManager back to this type.
            cb.RegisterType<MacWindowManager>().As<IWindowManager>().As<IWindow>().SingleInstance();

            // One instance acts as both the hotkey manager and the advanced mode indicator.
            cb.RegisterType<MacOSHotKeyManager>().As<IHotKeyManager>().As<IAdvancedModeIndicator>().SingleInstance();

            cb.RegisterType<DesktopWindow>().As<IDesktopWindow>().SingleInstance();
            cb.RegisterType<FDWebSocketServer>().As<IWebSocketServer>().SingleInstance();
            cb.RegisterType<FocusTracker>().As<IFocusTracker>().SingleInstance();
            cb.RegisterType<MacEnvironmentExt>().As<IEnvironmentExt>().SingleInstance();

            // Not shared: each resolve gets a new renderer.
            cb.RegisterType<MacTextRenderer>().As<ITextRenderer>();

            cb.RegisterType<MacAppVersion>().As<IAppVersion>().SingleInstance();

            // OnActivated calls Initialize once, when the single instance is first created, before
            // it reaches any consumer.
            cb.RegisterType<UnifiedHidHandler>()
                .As<IHidHandler>()
                .As<IUnifiedHidHandler>()
                .SingleInstance()
                .OnActivated(obj => obj.Instance.Initialize());

            // The services from here to the field factory are registered without SingleInstance,
            // so each resolve builds a new object.
            cb.RegisterType<MacGraphicalUserInterface>().As<IGraphicalUserInterface>();
            cb.RegisterType<MacScreen>().As<IScreen>();
            cb.RegisterType<MacClipboard>().As<IClipboard>();
            cb.RegisterType<MacKeyboard>().As<IKeyboard>();
            cb.RegisterType<MacMouse>().As<IMouse>();
            cb.RegisterType<MacDataProtection>().As<IDataProtection>();
            cb.RegisterType<MacTextConversion>().As<ITextConversion>();
            cb.RegisterType<MacCaret>().As<ICaret>();
            cb.RegisterType<ApplicationTextFieldFactory>().As<IApplicationTextFieldFactory>();
            // Registered under its concrete type, so it must be resolved as AccessibilityService.
            cb.RegisterType<AccessibilityService>().As<AccessibilityService>().SingleInstance();
            cb.RegisterType<ApplicationListLoader>().SingleInstance();
            cb.RegisterType<KeyboardKeyMonitor>().As<IKeyboardKeyMonitor>().SingleInstance();
            cb.RegisterType<TextControlFactory>();
            cb.RegisterType<MouseCapture>().As<IMouseCapture>();
            cb.RegisterType<PageFactory>().As<IPageFactory>().SingleInstance();
            cb.RegisterType<MacFileSystemPaths>().As<IFileSystemPaths>().SingleInstance();
            cb.RegisterType<MacAppWindowFactory>().As<IAppWindowFactory>();
            // The lambda reads the LDAP domain from AppSettings on each resolve and creates a new
            // instance every time.
            cb.Register(c => new MacActiveDirectoryMethods(AppSettings.Get(SettingKeys.LDAPDomain))).As<IActiveDirectoryMethods>();
            cb.RegisterType<MacNotificationDisplay>().As<INotificationDisplay>();
            cb.RegisterType<MacBenchmark>().As<IBenchmark>().SingleInstance();
            cb.RegisterType<MacPowerManagement>().As<IPowerManagement>().SingleInstance();
            cb.RegisterType<MacUser32Proxy>().As<IUser32Proxy>().SingleInstance();
            cb.RegisterType<RtfConverter>().As<IRtfConverter>().SingleInstance();
            cb.RegisterType<BindingValidatorFactory>().As<IBindingValidatorFactory>();

            // AutoActivate builds the executor when the container is built, even though nothing
            // requests it by type.
            cb.RegisterType<MacButtonMappingExecutor>().As<MacButtonMappingExecutor>().SingleInstance().AutoActivate();
            // One object answers for both the client executor base type and the interface.
            cb.RegisterType<Mac_ClientBuiltInCommandExecutor>().As<Client_BuiltInCommandExecutor>().As<IBuiltInCommandExecutor>().SingleInstance();

            // Registered as its own type and created when the container is built, so monitoring
            // starts with the app.
            cb.RegisterType<ActiveApplicationMonitor>().SingleInstance().AutoActivate();
            
            cb.RegisterType<MacSystemWindowMonitor>().As<ISystemWindowMonitor>().SingleInstance();
            // Created when the container is built, like the monitor above.
            cb.RegisterType<AdminConsoleListener>().SingleInstance().AutoActivate();
        }
    }
}
