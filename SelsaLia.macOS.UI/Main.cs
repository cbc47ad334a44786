/*
 * Starts the macOS app and runs its launch sequence. Main hands a new AppDelegate to NSApplication
 * and enters the event loop. On launch the delegate holds off App Nap, hands over to any copy that
 * is already running, and shows a splash screen whose checks run on a worker thread. Only when
 * those checks pass does OnChecksPassed, on the main queue, load configuration, build the
 * dependency container, create the pill window and start the Forms app. The pill window field
 * stays null until then, and both WillTerminate and the dock menu test for that.
 */
using AppKit;
using CoreFoundation;
using Foundation;
using CoreGraphics;
using Autofac;
using SelsaLia.Core;
using SelsaLia.Core.ButtonMapping.HotKey;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.macOS.Lib;
using SelsaLia.macOS.Lib.UI;
using SelsaLia.macOS.Lib.TextFields;
using SelsaLia.macOS.Lib.TextControls;
using SelsaLia.macOS.UI.Controls;
using SelsaLia.macOS.UI.NativeWindow;
using System;
using System.Linq;
using System.Threading.Tasks;
using SelsaLia.Contracts.UI;
using SelsaLia.macOS.Lib.HID;
using Configuration.Core;
using log4net;
using ResourceManagement;
using DesktopDictation;
using DesktopDictation.DictationTarget;
using ApplicationControl.Core;
using ApplicationControl.Core.NotificationDisplay;
using ApplicationControl.Core.SSO;
using SelsaLia.Core.BuiltInCommands;
using WelreVan.Common.Core.Validation;
using SelsaLia.Contracts;
using SelsaLia.Core.WelreVan;
using SelsaLia.Core.UI.Pages;


namespace SelsaLia.macOS.UI
{
	static class MainClass
	{
		static void Main (string[] args)
		{
			// Init has to run before any AppKit object is created, including the delegate on the
			// next line.
			NSApplication.Init ();
			NSApplication.SharedApplication.Delegate = new AppDelegate();
			// Runs the event loop and does not return until the app exits.
			NSApplication.Main (args);
		}
	}

	/// <summary>
	/// Exposes the class to the Objective-C runtime under the name AppDelegate.
	/// </summary>
	[Register ("AppDelegate")]
	public class AppDelegate : Xamarin.Forms.Platform.MacOS.FormsApplicationDelegate
	{
		/// <summary>
		/// Null until OnChecksPassed resolves the window from the container.
		/// </summary>
		private PillWindow _window;
		private App _app;
                private ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                /// <summary>
                /// Token returned by BeginActivity, kept so WillTerminate can end the activity;
                /// null before launch and after it is ended.
                /// </summary>
                private NSObject _activity;
                private WindowsDictationControl _macDictationControl;

                /// <summary>
                /// Holds the launch notification and is closed as the last step of OnChecksPassed.
                /// </summary>
                SplashScreenWindowController splashScreenController;
		
		public override bool ApplicationShouldTerminateAfterLastWindowClosed (NSApplication sender)
		{
			return true;
		}

		/// <summary>
		/// Returns null while the splash screen is still up.
		/// </summary>
		public override NSWindow MainWindow => _window;

		public override void DidFinishLaunching (NSNotification notification)
		{
                        // Disable app nap by starting an activity
                        _activity = NSProcessInfo.ProcessInfo.BeginActivity(NSActivityOptions.UserInitiatedAllowingIdleSystemSleep, "No app napping");

                        // Check for already running instances of this bundle ID
                        var runningProcesses = NSRunningApplication.GetRunningApplications(NSBundle.MainBundle.BundleIdentifier);
                        // The query includes this process too, so a count above one means another
                        // copy is already running; the return skips the splash and setup below.
                        if (runningProcesses.Length > 1)
                        {
                            // Store a reference to the new instance
                            var newInstance = NSRunningApplication.CurrentApplication;

                            // Get the first (original) instance of the app
                            var firstInstance = runningProcesses.First(i => i.ProcessIdentifier != newInstance.ProcessIdentifier);

                            // Activate the previous instance
                            firstInstance.Activate(NSApplicationActivationOptions.ActivateIgnoringOtherApps);

                            // End this instance
                            newInstance.Terminate();

                            // Force duplicate process exit now
                            return;
                        }

                        // The controller keeps the launch notification and hands it back through
                        // ChecksPassed, where it feeds base.DidFinishLaunching. The handler is
                        // attached before the checks start so a quick result cannot be missed.
                        splashScreenController = new SplashScreenWindowController(notification);
                        splashScreenController.Window.MakeKeyAndOrderFront(this);
                        splashScreenController.ChecksPassed += OnChecksPassed;

                        // launch the checks on a non-UI thread, don't await
                        Task.Run(splashScreenController.RunChecksAsync);
                }
                
                /// <summary>
                /// The Export binds this override to the Cocoa selector; the method builds a fresh
                /// menu on every call.
                /// </summary>
                [Export("applicationDockMenu:")]
                public override NSMenu ApplicationDockMenu(NSApplication sender)
                {
                        NSMenu dm = new NSMenu("FDMenu");
                        NSMenuItem item = new NSMenuItem("Center Pill", (s, a) => 
                        {  
                                // Before the checks pass there is no pill window, so the item does
                                // nothing.
                                if (_window == null)
                                        return;
                                var frame = _window.Screen.VisibleFrame;
                                // Places the window's origin, its lower-left corner in AppKit
                                // coordinates, at the middle of the visible frame: with X 0, Y 25,
                                // width 1440 and height 875, the origin becomes (720, 462.5), and
                                // the size is kept.
                                var newPos = new CGRect(frame.Width / 2 + frame.X, frame.Height/ 2 + frame.Y, _window.Frame.Width, _window.Frame.Height);
                                _window.SetFrame(newPos, true);
                        });
                        dm.AddItem(item);

                        return dm;
                }

                /// <summary>
                /// When launch stopped before OnChecksPassed ran, _window is null, so position and
                /// user settings are saved only after a full start.
                /// </summary>
                public override void WillTerminate(NSNotification notification)
                {
                        // Let app nap do its job
                        if (_activity != null)
                        {
                                NSProcessInfo.ProcessInfo.EndActivity(_activity);
                                _activity = null;
                        }

                        if (_window != null)
                        {
                                _window.SavePositionInfo();
                                MachineUserSettings.Save(CommonResourceProvider.CurrentUserManager, CommonResourceProvider.CurrentUserSettings);
                        }
                }

                /// <summary>
                /// The steps run in a fixed order: Forms and configuration before the container,
                /// the container before anything is resolved, LoadApplication before
                /// ApplicationListLoader, and the splash closes only at the end.
                /// </summary>
                private void OnChecksPassed(NSNotification notification)
                {
                        // presuming this event could arrive from another thread, push to UI thread
                        DispatchQueue.MainQueue.DispatchAsync(() =>
                        {
                                // Log unhandled exceptions for the app
                                System.AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                                {
                                        // ExceptionObject is typed as object, so it is cast here
                                        // to reach the logger overload.
                                        _log.Error("App Unhandled Exception: ", (Exception)e.ExceptionObject);
                                };
                                TaskScheduler.UnobservedTaskException += (sender, e) =>
                                {
                                        _log.Error("Unobserved Task Exception: ", e.Exception);
                                };

                                // The script runs only if it exists at this fixed install path;
                                // Launch starts it without waiting for it to finish.
                                string file = "/Applications/WelreVan SelsaLia.app/Contents/Resources/Scripts/welrevan_citrix_setup";
                                if (NSFileManager.DefaultManager.FileExists(file))
                                {
                                        NSTask task = new NSTask();
                                        task.LaunchPath = file;
                                        //run script
                                        task.Launch();
                                }

                                // Needed before App is constructed and before LoadApplication.
                                Xamarin.Forms.Forms.Init();

                                // Paths and the three config sources are set before the container
                                // is built, so registrations that read AppSettings when they are
                                // resolved, such as the LDAP domain, get the loaded values.
                                FileSystem.Paths = new MacFileSystemPaths();
                                DesktopDictation.Config.AppSettings.SetConfigDirectory("/usr/local/share/WelreVan/DesktopDictationClient");
                                DesktopDictation.Config.AppSettings.LoadLocalConfigs("");
                                DesktopDictation.Config.AppSettings.LoadDebugConfigs("");
                                DesktopDictation.Config.AppSettings.LoadServerConfigs("");

                                // Records the main thread for UiThreadUtil; this code already runs
                                // on the main queue.
                                NSThread.MainThread.InvokeOnMainThread(UiThreadUtil.SetMainUiThread);

                                // The container is stored statically, and every Resolve call below
                                // depends on it.
                                AppContainer.Container = new Setup().CreateContainer();

                                // Set before the window and App resolve anything that might raise
                                // notifications.
                                Notification.NotificationDisplay = AppContainer.Container.Resolve<INotificationDisplay>();

                                _app = new App();

                                // Setup maps INativeWindow to a single PillWindow, so the cast
                                // holds and every later resolve returns this same window.
                                _window = (PillWindow)AppContainer.Container.Resolve<INativeWindow>();
                                // Reads the identifier from App.CorePage, after the App above has
                                // been constructed.
                                _window.Identifier = App.CorePage.WindowIdentifier;

                                // Resolved here and kept in a field for the delegate's lifetime.
                                _macDictationControl = AppContainer.Container.Resolve<WindowsDictationControl>();

                                // Setup registers MacWindowManager as the single IWindowManager,
                                // which is why the as-cast is not null here.
                                var mgr = AppContainer.Container.Resolve<IWindowManager>() as MacWindowManager;
                                mgr.AddPillWindow(_window);

                                // Hands the Forms application to the platform delegate.
                                LoadApplication(_app);

                                // get the ApplicationListLoader to perform any necessary initialization work
                                AppContainer.Container.Resolve<ApplicationListLoader>().Initialize();

                                // get the initial window frame that was created by ApplicationListLoader.Initialize();
                                var originalFrame = _window.Frame;
                                
                                // let the OS do the pill window loading work as it would during normal app launch
                                base.DidFinishLaunching(notification);

                                // prevent the OS restoring the last position
                                _window.SetFrame(originalFrame, true);

                                // now draw the initial (background) pill window drawing that we have already configured
                                _window.RenderInitialBackground(new WindowMovedEventArgs
                                {
                                        // N.B. cross platform consumers require generic IFrame instead of CGRect
                                        ScreenDimensions = new MacFrame(_window.Screen.Frame),
                                        WindowPosition = new MacFrame(_window.Frame)
                                });

                                // Logs the settings once the whole setup has run.
                                DesktopDictation.Config.AppSettings.LogCurrentConfigs();

                                // The splash controller closes only after the pill window is
                                // drawn.
                                splashScreenController.Close();
                        });
                }
        }
}
