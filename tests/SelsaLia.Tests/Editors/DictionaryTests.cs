using System;
using System.Linq;
using ApplicationControl.Core;
using Autofac;
using DesktopDictation.DictationTarget;
using HidControl.Core;
using Interop.AnyModalCaptureCLR;
using ResourceManagement;
using SelsaLia.Core;
using SelsaLia.Core.Dictionary;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.RecognizerMonitoring;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.Pages.Dictionary;
using SelsaLia.Core.UI.Repository;
using SelsaLia.Core.UI.ViewModel.Dictionary;
using Xamarin.Forms;
using Xunit;

namespace SelsaLia.Tests.Editors
{
    /// <summary>
    /// The dictionary window and its word editor, opened through the host's page factory, with the
    /// user's settings in the engine stand-in.
    /// </summary>
    [Collection("settings")]
    public class DictionaryTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with empty settings for
        /// speaker "spk".
        /// </summary>
        private readonly IUserSettings _settings = AmccFactories.RecognizerFactory.constructUserSettings("spk");
        private readonly UserSettingsMonitor _settingsMonitor = new UserSettingsMonitor(null, null, false);
        private readonly Fake _windows;
        /// <summary>
        /// Kept so that Dispose can put back the container other tests rely on.
        /// </summary>
        private readonly IContainer _previousContainer = AppContainer.Container;

        public DictionaryTests()
        {
            // NSApplication and Forms must be set up before any page is built.
            AppKit.NSApplication.Init();
            Forms.Init();
            // An earlier test in the same process may already have set the main UI thread, so it
            // is set only once.
            if (!UiThreadUtil.IsMainUiThreadSet())
                UiThreadUtil.SetMainUiThread();

            // The provider and the settings monitor get the same bundle, so both work on
            // _settings.
            var bundle = new CommonResourcesBundle(null, Fake.Create<IUserManager>(out _), _settings);
            CommonResourceProvider.Instance.SetBundle(bundle);
            ((ICommonResourceSubscriber)_settingsMonitor).UpdateCommonResources(bundle);

            // The strings returned here act as window handles. "sheet" is the one later expected
            // in the CloseWindow call.
            var windowManager = Fake.Create<IWindowManager>(out _windows);
            _windows.Answers[nameof(IWindowManager.OpenModal)] = args => "sheet";
            _windows.Answers[nameof(IWindowManager.ShowModalWindow)] = args => "dictionary";
            // Every window counts as alive, so the views never treat their window as closed.
            _windows.Answers[nameof(IWindowManager.IsWindowAlive)] = args => true;

            var session = new UserSessionDetails();
            var results = new DictationResultManager();
            var devices = new RecordingDevicesMonitor(_settingsMonitor, null, Fake.Create<IUnifiedHidHandler>(out _), null, results, null);
            var builder = new ContainerBuilder();
            builder.RegisterInstance(windowManager);
            builder.RegisterInstance(Fake.Create<IAdvancedModeIndicator>(out _));
            builder.RegisterInstance(Fake.Create<IApplicationTextFieldMonitor>(out _));
            builder.RegisterInstance(new RecordingControl(null, devices, session, new SelsaLia.Core.RecognizerMonitoring.RecordingState(), results));
            builder.RegisterInstance(devices);
            builder.RegisterInstance(results);
            builder.RegisterInstance(_settingsMonitor);
            builder.RegisterInstance(session);
            // The macOS PageFactory builds the dictionary window just as the app does.
            builder.RegisterType<SelsaLia.macOS.UI.PageFactory>().As<IPageFactory>();
            builder.RegisterType<WindowPositionRepository>();
            builder.RegisterType<MainDictionaryView>();
            builder.RegisterType<MainDictionaryViewModel>();
            builder.RegisterType<WordView>();
            // Registers every validator in the core assembly under its interfaces, so view models
            // that take validators can be resolved.
            builder.RegisterAssemblyTypes(typeof(AppSetup).Assembly).Where(t => typeof(FluentValidation.IValidator).IsAssignableFrom(t)).AsImplementedInterfaces();
            AppContainer.Container = builder.Build();
        }

        public void Dispose()
        {
            AppContainer.Container = _previousContainer;
            // An empty bundle, so that later tests do not see this test's settings.
            CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(null, null, null));
        }

        /// <summary>
        /// The word editor the last OpenModal call showed over the dictionary window.
        /// </summary>
        private WordViewModel LastWordEditor()
        {
            // OpenModal's first argument is the page shown. The cast fails if the last sheet
            // opened was not a WordView.
            return ((WordView)_windows.Calls.Last(c => c.Name == nameof(IWindowManager.OpenModal)).Args[0]).ViewModel;
        }

        /// <summary>
        /// Gives the word a spoken form as the word view's pronunciation overlay does: Change,
        /// then the spoken form, then Save in the overlay.
        /// </summary>
        private static void SaySpokenForm(WordViewModel editor, string spokenForm)
        {
            editor.ChangePronCommand.Execute(null);
            // Change switches to the Spoken tab before the overlay is filled in.
            Assert.Equal(WordTabType.Spoken, editor.SelectedTab);
            editor.SpokenFormOverlayVM.SpokenForm = spokenForm;
            editor.SpokenFormOverlayVM.SaveCommand.Execute(null);
            // Saving closes the pronunciation overlay.
            Assert.False(editor.OverlayPronChange);
        }

        [Fact]
        public void AWordAddedWithASpokenFormIsStoredAndEditingItReplacesIt()
        {
            var dictionary = AppContainer.Container.Resolve<IPageFactory>().Create<MainDictionaryView, MainDictionaryViewModel>();
            dictionary.Show();
            // The category chosen here decides the word class of words added from it.
            dictionary.ViewModel.SwitchToCategory(Category.Medications);

            dictionary.ViewModel.AddEntryCommand.Execute(null);
            var editor = LastWordEditor();
            editor.WordText = "Xarelto";
            SaySpokenForm(editor, "zah rel toe");
            editor.SaveCommand.Execute(null);

            var stored = Assert.Single(_settings.words);
            Assert.Equal("Xarelto", stored.writtenForm);
            Assert.Equal("zah rel toe", stored.spokenForm);
            Assert.Equal(Category.Medications.ToWordClass(), stored.wordClass);
            // Added words are active for dictation.
            Assert.True(stored.activeForDictation);
            var listed = Assert.Single(dictionary.ViewModel.CurrentCategory.Entries);
            // Saving closes the editor by the handle that OpenModal returned.
            Assert.Contains(_windows.Calls, c => c.Name == nameof(IWindowManager.CloseWindow) && Equals(c.Args[0], "sheet"));

            // Editing opens a new editor, preloaded with the stored spoken form.
            dictionary.ViewModel.EditEntryCommand.Execute(listed);
            editor = LastWordEditor();
            Assert.Equal("zah rel toe", editor.SpokenForm);
            SaySpokenForm(editor, "za rel toh");
            editor.SaveCommand.Execute(null);

            // Saving an edit replaces the stored word rather than adding a second one.
            stored = Assert.Single(_settings.words);
            Assert.Equal("Xarelto", stored.writtenForm);
            Assert.Equal("za rel toh", stored.spokenForm);
            // The edit keeps the word in its category.
            Assert.Equal(Category.Medications, Assert.Single(dictionary.ViewModel.CurrentCategory.Entries).GetCategory());
        }
    }
}
