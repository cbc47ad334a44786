using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AppKit;
using ApplicationControl.Core;
using ApplicationControl.Core.Macros;
using ApplicationControl.Core.NotificationDisplay;
using ApplicationControl.Core.SSO;
using ApplicationInterfaceLib.Core;
using Autofac;
using Configuration.Core;
using CoreFoundation;
using Foundation;
using SelsaLia.Core;
using SelsaLia.Core.BuiltInCommands;
using SelsaLia.Core.ButtonMapping.HotKey;
using SelsaLia.Core.RecognizerMonitoring;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.Layouts;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Pages;
using SelsaLia.macOS.Lib;
using SelsaLia.macOS.Lib.HID;
using SelsaLia.macOS.Lib.Services;
using SelsaLia.macOS.Lib.TextControls;
using SelsaLia.macOS.Lib.TextFields;
using SelsaLia.macOS.Lib.UI;
using SelsaLia.macOS.UI.NativeWindow;
using HidControl;
using HidControl.Core;
using log4net;
using DesktopDictation.Config;
using DesktopDictation;
using DesktopDictation.DictationTarget;
using WelreVan.Common.Core.Validation;
using ResourceManagement;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI
{
    static class MainClass
    {
        static void Main(string[] args)
        {

            NSApplication.Init();
            MacAquaAppearance.ApplyToApp();

            // We need to start it up this way because we work before 
            // it is fully up and running. This is a special case
            NSApplication.SharedApplication.Delegate = new AppDelegate();

            NSApplication.Main(args);
        }
    }

    // The name AppDelegate is referenced in the MainMenu.xib file.
    [Register("AppDelegate")]
    public class AppDelegate : FormsApplicationDelegate
    {
        private PillWindow _window;
        private App _app;
        private NSObject _activity;
        private WindowsDictationControl _macDictationControl;
        private SplashScreenWindowController splashScreenController;
        private ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [System.Runtime.InteropServices.DllImport("libcrashhandler", EntryPoint = "install_crash_handler")]
        private static extern void install_crash_handler(string logDir);

        public override bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender)
        {
            return true;
        }

        public override NSWindow MainWindow
        {
            get
            {
                return _window;
            }
        }

        public override void DidFinishLaunching(NSNotification notification)
        {
            // Install the native crash handler before anything else.
            InstallNativeCrashHandler();

            // The activity token is kept in a field so WillTerminate can end it; letting it drop
            // would leave no way to end the activity. Idle system sleep is still allowed, only app
            // napping is held off.
            _activity = NSProcessInfo.ProcessInfo.BeginActivity(
                NSActivityOptions.UserInitiatedAllowingIdleSystemSleep, "No app napping");

            var instances = NSRunningApplication.GetRunningApplications(NSBundle.MainBundle.BundleIdentifier);
            // A second copy of the same bundle hands focus to the copy already running and quits
            // itself, so only one instance does the startup checks. First must find another
            // process here, because the count is above one and only one of them is the current
            // process.
            if (instances.Length > 1)
            {
                var newInstance = NSRunningApplication.CurrentApplication;
                instances.First(i => i.ProcessIdentifier != newInstance.ProcessIdentifier).Activate(NSApplicationActivationOptions.ActivateIgnoringOtherApps);
                newInstance.Terminate();
            }
            else
            {
                //set up splash screen with checks.
                splashScreenController = new SplashScreenWindowController(notification);
                splashScreenController.Window.MakeKeyAndOrderFront(this);

                splashScreenController.ChecksPassed += OnChecksPassed;
                Task.Run(splashScreenController.RunChecksAsync);
            }
        }

        [Export("applicationDockMenu:")]
        public override NSMenu ApplicationDockMenu(NSApplication sender)
        {
            NSMenu menu = new NSMenu("FDMenu");
            NSMenuItem menuItemCenterPill = new NSMenuItem("Center Pill", (s, a) =>
            {
                // The dock menu can be opened before the pill window exists.
                if (_window == null)
                    return;
                // The new origin is the centre of the visible frame plus its offset, so on a
                // screen whose visible frame is at (0, 25) with size 1440 by 875, the pill's
                // lower-left corner moves to (720, 462.5). The window's own size is not
                // subtracted, so it is the corner, not the middle of the pill, that sits at the
                // centre.
                _window.SetFrame(new CoreGraphics.CGRect((_window.Screen.VisibleFrame.Width / 2) + _window.Screen.VisibleFrame.X, (_window.Screen.VisibleFrame.Height / 2) + _window.Screen.VisibleFrame.Y, _window.Frame.Width, _window.Frame.Height), true);
            });
            
            menu.AddItem(menuItemCenterPill);
            return menu;
        }

        public override void WillTerminate(NSNotification notification)
        {
            if (_activity != null)
            {
                NSProcessInfo.ProcessInfo.EndActivity(_activity);
                _activity = null;
            }

            // A failure while disconnecting is logged and swallowed so that the window position
            // and user settings below are still saved.
            try
            {
                var container = AppContainer.Container;
                if (container == null)
                {
                    // Container is gone; there is nothing to disconnect.
                }
                else
                {
                    var monitor = container.Resolve<RecordingDevicesMonitor>();
                    monitor?.DisconnectMobileAudioConsumerForShutdown();
                }
            }
            catch (Exception ex)
            {
                _log.Error("WillTerminate: MobileAudioConsumer shutdown disconnect failed", ex);
            }

            // _window is only set once the checks have passed, so an instance that quits as a
            // duplicate or during the splash screen saves nothing.
            if (_window != null)
            {
                _window.SavePositionInfo();
                MachineUserSettings.Save(CommonResourceProvider.CurrentUserManager, CommonResourceProvider.CurrentUserSettings);
            }

        }

        private void InstallNativeCrashHandler()
        {
            // If the native library cannot be loaded, the call throws and the failure is only
            // logged, so launch goes on without the native handler.
            try
            {
                install_crash_handler("/usr/local/share/WelreVan/DesktopDictationClient/logs");
                _log.Info("Native crash handler installed");
            }
            catch (Exception ex)
            {
                _log.Error("Failed to install native crash handler", ex);
            }
        }

        /// <summary>
        /// Checks run on a background task, so this handler can fire off the main thread; all setup
        /// is queued onto the main queue because AppKit and Forms objects must be created there.
        /// </summary>
        private void OnChecksPassed(NSNotification notification)
        {
            DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                // The exception handlers are hooked only after the checks pass, so an exception
                // during the splash checks is not logged here.
                AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                {
                    _log.Error("App Unhandled Exception: ", (Exception)e.ExceptionObject);
                };
                TaskScheduler.UnobservedTaskException += (sender, e) =>
                {
                    _log.Error("Unobserved Task Exception: ", e.Exception);
                };

                // The setup script runs only if it is present at this fixed path, and Launch does
                // not wait for it to finish.
                var cmdPath = @"/Applications/Garberen SelsaLia.app/Contents/Resources/Scripts/welrevan_citrix_setup";
                if (NSFileManager.DefaultManager.FileExists(cmdPath))
                {
                    NSTask nsTask = new NSTask();
                    nsTask.LaunchPath = cmdPath;
                    nsTask.Launch();
                }


                Forms.Init();
                // The file system paths and config directory must be set before the configs load;
                // the three loaders take an empty argument here.
                Configuration.Core.FileSystem.Paths = new MacFileSystemPaths();
                AppSettings.SetConfigDirectory(@"/usr/local/share/WelreVan/DesktopDictationClient");
                AppSettings.LoadLocalConfigs(@"");
                AppSettings.LoadDebugConfigs(@"");
                AppSettings.LoadServerConfigs(@"");
                // The main UI thread is recorded before any service is resolved, so services built
                // below can find it.
                NSThread.MainThread.InvokeOnMainThread(UiThreadUtil.SetMainUiThread);

                // A container instance must not be used directly as a service locator, instead we should
                // pass registered dependencies as constructor parameters.  Our transition to Autofac just reflects
                // the very bad practice used in Fluency.
                // At this time we do not expect to introduce regressions by registering lambdas that directly invoke
                // AppContainer.Container.Resolve<SomeType>.  This is necessary in some cases in order to keep App and
                // DesktopPlusClient loosely coupled while inverting dependencies in parent direction (Client to App).
                // Our goal is to quickly get back to working while creating minimal code changes.  From time to time,
                // during periods of planned refactoring, these lambdas will be articulated as explicit constructor
                // params and registrations. 
                AppContainer.Container = new Setup().CreateContainer();
                // The notification display is resolved first so that any notice raised while the
                // remaining services are built has somewhere to show.
                Notification.NotificationDisplay = AppContainer.Container.Resolve<INotificationDisplay>();
                _app = new App();
                // The cast assumes INativeWindow is registered as PillWindow, as Setup does; any
                // other registration would make this throw.
                _window = (PillWindow)AppContainer.Container.Resolve<INativeWindow>();
                _window.Identifier = App.CorePage.WindowIdentifier;
                _macDictationControl = AppContainer.Container.Resolve<WindowsDictationControl>();
                (AppContainer.Container.Resolve<IWindowManager>() as MacWindowManager).AddPillWindow(_window);

                // The ApplicationListLoader is initialized only after the Forms app has been
                // loaded.
                base.LoadApplication(_app);
                AppContainer.Container.Resolve<ApplicationListLoader>().Initialize();

                CoreGraphics.CGRect frame = _window.Frame; 
                base.DidFinishLaunching(notification);
                // The frame is captured before the base launch and reapplied after it, so the base
                // call cannot leave the pill window where it placed it; moving this capture after
                // the base call would lose the position.
                _window.SetFrame(frame, true); // This prevents the selsalia window from displaying a bit off. We are unsure why displayed a bit off.

                // Explicitly render the first frame.
                _window.RenderInitialBackground(new WindowMovedEventArgs()
                {
                    ScreenDimensions = new MacFrame(_window.Screen.Frame),
                    WindowPosition = new MacFrame(_window.Frame),
                });

                AppSettings.LogCurrentConfigs();
                // The splash screen closes only after setup has finished; if anything above
                // throws, it stays open.
                splashScreenController.Close();
            });
        }
    }

    [Register("ViewController")]
    public class ViewController : NSViewController
    {
        public ViewController(IntPtr handle) : base(handle)
        {
        }
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
        }

        public override NSObject RepresentedObject
        {
            get
            {
                return base.RepresentedObject;
            }
            set
            {
                // Update the view, if already loaded.
                base.RepresentedObject = value;
            }
        }

        private void ReleaseDesignerOutlets()
        {
        }
    }
    public class Setup : AppSetup
    {
		protected override void RegisterDependencies(ContainerBuilder cb)
		{
			base.RegisterDependencies(cb);

            // The delegate registered here is a separate instance built by the container, not the
            // one assigned in Main.
            cb.RegisterType<AppDelegate>().As<INSApplicationDelegate>().SingleInstance();

			// This is registered as INativeWindow for SelsaLia.Core.UI and its subordinates.  We are not concurrently registering as IWindow here because it creates a circular dependency
			// for autofac.
			cb.RegisterType<PillWindow>().As<INativeWindow>().SingleInstance();

			// This is registered as IWindow for the dictation target lib. We are concurrently registering as IWindowManager that returns the same instance.  The crossover is by design at this time.
			cb.RegisterType<MacWindowManager>().As<IWindowManager>().As<IWindow>().SingleInstance();
            cb.RegisterType<MacOSHotKeyManager>().As<IHotKeyManager>().As<IAdvancedModeIndicator>().SingleInstance();

			#region DesktopPlus.Mac
			cb.RegisterType<DesktopWindow>().As<IDesktopWindow>().SingleInstance();
            cb.RegisterType<FDWebSocketServer>().As<IWebSocketServer>().SingleInstance();

            cb.RegisterType<FocusTracker>().As<IFocusTracker>().SingleInstance();
            cb.RegisterType<MacEnvironmentExt>().As<IEnvironmentExt>().SingleInstance();
			cb.RegisterType<MacTextRenderer>().As<ITextRenderer>();
            cb.RegisterType<MacAppVersion>().As<IAppVersion>().SingleInstance();
            // Initialize runs once, on first activation, because the handler is a single instance.
            cb.RegisterType<UnifiedHidHandler>().As<IHidHandler>().As<IUnifiedHidHandler>().SingleInstance()
                // Call HID manager initiate function once this has been initialized
                .OnActivated(obj => obj.Instance.Initialize());
			cb.RegisterType<MacGraphicalUserInterface>().As<IGraphicalUserInterface>();
            cb.RegisterType<MacScreen>().As<IScreen>();
			cb.RegisterType<MacClipboard>().As<IClipboard>();
			cb.RegisterType<MacKeyboard>().As<IKeyboard>();
			cb.RegisterType<MacMouse>().As<IMouse>();
			cb.RegisterType<MacDataProtection>().As<IDataProtection>();
			cb.RegisterType<MacTextConversion>().As<ITextConversion>();
			cb.RegisterType<MacCaret>().As<ICaret>();
			cb.RegisterType<ApplicationTextFieldFactory>().As<IApplicationTextFieldFactory>();
            cb.RegisterType<AccessibilityService>().As<AccessibilityService>().SingleInstance();
			#endregion

			cb.RegisterType<ApplicationListLoader>().SingleInstance();
			cb.RegisterType<KeyboardKeyMonitor>().As<IKeyboardKeyMonitor>().SingleInstance();
        
			cb.RegisterType<TextControlFactory>();
			cb.RegisterType<Controls.MouseCapture>().As<IMouseCapture>();

			cb.RegisterType<PageFactory>().As<IPageFactory>().SingleInstance();
            cb.RegisterType<MacFileSystemPaths>().As<IFileSystemPaths>().SingleInstance();
			cb.RegisterType<MacAppWindowFactory>().As<IAppWindowFactory>();

			// The LDAP domain is read each time this is resolved, not when the container is built,
			// so it reflects the settings loaded before that point.
			cb.Register(c => new MacActiveDirectoryMethods(AppSettings.Get(SettingKeys.LDAPDomain))).As<IActiveDirectoryMethods>();
            cb.RegisterType<MacNotificationDisplay>().As<INotificationDisplay>();
			cb.RegisterType<MacBenchmark>().As<IBenchmark>().SingleInstance();

			cb.RegisterType<MacPowerManagement>().As<IPowerManagement>().SingleInstance();
            cb.RegisterType<MacUser32Proxy>().As<IUser32Proxy>().SingleInstance();
            cb.RegisterType<RtfConverter>().As<IRtfConverter>().SingleInstance();
            cb.RegisterType<BindingValidatorFactory>().As<IBindingValidatorFactory>();

            // AutoActivate builds these single instances when the container is built, even though
            // nothing resolves them.
            cb.RegisterType<MacButtonMappingExecutor>().As<MacButtonMappingExecutor>().SingleInstance().AutoActivate();
            cb.RegisterType<Mac_ClientBuiltInCommandExecutor>().As<Client_BuiltInCommandExecutor>().As<IBuiltInCommandExecutor>().SingleInstance();
            cb.RegisterType<ActiveApplicationMonitor>().SingleInstance().AutoActivate();
            cb.RegisterType<MacSystemWindowMonitor>().As<ISystemWindowMonitor>().SingleInstance();

            cb.RegisterType<AdminConsoleListener>().SingleInstance().AutoActivate();
        }
    }
}
