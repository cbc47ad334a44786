using System;
using System.Collections.Generic;
using System.Linq;
using ApplicationControl.Core;
using ApplicationControl.Core.ButtonMapping.Actions;
using ApplicationControl.Core.DictationTarget;
using ApplicationControl.Core.Macros;
using ApplicationControl.Core.Recording;
using ApplicationInterfaceLib.Core;
using Autofac;
using FluentValidation;
using HidControl;
using HidControl.Core;
using Interop.AnyModalCaptureCLR;
using ResourceManagement;
using SelsaLia.Contracts.UI;
using SelsaLia.Core;
using SelsaLia.Core.ButtonMapping;
using SelsaLia.Core.ButtonMapping.HotKey;
using SelsaLia.Core.ButtonMapping.Triggers;
using SelsaLia.Core.Dictionary;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.RecognizerMonitoring;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.Pages.Abbreviations;
using SelsaLia.Core.UI.Pages.Dictionary;
using SelsaLia.Core.UI.Pages.Mapping;
using SelsaLia.Core.UI.ViewModel.Abbreviations;
using SelsaLia.Core.UI.ViewModel.Dictionary;
using SelsaLia.Core.UI.ViewModel.Mapping;
using WelreVan.Common.Core.Validation;
using Xamarin.Forms;
using Xunit;

namespace SelsaLia.Tests.Editors
{
    /// <summary>
    /// The abbreviation, dictionary and button-mapping editors, driven as their pages drive them,
    /// with the user's settings in the engine stand-in.
    /// </summary>
    [Collection("settings")]
    public class EditorTests : IDisposable
    {
        private readonly IUserSettings _settings = AmccFactories.RecognizerFactory.constructUserSettings("spk");
        private readonly UserSettingsMonitor _settingsMonitor = new UserSettingsMonitor(null, null, false);
        private readonly Fake _windows;
        private readonly Fake _userManager;
        private readonly IContainer _previousContainer = AppContainer.Container;

        /// <summary>
        /// Registers just what the abbreviation, excluded-word and mapping editors resolve. Other
        /// services are Fake instances that return defaults.
        /// </summary>
        public EditorTests()
        {
            AppKit.NSApplication.Init();
            Forms.Init();
            if (!UiThreadUtil.IsMainUiThreadSet())
                UiThreadUtil.SetMainUiThread();

            var userManager = Fake.Create<IUserManager>(out _userManager);
            var bundle = new CommonResourcesBundle(null, userManager, _settings);
            CommonResourceProvider.Instance.SetBundle(bundle);
            ((ICommonResourceSubscriber)_settingsMonitor).UpdateCommonResources(bundle);

            var windowManager = Fake.Create<IWindowManager>(out _windows);
            _windows.Answers[nameof(IWindowManager.OpenModal)] = args => "sheet";
            _windows.Answers[nameof(IWindowManager.ShowModalWindow)] = args => "window";
            _windows.Answers[nameof(IWindowManager.IsWindowAlive)] = args => true;

            var hid = Fake.Create<IUnifiedHidHandler>(out _);
            var devices = new RecordingDevicesMonitor(_settingsMonitor, null, hid, null, new DictationResultManager(), null);
            var session = new UserSessionDetails();
            var builder = new ContainerBuilder();
            builder.RegisterInstance(windowManager);
            builder.RegisterInstance(Fake.Create<IAdvancedModeIndicator>(out _));
            builder.RegisterInstance(Fake.Create<IBindingValidatorFactory>(out _));
            builder.RegisterInstance(Fake.Create<IRecordingControl>(out _));
            builder.RegisterInstance(Fake.Create<IHidHandler>(out _));
            // The mapping executor gets the real device monitor and settings monitor. Its other
            // services are Fake instances.
            builder.RegisterInstance(new ButtonMappingExecutor(Fake.Create<IBuiltInCommandExecutor>(out _), Fake.Create<IHotKeyManager>(out _), devices,
                _settingsMonitor, new SelsaLia.Core.RecognizerMonitoring.RecordingState(), Fake.Create<IRecordingControl>(out _), hid, Fake.Create<IKeyboard>(out _)));
            builder.RegisterInstance(_settingsMonitor);
            builder.RegisterInstance(session);
            // Pages come from this test's container through the local factory below.
            builder.RegisterType<EditorPageFactory>().As<IPageFactory>();
            // Registered as IValidator<ReplacementRuleViewModel>, the interface it is resolved by.
            builder.RegisterType<ReplacementRuleViewModelValidator>().As<IValidator<ReplacementRuleViewModel>>();
            builder.RegisterType<ReplacementRuleView>();
            builder.RegisterType<ExcludedWordView>();
            builder.RegisterType<MappingPage>();
            builder.RegisterType<AbbreviationsPageViewModel>();
            builder.RegisterType<MainMappingViewModel>();
            builder.RegisterType<MappingViewModel>();
            AppContainer.Container = builder.Build();
        }

        public void Dispose()
        {
            AppContainer.Container = _previousContainer;
            CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(null, null, null));
        }

        /// <summary>
        /// The page the last OpenModal call showed (the editors open as sheets).
        /// </summary>
        private T LastSheet<T>() where T : Page
        {
            return (T)_windows.Calls.Last(c => c.Name == nameof(IWindowManager.OpenModal)).Args[0];
        }

        [Fact]
        public void AnAddedAbbreviationIsSavedAndFoundBySearchAndAnEmptySourceIsRefused()
        {
            var abbreviations = AppContainer.Container.Resolve<AbbreviationsPageViewModel>();

            abbreviations.AddRuleCommand.Execute(null);
            // The rule's view model is the sheet's BindingContext.
            var rule = (ReplacementRuleViewModel)LastSheet<ReplacementRuleView>().BindingContext;
            rule.TargetText = "blood pressure";
            rule.SaveCommand.Execute(null);
            // With only a target, saving fails on SourceText and stores no rule.
            Assert.True(rule.HasErrors);
            Assert.Contains(nameof(ReplacementRuleViewModel.SourceText), rule.Errors.Keys);
            Assert.Empty(_settings.replacementRules);

            rule.SourceText = "bp";
            rule.SaveCommand.Execute(null);
            // A second rule gives the search something to leave out.
            abbreviations.AddRuleCommand.Execute(null);
            var other = (ReplacementRuleViewModel)LastSheet<ReplacementRuleView>().BindingContext;
            other.SourceText = "hr";
            other.TargetText = "heart rate";
            other.SaveCommand.Execute(null);

            var stored = Assert.Single(_settings.getReplacementRulesBySource("bp"));
            Assert.Equal("blood pressure", stored.targetText);
            // The search also matches target text: "blood" finds "bp" and leaves out "hr".
            abbreviations.SearchText = "blood";
            Assert.Equal(new[] { "bp" }, abbreviations.Rules.Select(r => r.SourceText));
        }

        [Fact]
        public void AnExcludedWordIsStoredInactiveAndAnEmptyOneIsRefused()
        {
            var session = AppContainer.Container.Resolve<UserSessionDetails>();
            // Built by hand on the monitor's word list, so a saved word lands in _settingsMonitor.
            var excluded = new ExcludedWordViewModel(session, _settingsMonitor.GetWords());
            var view = AppContainer.Container.Resolve<ExcludedWordView>();
            view.BindingContext = excluded;
            // Opened over the "dictionary" window handle.
            view.Show("dictionary");

            // Saving with no word sets an error and stores nothing.
            excluded.SaveCommand.Execute(null);
            Assert.NotNull(excluded.ErrorMessage);
            // Surrounding spaces are trimmed, so " teh " is stored as "teh".
            excluded.WordText = " teh ";
            excluded.SaveCommand.Execute(null);

            var word = Assert.Single(_settingsMonitor.GetWords());
            Assert.Equal("teh", word.WrittenForm);
            Assert.Equal(Category.ExcludedWord, word.GetCategory());
            // An excluded word is stored but inactive for dictation.
            Assert.False(word.getWrapped().activeForDictation);
            Assert.Contains(_windows.Calls, c => c.Name == nameof(IWindowManager.CloseWindow));
        }

        [Fact]
        public void AKeyboardMappingToABuiltInCommandIsSavedAndListed()
        {
            var main = AppContainer.Container.Resolve<MainMappingViewModel>();

            main.AddMappingCommand.Execute(null);
            var editor = (MappingViewModel)LastSheet<MappingPage>().BindingContext;
            // The sheet and the main view model's ChildWindow hold the same editor.
            Assert.Same(editor, main.ChildWindow.BindingContext);
            editor.TriggerDeviceType = SelsaLia.Core.ButtonMapping.TriggerDeviceType.Keyboard;
            editor.TriggerKeyStrokes.Add(new VirtualKey(FdKey.F9));
            // The keys change on the UI thread, which an earlier test may have marked as another one.
            Start.StartedProgram.WaitFor(() => editor.TriggerKeyStrokes.Count == 1);
            // The action kind and the command are chosen by index, as the pickers choose them.
            editor.SelectedActionIndex = editor.ActionKinds.IndexOf(MappingViewModel.ActionKind.BuiltInCommand);
            // The command index is the position of its id among the built-in command keys.
            editor.SelectedBuiltInCommandIndex = Array.IndexOf(ApplicationControl.Core.ButtonMapping.BuiltInCommandIds.GetKeys(), "SELECT_NEXT_FIELD");
            editor.SaveCommand.Execute(null);

            var stored = Assert.Single(_settingsMonitor.GetMappings());
            // Trigger equality compares the keys, so a new trigger with F9 equals the stored one.
            Assert.Equal(new MapTriggerKeyboard(new VirtualKey(FdKey.F9)), stored.Trigger);
            Assert.Equal("SELECT_NEXT_FIELD", ((MapActionBuiltInCommand)stored.Action).CommandId);
            var listed = Assert.Single(main.Mappings);
            Assert.Equal(stored, listed);
            // Saving clears ChildWindow.
            Assert.Null(main.ChildWindow);
        }

        /// <summary>
        /// Builds pages and view models from the container, as the macOS host's PageFactory does.
        /// </summary>
        private class EditorPageFactory : IPageFactory
        {
            public PageType Create<PageType>() where PageType : Page => AppContainer.Container.Resolve<PageType>();

            public PageType Create<PageType, ViewModel>() where PageType : Page
            {
                var page = AppContainer.Container.Resolve<PageType>();
                page.BindingContext = AppContainer.Container.Resolve<ViewModel>();
                return page;
            }

            public PageType Create<PageType, ViewModel>(params object[] viewModelArguments) where PageType : Page
            {
                // Arguments go to the view model constructor by position: index 0 fills its first
                // parameter.
                var parameters = viewModelArguments.Select((a, i) => (Autofac.Core.Parameter)new PositionalParameter(i, a)).ToArray();
                var page = AppContainer.Container.Resolve<PageType>();
                page.BindingContext = AppContainer.Container.Resolve<ViewModel>(parameters);
                return page;
            }

            /// <summary>
            /// These tests build only pages, so a content view request throws.
            /// </summary>
            public ContentViewType CreateContentView<ContentViewType, ViewModelType>() where ContentViewType : ContentView => throw new NotSupportedException();

            public ContentViewType CreateContentView<ContentViewType, ViewModelType>(params object[] viewModelArguments) where ContentViewType : ContentView => throw new NotSupportedException();
        }
    }
}
