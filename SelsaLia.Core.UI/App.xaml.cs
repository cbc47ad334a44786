/*
 * Boots the Xamarin.Forms application by resolving its services from the static Autofac container
 * in AppContainer, so that container must be assigned before App is created. Initialize wires the
 * macro manager, configures logging, logs version information, loads machine user settings,
 * initializes help and starts the application monitor. All of this happens before the XAML
 * components load and the main page is resolved. After each completed macro, the field managers
 * refresh their text fields.
 */
using Autofac;
using SelsaLia.Contracts;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.Logging;
using SelsaLia.Core.Macros;
using SelsaLia.Core.RecognizerMonitoring;
using System;
using System.IO;
using System.Reflection;

using log4net;

using Xamarin.Forms;
using SelsaLia.Core.UI;
using ApplicationControl.Core;

namespace SelsaLia.Core.UI
{
    public partial class App : Application
    {
		MacroManager _macroManager;
        FieldManagers _fieldManagers; // this is our "singleton" object (for now)
        ApplicationMonitor _appMonitor = null;
        AudioMonitor _audioMonitor = null;

        public static SelsaLia_Core_UIPage CorePage { get; private set; }

        ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public App()
        {
            // Runs before InitializeComponent, so services and logging are ready before any
            // XAML-defined content is created; an unset AppContainer.Container makes startup fail
            // here.
            Initialize();

            InitializeComponent();

            SelsaLia_Core_UIPage selsaLia_Core_UIPage = AppContainer.Container.Resolve<SelsaLia_Core_UIPage>();
            MainPage = selsaLia_Core_UIPage;
            // The same page instance is exposed statically through CorePage for code that holds no
            // reference to the App.
            CorePage = selsaLia_Core_UIPage;
        }

        private void Initialize()
        {
            _fieldManagers = AppContainer.Container.Resolve<FieldManagers>();
            var fm = _fieldManagers.Macros;

            // Kick start our macro manager, awesome sauce!
            _macroManager = AppContainer.Container.Resolve<MacroManager>();
            // Each MacroCompleted event calls UpdateTextFields on _fieldManagers, which is why the
            // field managers are resolved first.
            _macroManager.MacroCompleted += MacroManager_MacroCompleted;

            ConfigureLogging();

            IAppVersion version = AppContainer.Container.Resolve<IAppVersion>();
            LogBuildInfo(version);

            InitializeMachineUserSettings();

            HelpProvider.Initialize();

            _appMonitor = AppContainer.Container.Resolve<ApplicationMonitor>();
            _appMonitor.Start();

            _audioMonitor = AppContainer.Container.Resolve<AudioMonitor>();
        }

        private void InitializeMachineUserSettings()
        {
            try
            {
                // A load failure is logged with the settings file name and startup continues.
                MachineUserSettings.LoadFromFile(false);
            }
            catch (Exception e)
            {
                _log.Error("Cannot load " + MachineUserSettings.GetFileName(), e);
            }
        }

        private void LogBuildInfo(IAppVersion version)
        {
            _log.Info($"OS Version: {version.GetOSInfo()}, App Version: {version.GetVersion()}, Build: {version.GetBuild()}");
        }

        private void ConfigureLogging()
        {
            string rootPath = "/usr/local/share/WelreVan/DesktopDictationClient";
            string logDirectory = Path.Combine(rootPath, "logs");

            DateTime now = DateTime.Now;
            // Date and time parts are not zero-padded, so 9:05:03.007 gives h9m5s3ms7; each start
            // gets its own file name down to the millisecond.
            string newFileName = $"y{now.Year}m{now.Month}d{now.Day}h{now.Hour}m{now.Minute}s{now.Second}ms{now.Millisecond}.txt";
            string newFilePath = Path.Combine(logDirectory, newFileName);

            // The capture logger writes to the timestamped file in the logs folder under a fixed
            // root path; the relative log4net.config below resolves against the process working
            // directory.
            var ddLogger = new DDCaptureLogger();
            ddLogger.SetLogFile(newFilePath);

            // Hook DDCaptureLogAppender up to DD
            Log4NetCaptureLogAppender.Logger = ddLogger;
            Log4NetCaptureLogAppender.Time2FileName = newFileName;

            // lets Log4Net know what log4net.config file to use
            log4net.Config.XmlConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()), new System.IO.FileInfo("log4net.config"));

            try
            {
                // Pruning old logs is best-effort: a failure is logged through the log4net setup
                // just configured and does not stop startup.
                ddLogger.DeleteOldLogs();
            }
            catch (Exception e)
            {
                _log.Error("Exception deleting old logs: ", e);
            }
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        void MacroManager_MacroCompleted(object sender, EventArgs e)
        {
            // Runs on whatever thread raises MacroCompleted; nothing here marshals to the UI
            // thread.
            _fieldManagers.UpdateTextFields();
        }
    }

    public static class AppContainer
    {
        /// <summary>
        /// Settable from anywhere and read without checks, so it has to hold a built container
        /// before new App() runs.
        /// </summary>
        public static IContainer Container { get; set; }
    }
}
