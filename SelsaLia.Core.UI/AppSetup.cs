/*
 * Builds the Autofac dependency container for the desktop application. Currently loaded
 * application assemblies are scanned, and every concrete type in them is registered as itself.
 * Many services are then registered again with singleton lifetime, a chosen constructor or fixed
 * parameters, and Autofac's default for a service is its last registration. Activation handlers
 * wire events between the singletons. Several handlers resolve from the static
 * AppContainer.Container rather than from their own context, so that property must hold the built
 * container before those events fire. CreateContainer is the entry point, and subclasses can
 * extend RegisterDependencies.
 */
using ApplicationControl.Core;
using ApplicationControl.Core.Macros;
using ApplicationInterfaceLib.Core;
using Autofac;
using Autofac.Core;
using DesktopDictation;
using DesktopDictation.Config;
using DesktopDictation.DictationTarget;
using SelsaLia.Core.Macros;
using SelsaLia.Core.ButtonMapping.HotKey;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.RecognizerMonitoring;
using SelsaLia.Core.Specialty;
using SelsaLia.Core.SystemDai;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.ViewModel;
using HidControl.Core;
using Interop.AnyModalCaptureCLR;
using RecordingState = SelsaLia.Core.RecognizerMonitoring.RecordingState;
using log4net;
using WelreVan.Common.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ApplicationControl.Core.ActivityLog;
using ApplicationControl.Core.ApplicationState;
using ApplicationControl.Core.Remote;
using SelsaLia.Core.Feedback;
using SelsaLia.Core.UI.Converters;
using Xamarin.Forms;
using SelsaLia.Core.UI.Pages.Mapping;
using SelsaLia.Core.UI.Pages.ProfiileTraining;
using SelsaLia.Core.UI.ViewModel.Mapping;
using SelsaLia.Core.UI.ViewModel.ProfileTraining;
using SelsaLia.Core.UI.Spinner;
using Configuration.Core;
using System.Text;
using ResourceManagement.Core;
using ApplicationControl.Core.DictationHistory;
using SelsaLia.Core.ScreenScraper;
using SelsaLia.Core.Profiles;

namespace SelsaLia.Core.UI
{
    /// <summary>
    /// Holds no state of its own. It creates the container and handles one remote-application
    /// event, which it forwards to the login listener.
    /// </summary>
    public class AppSetup
    {
        /// <summary>
        /// AppDomain.GetAssemblies returns only assemblies already loaded at the time of the call.
        /// Types in an assembly that loads later are not scanned.
        /// </summary>
        private static Assembly[] GetRegistrableAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(IsRegistrableAssembly)
                .ToArray();
        }

        /// <summary>
        /// Excludes dynamic assemblies as well as framework and third-party library
        /// assemblies (System.*, Microsoft.*, Mono.*, Xamarin.*, Newtonsoft.*, SkiaSharp.*,
        /// Autofac, log4net, FluentValidation, ...) from assembly scanning.
        /// </summary>
        private static bool IsRegistrableAssembly(Assembly assembly)
        {
            // Dynamic assemblies are rejected. So is any assembly whose name cannot be read or is
            // empty, because the name checks below need it.
            if (assembly == null || assembly.IsDynamic) return false;
            string name;
            try { name = assembly.GetName().Name; }
            catch { return false; }
            if (string.IsNullOrEmpty(name)) return false;

            // Prefix checks are ordinal and case-sensitive, so "Microsoft.Extensions.Logging" is
            // rejected here. Autofac, log4net and FluentValidation are matched with Equals, so an
            // assembly named "Autofac.Extras" still passes and gets scanned.
            if (name.StartsWith("System", StringComparison.Ordinal)) return false;
            if (name.StartsWith("Microsoft", StringComparison.Ordinal)) return false;
            if (name.StartsWith("Mono", StringComparison.Ordinal)) return false;
            if (name.StartsWith("Xamarin", StringComparison.Ordinal)) return false;
            if (name.StartsWith("mscorlib", StringComparison.Ordinal)) return false;
            if (name.Equals("netstandard", StringComparison.Ordinal)) return false;
            if (name.Equals("OpenTK", StringComparison.Ordinal)) return false;
            if (name.StartsWith("Newtonsoft", StringComparison.Ordinal)) return false;
            if (name.StartsWith("SkiaSharp", StringComparison.Ordinal)) return false;
            if (name.Equals("Autofac", StringComparison.Ordinal)) return false;
            if (name.Equals("log4net", StringComparison.Ordinal)) return false;
            if (name.Equals("FluentValidation", StringComparison.Ordinal)) return false;

            return true;
        }

        /// <summary>
        /// Each call creates a new builder and a new container, so two calls give two independent
        /// sets of singletons.
        /// </summary>
        public IContainer CreateContainer()
        {
            var cb = new ContainerBuilder();

            RegisterDependencies(cb);
            return cb.Build();
        }

        /// <summary>
        /// Subclasses can override this method. Registrations made after calling the base version
        /// replace the defaults set here for the same service.
        /// </summary>
        protected virtual void RegisterDependencies(ContainerBuilder cb)
        {
            // Computed once and reused by both the plain scan and the validator scan, so the two
            // scans see the same assemblies.
            var registerableAssemblies = GetRegistrableAssemblies();
            // Gives every scanned concrete type a per-dependency registration as itself. The
            // explicit registrations below override it where they name the same type.
            cb.RegisterAssemblyTypes(registerableAssemblies).AsSelf();
            // A single Xamarin.Forms Application instance is shared by everything that resolves
            // it.
            cb.RegisterType<Xamarin.Forms.Application>().SingleInstance();
            cb.RegisterType<Spinner.Spinner>().SingleInstance();
            // Each collector is given its own new StringBuilder as the log buffer. It is exposed
            // as both the concrete type and IActivityLogCollector under one singleton, and collects
            // from the start, so the log window lists what ran before it was opened.
            cb.RegisterType<ActivityLogCollector>().AsSelf().UsingConstructor().UsingConstructor(typeof(StringBuilder)).WithParameter(new TypedParameter(typeof(StringBuilder), new StringBuilder())).As<IActivityLogCollector>().SingleInstance()
                .OnActivated(args => args.Instance.AllowCollection = true);
            // The handler is attached once, when the singleton monitor is first created. It then
            // runs on every active-application update.
            cb.RegisterType<ApplicationTextFieldMonitor>().As<IApplicationTextFieldMonitor>().SingleInstance()
                .OnActivated(args =>
                {
                    args.Instance.ActiveAppUpdated += (appTextFieldMonitor, focusAppWin, dictationAppWin, activeApp) =>
                    {
                        // Both results come from the window that receives dictation, not from the
                        // focused window.
                        var isRemote = RemoteAppManager.IsRemoteApp(dictationAppWin);
                        var remoteApp = RemoteAppManager.GetRemoteApp(dictationAppWin);
                        // Resolved from the global container each time. RecordingState is a
                        // singleton, so every update writes to the same instance.
                        var recordingState = Autofac.ResolutionExtensions.Resolve<RecordingState>(AppContainer.Container);

                        // For example, if the dictation window is remote but the active
                        // application does not report itself as remote, the server connector error
                        // becomes true. For a local dictation window both flags end up false.
                        recordingState.ConnectorErrorOnServer = isRemote && !activeApp.IsRemoteApp;
                        // A missing remote application, a missing DriverLoaded, or a Status of
                        // false all count as not loaded. Any of them sets the workstation error
                        // when the dictation window is remote.
                        recordingState.ConnectorErrorOnWorkstation = isRemote && !(remoteApp?.DriverLoaded?.Status ?? false);
                    };
                });
            // Fixes the five-parameter constructor. The interface and the concrete type resolve to
            // one shared instance.
            cb.RegisterType<RecordingControl>().UsingConstructor(typeof(FieldManagers), typeof(RecordingDevicesMonitor), typeof(UserSessionDetails), typeof(RecordingState), typeof(DictationResultManager)).As<ApplicationControl.Core.Recording.IRecordingControl>().As<RecordingControl>().SingleInstance()
                .OnActivated(args =>
                {
                    // The page factory is resolved only when the microphone setup window is requested.
                    args.Instance.ShowMicConfigWindow += (s, a) =>
                    {
                        Autofac.ResolutionExtensions.Resolve<SelsaLia.Core.UI.Pages.IPageFactory>(AppContainer.Container).Create<MicrophoneSetupPage, MicrophoneSetupPageViewModel>().Show();
                    };
                });
            // Every one of its constructor arguments is itself a singleton here, so it shares
            // state with the other components that use them.
            cb.RegisterType<RecordingStateManager>().UsingConstructor(typeof(RecordingState), typeof(RecordingDevicesMonitor), typeof(RecordingControl), typeof(MicrophoneStatus), typeof(IUnifiedHidHandler)).SingleInstance();
            cb.RegisterType(typeof(MicrophoneStatus)).SingleInstance();
            // Every scanned type that implements FluentValidation.IValidator is exposed under all
            // its interfaces. A new validator is made on each resolve.
            cb.RegisterAssemblyTypes(registerableAssemblies).Where(arg => typeof(FluentValidation.IValidator).IsAssignableFrom(arg)).InstancePerDependency().AsImplementedInterfaces();
            cb.RegisterType<DictationResultManager>().SingleInstance();

            // Registered without a lifetime, so each resolve creates a new verifier.
            cb.RegisterType<SelsaLia.Core.Profiles.CdsCredentialVerifier>().As<ApplicationControl.Core.Profile.ICredentialVerifier>();
            // One CdsFactory instance serves both the interface and the concrete type.
            cb.RegisterType<ApplicationControl.Core.CDS.CdsFactory>().As<ApplicationControl.Core.CDS.ICdsFactory>().As<ApplicationControl.Core.CDS.CdsFactory>().SingleInstance();

            cb.RegisterType<ValidWordEvaluator>().As<IValidWordEvaluator>().SingleInstance();
            cb.Register((c) => new CommandLineArgs("")).As<CommandLineArgs>(); // default arguments

            // UsingConstructor selects the constructor with exactly these parameter types. If any
            // of them cannot be resolved, resolution fails rather than falling back to another
            // constructor.
            cb.RegisterType(typeof(WindowsDictationControl)).UsingConstructor(typeof(IApplicationTextFieldMonitor), typeof(FieldManagers), typeof(RecordingControl), typeof(UserSettingsMonitor), typeof(RecordingState), typeof(TextEditorScreenScraper), typeof(ApplicationControl.Core.ApplicationState.ApplicationStateChangeManager), typeof(RemoteAppManager), typeof(SelsaLia.Core.BuiltInCommands.Client_BuiltInCommandExecutor), typeof(IPageFactory), typeof(IGraphicalUserInterface), typeof(IApplicationTextFieldFactory), typeof(IFocusTracker), typeof(DictationTextProcessing), typeof(AudioTrackerForEmr), typeof(RecordingDevicesMonitor), typeof(UserSessionDetails), typeof(SelsaLia.Core.ButtonMapping.ButtonMappingExecutor), typeof(IUnifiedHidHandler), typeof(IMouseCapture), typeof(IWindowManager), typeof(DictationResultManager), typeof(ApplicationControl.Core.IUserActivityHook)).SingleInstance();

            // InitServerConnection runs only on the first resolve. Later resolves return that same
            // connection.
            cb.Register<IServerConnection>(arg => ServerConnectionPersistence.InitServerConnection()).As<IServerConnection>().SingleInstance();
            // Keep User session across modules per instance/singleton
            cb.Register<UserSessionDetails>((arg) =>
            {
                // ensure CdsFactory singleton instantiated before dependencies
                var cdsFactory = arg.Resolve<ApplicationControl.Core.CDS.ICdsFactory>();
                // Only ServerConnection is set here. The single session instance is shared by
                // every component that takes UserSessionDetails.
                return new UserSessionDetails
                {
                    ServerConnection = arg.Resolve<IServerConnection>(), // set up a ServerConnection singleton
                }; })
                .As<UserSessionDetails>()// ensure that Autofac uses this registration for UserSessionDetails instances
                .SingleInstance();

            cb.RegisterType<ApplicationControl.Core.ActivityLog.ActivityLogCollector>().SingleInstance();
            cb.RegisterType<SelsaLia.Core.DictationTarget.ApplicationHandlerHistory>().SingleInstance();

            cb.RegisterType<RecognizerSvAMonitor>().SingleInstance();
            cb.RegisterType<MicrophoneStatus>().SingleInstance();

            // One recording state, written by the text-field monitor handler and read by the
            // recording components.
            cb.RegisterType<RecordingState>().SingleInstance();
            cb.RegisterType<DictationTextProcessing>().SingleInstance();
            cb.RegisterType(typeof(FeedbackDataCache)).UsingConstructor(typeof(IApplicationTextFieldMonitor), typeof(DictationResultManager)).SingleInstance();
            cb.RegisterType(typeof(AudioTrackerForEmr)).UsingConstructor(typeof(IApplicationTextFieldMonitor), typeof(DictationResultManager)).SingleInstance();
            cb.RegisterType<HistoryStore>().SingleInstance();
            // The boolean constructor argument is always true for this registration.
            cb.RegisterType(typeof(UserSettingsMonitor)).UsingConstructor(typeof(UserSessionDetails), typeof(ITextConversion), typeof(bool))
              .WithParameter(new TypedParameter(typeof(bool), true)).SingleInstance();

            // The boolean argument is false. Activation also resolves FieldManagers, so creating
            // the monitor creates FieldManagers and all of its dependencies first. The cast is
            // needed because a registration by Type exposes the instance as object.
            cb.RegisterType(typeof(ApplicationMonitor)).UsingConstructor(typeof(IFocusTracker), typeof(IApplicationTextFieldMonitor), typeof(RemoteAppManager), typeof(IWebSocketServer), typeof(IApplicationTextFieldFactory), typeof(ApplicationStateChangeManager), typeof(bool))
                .WithParameter(new TypedParameter(typeof(bool), false))
                .OnActivated(args => ((ApplicationMonitor)args.Instance).SetFieldManagerScript(args.Context.Resolve<FieldManagers>().Script))
                .SingleInstance();
            // The DictationTextProcessing argument is a new object built during registration, not
            // the singleton registered above. FieldManagers therefore gets its own processor.
            // constructAmeSpeechControl also runs while dependencies are being registered, whether
            // or not FieldManagers is ever resolved.
            cb.RegisterType(typeof(FieldManagers)).UsingConstructor(typeof(HistoryStore), typeof(IApplicationTextFieldMonitor), typeof(FeedbackDataCache), typeof(ApplicationControl.Core.DictationTarget.FieldExecutorAME), typeof(ApplicationHandlerHistory), typeof(ApplicationControl.Core.ApplicationState.ApplicationStateChangeManager), typeof(ApplicationControl.Core.IKeyboard), typeof(DictationTextProcessing), typeof(ApplicationControl.Core.DictationTarget.FieldExecutorTextField), typeof(ApplicationControl.Core.TextFieldTextInserter), typeof(DictationResultManager), typeof(MicrophoneStatus), typeof(IAmeSpeechControl))
                .WithParameter(new TypedParameter(typeof(DictationTextProcessing), new DictationTextProcessing(new SelsaLia.Core.DictationTarget.ValidWordEvaluator())))
                .WithParameter(new TypedParameter(typeof(IAmeSpeechControl), ApplicationControl.Core.AmccFactories.RecognizerFactory.constructAmeSpeechControl()))
                .SingleInstance();
            // Exposed only through IMacroActionExecutorFactory, which is how MacroManager receives
            // it.
            cb.RegisterType(typeof(MacMacroActionExecutorFactory)).As<IMacroActionExecutorFactory>().UsingConstructor(typeof(IBuiltInCommandExecutor), typeof(IApplicationTextFieldMonitor), typeof(ApplicationControl.Core.ActivityLog.IActivityLogCollector), typeof(IScreen), typeof(IWindow), typeof(ApplicationControl.Core.IKeyboard), typeof(IMouse), typeof(IGraphicalUserInterface), typeof(ApplicationInterfaceLib.Core.ITextConversion)).SingleInstance();
            // Three parameters are supplied by hand. FieldManagerMacros comes from the
            // FieldManagers singleton, and availability uses a new AvailabilityConverter. The
            // concrete ActivityLogCollector parameter is filled from IActivityLogCollector, so it
            // gets the collector with the StringBuilder and collection enabled.
            // IActionExecutionRequestor has no override, so Autofac supplies every registered
            // implementation, or an empty sequence if there is none.
            cb.RegisterType<MacroManager>()
              .UsingConstructor(typeof(FieldManagerMacros), typeof(IMacroActionExecutorFactory), typeof(IApplicationTextFieldMonitor), typeof(UserSettingsMonitor), typeof(ActivityLogCollector), typeof(IMacroAvailabilityDescription), typeof(RemoteAppManager), typeof(IEnumerable<IMacroExecutionRequestor>), typeof(IEnumerable<IActionExecutionRequestor>))
              .WithParameter(new ResolvedParameter(
                  (prop, c) => prop.ParameterType == typeof(FieldManagerMacros),
                  (prop, c) => c.Resolve<FieldManagers>().Macros))
              .WithParameter(new ResolvedParameter(
                  (prop, c) => prop.ParameterType == typeof(IMacroAvailabilityDescription),
                  (prop, c) => new AvailabilityConverter()))
              .WithParameter(new ResolvedParameter(
                  (prop, c) => prop.ParameterType == typeof(ActivityLogCollector),
                  (prop, c) => c.Resolve<IActivityLogCollector>()))
              .WithParameter(new ResolvedParameter(
                  (prop, c) => prop.ParameterType == typeof(IEnumerable<IMacroExecutionRequestor>),
                  (prop, c) =>
                  {
                      // The macro requestor list holds exactly one entry, the button mapping
                      // executor singleton.
                      var buttonMapping = c.Resolve<SelsaLia.Core.ButtonMapping.ButtonMappingExecutor>();
                      return new IMacroExecutionRequestor[]
                      {
                          buttonMapping
                      };
                  }))
              .SingleInstance();
            // The static CaptureFactory is read once, on first resolve, and then kept as a
            // singleton.
            cb.Register<ICaptureFactory>((c) => ApplicationControl.Core.AmccFactories.CaptureFactory).As<ICaptureFactory>().SingleInstance();
            cb.Register<RecordingDevicesMonitor>((c) =>
            {
                var recordingDeviceMonitor = new RecordingDevicesMonitor(c.Resolve<UserSettingsMonitor>(), c.Resolve<UserSessionDetails>(), c.Resolve<IUnifiedHidHandler>(), c.Resolve<IEnvironmentExt>(), c.Resolve<DictationResultManager>(), c.Resolve<ICaptureFactory>());
                // Start runs inside the factory delegate, before any consumer receives the
                // monitor. Every component therefore gets a monitor that is already started.
                recordingDeviceMonitor.Start();
                // The same window-opening handler as on RecordingControl, so either component can
                // request the microphone setup page.
                recordingDeviceMonitor.ShowMicConfigWindow += (s, a) =>
                {
                    Autofac.ResolutionExtensions.Resolve<SelsaLia.Core.UI.Pages.IPageFactory>(AppContainer.Container).Create<MicrophoneSetupPage, MicrophoneSetupPageViewModel>().Show();
                };
                return recordingDeviceMonitor;
            }).SingleInstance();
            cb.RegisterType(typeof(SpecialtyManager)).UsingConstructor(typeof(RecordingDevicesMonitor), typeof(IBenchmark), typeof(IApplicationTextFieldMonitor), typeof(UserSettingsMonitor), typeof(RecordingControl), typeof(UserSessionDetails), typeof(IEnvironmentExt), typeof(IPowerManagement)).SingleInstance();
            // The audio-marker interface and the concrete executor are one instance, so markers
            // reach the executor that FieldManagers uses.
            cb.RegisterType<ApplicationControl.Core.DictationTarget.FieldExecutorTextField>().AsSelf().As<ApplicationControl.Core.IAudioMarkerUtilizer>().SingleInstance();
            // AutoActivate creates this singleton when the container is built, without waiting for
            // a resolve. The same applies to the text-field marker manager on the next line.
            cb.RegisterType<BtnExecutorAudioMarkerManager>().SingleInstance().AutoActivate();
            cb.RegisterType<TextFieldCommandAudioMarkerManager>().SingleInstance().AutoActivate();
            // The login manager also serves as ImpersonatorLogin, sharing one instance.
            cb.RegisterType<SelsaLia.Core.Profiles.LoginManager>().As<LoginManager>().As<ImpersonatorLogin>().SingleInstance()
                .OnPreparing(obj =>
                {
                    // Resolving here creates the SpecialtyManager singleton before any
                    // LoginManager is constructed.
                    var value = obj.Context.Resolve(typeof(SpecialtyManager));
                });

            cb.RegisterType(typeof(TextEditorScreenScraper)).UsingConstructor(typeof(IApplicationTextFieldMonitor), typeof(HistoryStore)).SingleInstance();
            cb.RegisterType(typeof(SelsaLia.Core.ButtonMapping.ButtonMappingExecutor)).UsingConstructor(typeof(ApplicationControl.Core.Macros.IBuiltInCommandExecutor), typeof(SelsaLia.Core.ButtonMapping.HotKey.IHotKeyManager), typeof(RecordingDevicesMonitor), typeof(UserSettingsMonitor), typeof(RecordingState), typeof(ApplicationControl.Core.Recording.IRecordingControl), typeof(IUnifiedHidHandler), typeof(ApplicationControl.Core.IKeyboard)).SingleInstance();

            // The integer argument is 10 seconds converted to milliseconds, so 10000 is passed.
            cb.RegisterType<AudioMonitor>()
                .UsingConstructor(typeof(int), typeof(ApplicationControl.Core.UserSessionDetails), typeof(SelsaLia.Core.RecognizerMonitoring.RecordingControl), typeof(SelsaLia.Core.DictationTarget.DictationResultManager))
                .WithParameter(new TypedParameter(typeof(int), Convert.ToInt32(TimeSpan.FromSeconds(10).TotalMilliseconds))).SingleInstance();

            // The setting defaults to true when absent. If it is false, this explicit singleton
            // registration is not added.
            if (AppSettings.Get<bool>(SettingKeys.PeriodicSettingsPollingEnabled, true))
                cb.Register((c) => new UserSettingsPeriodicPolling()).SingleInstance();

            cb.RegisterType<SSOLoginListener>().SingleInstance();
            // The handler is subscribed while the singleton is being activated, before any
            // consumer receives it.
            cb.RegisterType<RemoteAppManager>().OnActivating((obj) =>
            {
                obj.Instance.SSOUserUpdated += OnSSOUserUpdated;
            }).SingleInstance();
            // One current application state, which each of its users reads.
            cb.RegisterType<ApplicationStateChangeManager>().SingleInstance();

            // for pages that register viewmodels inside of thier constructors can be registered here
            cb.RegisterType<SelsaLia.Core.UI.ViewModel.MainViewModel>();
            // Pages and view models get no lifetime, so every resolve or page creation builds a
            // new instance.
            cb.RegisterType<AuthViewModel>();
            cb.RegisterType<SelsaLia.Core.UI.Pages.Feedback.FeedbackPage>();
            cb.RegisterType<SelsaLia.Core.UI.ViewModel.Feedback.FeedbackPageViewModel>();
            cb.RegisterType<ErrorPage>();
            cb.RegisterType<ErrorPageViewModel>();
            cb.RegisterType<MessageBubblePage>();
            cb.RegisterType<MessageBubblePageViewModel>();
            cb.RegisterType<MicrophoneSetupPage>();
            cb.RegisterType<MicrophoneSetupPageViewModel>();
            cb.RegisterType<SpeechBoxPage>();
            cb.RegisterType<SpeechBoxViewModel>();
            cb.RegisterType<SpellModePage>();
            cb.RegisterType<SpellModePageViewModel>();
            cb.RegisterType<MicrophoneCalibrationPage>();
            cb.RegisterType<MicrophoneCalibrationPageViewModel>();
            cb.RegisterType<SelsaLia.Core.UI.Pages.Abbreviations.AbbreviationsPage>();
            cb.RegisterType<SelsaLia.Core.UI.ViewModel.Abbreviations.AbbreviationsPageViewModel>();
            cb.RegisterType<SelsaLia.Core.UI.Pages.MacroEditor.PasteMacroView>();
            cb.RegisterType<SelsaLia.Core.UI.ViewModel.MacroEditor.PasteMacroViewModel>();
            cb.RegisterType<ChangePasswordPage>();
            cb.RegisterType<ChangePasswordViewModel>();
            cb.RegisterType<ProfileTrainingPage>();
            cb.RegisterType<ProfileTrainingViewModel>();
            cb.RegisterType<SelsaLia.Core.UI.Pages.Mapping.MainMappingPage>();
            cb.RegisterType<SelsaLia.Core.UI.ViewModel.Mapping.MainMappingViewModel>();
            cb.RegisterType<MappingPage>();
            cb.RegisterType<MappingViewModel>();
            cb.RegisterType<SelsaLia.Core.UI.Pages.Feedback.RecognitionIssueView>();
            cb.RegisterType<SelsaLia.Core.UI.ViewModel.Feedback.RecognitionIssueViewViewModel>();
            cb.RegisterType<SelsaLia.Core.UI.Pages.Feedback.FormattingIssueView>();
            cb.RegisterType<SelsaLia.Core.UI.ViewModel.Feedback.FormattingIssueViewViewModel>();
            cb.RegisterType<SelsaLia.Core.UI.Element.TargetBar>();
            cb.RegisterType<SelsaLia.Core.UI.ViewModel.TargetBarViewModel>();
            cb.RegisterType<SelsaLia.Core.UI.Pages.ActivityLogView>();
            // The constructor takes the concrete collector type, but the value comes from
            // IActivityLogCollector. The log view therefore shows the buffer that has been
            // collecting since startup.
            cb.RegisterType<ActivityLogViewModel>().UsingConstructor(typeof(UserSessionDetails), typeof(ActivityLogCollector), typeof(IClipboard))
                  .WithParameter(
                    new ResolvedParameter(
                     (prop, c) => prop.ParameterType == typeof(ActivityLogCollector),
                     (prop, c) => c.Resolve<IActivityLogCollector>()
                     )
                   );
        }

        /// <summary>
        /// Raised by RemoteAppManager when the single sign-on user changes.
        /// </summary>
        private void OnSSOUserUpdated(object sender, SSOUserUpdatedArgs args)
        {
            // The listener call is marshalled through UiThreadUtil so that it runs on the UI
            // thread.
            UiThreadUtil.Invoke(() =>
            {
                // Resolved from the global container inside the delegate. AppContainer.Container
                // must be set by the time the event is raised.
                var ssoLoginListener = Autofac.ResolutionExtensions.Resolve<SelsaLia.Core.Profiles.SSOLoginListener>(AppContainer.Container);
                ssoLoginListener.HandleSSOUserUpdated(args);
            });
        }
    }
}
