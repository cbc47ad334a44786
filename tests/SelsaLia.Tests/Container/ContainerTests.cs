using System;
using ApplicationControl.Core;
using ApplicationControl.Core.Macros;
using ApplicationControl.Core.NotificationDisplay;
using ApplicationInterfaceLib.Core;
using Autofac;
using Configuration.Core;
using DesktopDictation;
using DesktopDictation.DictationTarget;
using HidControl;
using HidControl.Core;
using Interop.AnyModalCaptureCLR;
using SelsaLia.Contracts.UI;
using SelsaLia.Core;
using SelsaLia.Core.BuiltInCommands;
using SelsaLia.Core.ButtonMapping.HotKey;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.Feedback;
using SelsaLia.Core.Macros;
using SelsaLia.Core.Profiles;
using SelsaLia.Core.RecognizerMonitoring;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.Layouts;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Pages;
using Xunit;

namespace SelsaLia.Tests.Container
{
    /// <summary>
    /// The test swaps the static AppContainer.Container, so it shares a collection with other
    /// settings tests, which xUnit never runs in parallel with each other.
    /// </summary>
    [Collection("settings")]
    public class ContainerTests : IDisposable
    {
        /// <summary>
        /// Captured when xUnit makes the test instance, once per test, so Dispose can put back what
        /// was there before.
        /// </summary>
        private readonly IContainer _previousContainer = AppContainer.Container;

        /// <summary>
        /// AppSetup's registrations plus what the macOS host's Setup adds after them: its platform
        /// services, here doubles, with the page factory and the client's built-in command executor real.
        /// </summary>
        private class HostSetup : AppSetup
        {
            protected override void RegisterDependencies(ContainerBuilder cb)
            {
                // Base registrations come first; Autofac takes the last registration of a service,
                // so the host's doubles below replace any default for the same service.
                base.RegisterDependencies(cb);

                cb.RegisterInstance(Fake.Create<INativeWindow>(out _)).As<INativeWindow>();
                cb.RegisterInstance(Fake.Create<IWindowManager>(out _)).As<IWindowManager>();
                cb.RegisterInstance(Fake.Create<IWindow>(out _)).As<IWindow>();
                cb.RegisterInstance(Fake.Create<IHotKeyManager>(out _)).As<IHotKeyManager>();
                cb.RegisterInstance(Fake.Create<IAdvancedModeIndicator>(out _)).As<IAdvancedModeIndicator>();
                cb.RegisterInstance(Fake.Create<IWebSocketServer>(out _)).As<IWebSocketServer>();
                cb.RegisterInstance(Fake.Create<IFocusTracker>(out _)).As<IFocusTracker>();
                cb.RegisterInstance(Fake.Create<IEnvironmentExt>(out _)).As<IEnvironmentExt>();
                cb.RegisterInstance(Fake.Create<ITextRenderer>(out _)).As<ITextRenderer>();
                // One double serves both interfaces, so code asking for either gets the same
                // handler.
                cb.RegisterInstance(Fake.Create<IUnifiedHidHandler>(out _)).As<IUnifiedHidHandler>().As<IHidHandler>();
                cb.RegisterInstance(Fake.Create<IGraphicalUserInterface>(out _)).As<IGraphicalUserInterface>();
                cb.RegisterInstance(Fake.Create<IScreen>(out _)).As<IScreen>();
                cb.RegisterInstance(Fake.Create<IClipboard>(out _)).As<IClipboard>();
                cb.RegisterInstance(Fake.Create<IKeyboard>(out _)).As<IKeyboard>();
                cb.RegisterInstance(Fake.Create<IMouse>(out _)).As<IMouse>();
                cb.RegisterInstance(Fake.Create<IDataProtection>(out _)).As<IDataProtection>();
                cb.RegisterInstance(Fake.Create<ITextConversion>(out _)).As<ITextConversion>();
                cb.RegisterInstance(Fake.Create<ICaret>(out _)).As<ICaret>();
                cb.RegisterInstance(Fake.Create<IApplicationTextFieldFactory>(out _)).As<IApplicationTextFieldFactory>();
                cb.RegisterInstance(Fake.Create<IAppWindowFactory>(out _)).As<IAppWindowFactory>();
                cb.RegisterInstance(Fake.Create<IDesktopWindow>(out _)).As<IDesktopWindow>();
                cb.RegisterInstance(Fake.Create<IMouseCapture>(out _)).As<IMouseCapture>();
                cb.RegisterType<SelsaLia.macOS.UI.PageFactory>().As<IPageFactory>().SingleInstance();
                cb.RegisterInstance(Fake.Create<INotificationDisplay>(out _)).As<INotificationDisplay>();
                cb.RegisterInstance(Fake.Create<IBenchmark>(out _)).As<IBenchmark>();
                cb.RegisterInstance(Fake.Create<IPowerManagement>(out _)).As<IPowerManagement>();
                // Registered as itself and as IBuiltInCommandExecutor with one instance, so both
                // requests give the same executor and its events reach every subscriber.
                cb.RegisterType<Client_BuiltInCommandExecutor>().As<Client_BuiltInCommandExecutor>().As<IBuiltInCommandExecutor>().SingleInstance();
            }
        }

        public void Dispose()
        {
            // Only a container made by this test is disposed; the previous one may still be in use
            // by others.
            if (AppContainer.Container != _previousContainer)
                AppContainer.Container.Dispose();
            AppContainer.Container = _previousContainer;
        }

        [Fact]
        public void TheDictationControlAndTheSharedServicesResolveOnceEach()
        {
            AppContainer.Container = new HostSetup().CreateContainer();

            var dictationControl = AppContainer.Container.Resolve<WindowsDictationControl>();

            Assert.Same(dictationControl, AppContainer.Container.Resolve<WindowsDictationControl>());
            AssertOne<RecordingControl>();
            AssertOne<FieldManagers>();
            AssertOne<MacroManager>();
            AssertOne<UserSessionDetails>();
            AssertOne<RecordingDevicesMonitor>();
            AssertOne<LoginManager>();
            AssertOne<DictationResultManager>();
            AssertOne<UserSettingsMonitor>();
            AssertOne<FeedbackDataCache>();
            AssertOne<SelsaLia.Core.ButtonMapping.ButtonMappingExecutor>();
            // The session must hold the very connection the container hands out, or sign-in state
            // would split between two connections.
            Assert.Same(AppContainer.Container.Resolve<IServerConnection>(), AppContainer.Container.Resolve<UserSessionDetails>().ServerConnection);
            // The concrete RecordingControl and its interface must be one object, not two
            // registrations.
            Assert.Same(AppContainer.Container.Resolve<RecordingControl>(), AppContainer.Container.Resolve<ApplicationControl.Core.Recording.IRecordingControl>());
        }

        /// <summary>
        /// Two resolves yielding the same object show the service is shared; a per-dependency
        /// registration would give two.
        /// </summary>
        private static void AssertOne<T>()
        {
            Assert.Same(AppContainer.Container.Resolve<T>(), AppContainer.Container.Resolve<T>());
        }
    }
}
