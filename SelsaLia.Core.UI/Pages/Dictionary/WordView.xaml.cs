/*
 * Shows a dictionary word editor either as a standalone modal dialog or as a sheet on a parent
 * window, and lets voice commands drive it. The view model raises close and frame-update events,
 * which this page turns into window-manager calls. The view model's overlay flags decide whether
 * Close really closes and which voice commands apply; while the pronunciation overlay is open,
 * save goes to the overlay view model for the selected tab.
 */
using System.Collections.Generic;
using System.Reflection;
using ApplicationControl.Core.Recording;
using DesktopDictation.Config;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.Dictionary;
using SelsaLia.Core.Extensions;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel.Dictionary;
using SelsaLia.Contracts.UI;
using log4net;
using WelreVan.Common;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Pages.Dictionary
{
    /// <summary>
    ///     Interaction logic for WordView.xaml
    /// </summary>
    public partial class WordView : ContentPage, IVoiceActivated, IClosablePage
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IWindowManager _windowManager;
        /// <summary>
        /// Kept per instance, unlike the static identifiers of the abbreviation pages, so separate
        /// WordView instances each track their own window.
        /// </summary>
        private string _identifier;

        public WordView(IWindowManager windowManager)
        {
            _windowManager = windowManager;
            InitializeComponent();
        }

        public WordViewModel ViewModel => BindingContext as WordViewModel;

        public void Show(string parentIdentifier = null)
        {
            // Closing first means a second Show on the same instance replaces its window rather
            // than leaving two open.
            Close();

            ViewModel.CloseWindow += (sender, args) =>
            {
                Close();
            };

            // The event value picks the width: true gives 580 and false gives 420. The content is
            // laid out at that width with the current Height, then the native frame is read back,
            // given the same width and height, and pushed to the window manager.
            ViewModel.UpdateFrame += (sender, eventArgs) =>
            {
                WidthRequest = eventArgs.Value ? 580 : 420;
                ContentLayout.Layout(new Rectangle(0, 0, WidthRequest, Height));
                ForceLayout();

                WindowFrame size = _windowManager.GetWindowFrame(_identifier);
                size.Height = Height;
                size.Width = eventArgs.Value ? 580 : 420;
                _windowManager.UpdateWindowPosition(_identifier, size);
            };

            // Without a parent, the page opens as its own custom-shaped standard dialog; with one,
            // it becomes a sheet on that parent, and IsSheet tells the view model which case
            // applies.
            if (parentIdentifier == null)
            {
                ViewModel.IsSheet = false;

                ModalWindowOptions options = ModalWindowOptions.StandardDialog;
                options.CustomShape = true;

                _identifier = _windowManager.ShowModalWindow(this,
                    new WindowFrame
                    {
                        Width = WidthRequest,
                        Height = HeightRequest
                    },
                    options);
            }
            else
            {
                ViewModel.IsSheet = true;
                _identifier = _windowManager.OpenModal(this,
                    new WindowFrame { Width = WidthRequest, Height = HeightRequest }, parentIdentifier);
            }
        }

        public bool Close()
        {
            // While the pronunciation overlay is open, Close only resets the tabs and returns
            // false, so the caller knows the window stayed open.
            if (ViewModel.OverlayPronChange)
            {
                ViewModel.ResetTabs();
                return false;
            }

            if (_identifier != null && _windowManager.IsWindowAlive(_identifier))
            {
                ViewModel.Dispose();
                _windowManager.CloseWindow(_identifier);
            }

            return true;
        }

        internal void Hide()
        {
            // Fades the window out without disposing the view model or clearing the identifier, so
            // a later Close still finds it.
            _windowManager.FadeOutWindow(_identifier);
        }

        public FieldManagerGeneric GetFieldManagerGeneric(IRecordingControl recordingControl,
            DictationResultManager dictationResultManager)
        {
            return new FieldManagerGeneric(recordingControl, dictationResultManager, () => IsVisible && IsEnabled);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Set each time a new binding context arrives, so every view model attached to this
            // page validates category changes.
            ViewModel.ShouldValidateCategoryChange = true;
        }

        /// <summary>
        /// Each command pairs a spoken phrase with an action and a predicate on the view model's
        /// current state; the list is rebuilt on every read.
        /// </summary>
        public List<FieldCommand> VoiceCommands
        {
            get
            {
                var vm = ViewModel;
                var voiceCommands = new List<FieldCommand>();

                // Spell mode is offered unless the FeatureSpellMode setting is false; a missing
                // setting counts as true.
                if (AppSettings.Get(SettingKeys.FeatureSpellMode, true))
                {
                    voiceCommands.Add(new FieldCommand("spell mode | switch to spell mode | spelling mode",
                        o => vm.SpellModeCommand.Execute(null),
                        _ => !vm.OverlayPronChange && !vm.OverlaySpellMode));
                }

                voiceCommands.Add(new FieldCommand("change", o => vm.ChangePronCommand.Execute(this),
                    _ => vm.ChangePronCommand.CanExecute(this) && !vm.OverlayPronChange && !vm.OverlaySpellMode));

                // The category commands, like spell mode and change, apply only when neither the
                // pronunciation overlay nor spell mode is open.
                voiceCommands.Add(new FieldCommand("[person] (name | names)",
                    o => vm.Category = Category.Person, _ => !vm.OverlayPronChange && !vm.OverlaySpellMode));

                voiceCommands.Add(new FieldCommand("(location | locations)",
                    o => vm.Category = Category.Location,
                    _ => !vm.OverlayPronChange && !vm.OverlaySpellMode));

                voiceCommands.Add(new FieldCommand("(diagnosis | diagnoses)",
                    o => vm.Category = Category.Diagnosis, _ => !vm.OverlayPronChange && !vm.OverlaySpellMode));

                voiceCommands.Add(new FieldCommand("(medication | medications)",
                    o => vm.Category = Category.Medication,
                    _ => !vm.OverlayPronChange && !vm.OverlaySpellMode));

                voiceCommands.Add(new FieldCommand("(procedure | procedures)",
                    o => vm.Category = Category.Procedure,
                    _ => !vm.OverlayPronChange && !vm.OverlaySpellMode));

                voiceCommands.Add(new FieldCommand("other",
                    o => vm.Category = Category.Other, _ => !vm.OverlayPronChange && !vm.OverlaySpellMode));

                voiceCommands.Add(new FieldCommand("save | ok", o =>
                {
                    // Spell mode is checked first, then the overlay's selected tab. For example,
                    // with the overlay open on the Spoken tab, save goes to SpokenFormOverlayVM;
                    // with no overlay, it goes to the word's own SaveCommand.
                    if (vm.OverlaySpellMode)
                        vm.SpellingOverlayVM.SaveCommand.Execute(null);
                    else if (vm.OverlayPronChange && vm.SelectedTab == WordTabType.Written)
                        vm.WrittenFormOverlayVM.SaveCommand.Execute(null);
                    else if (vm.OverlayPronChange && vm.SelectedTab == WordTabType.Spoken)
                        vm.SpokenFormOverlayVM.SaveCommand.Execute(null);
                    else if (vm.OverlayPronChange && vm.SelectedTab == WordTabType.Voice)
                        vm.PronCollectorVM.SaveCommand.Execute(null);
                    else
                        vm.SaveCommand.Execute(null);
                }, _ => !vm.RecordingPron));

                voiceCommands.Add(new FieldCommand("(cancel | close window)", o =>
                {
                    // With the overlay open, cancel always goes to the spoken-form overlay's
                    // cancel command, whatever tab is selected; otherwise it closes the window.
                    if (vm.OverlayPronChange)
                        vm.SpokenFormOverlayVM.CancelCommand.Execute(null);
                    else
                    {
                        _log.Info("Closing window via voice command");
                        Close();
                    }
                }, _ => !vm.RecordingPron));

                // Tab commands apply only inside the overlay and only to a tab not already
                // selected; written and spoken also wait until no pronunciation is being recorded.
                voiceCommands.Add(new FieldCommand("written form", o =>
                {
                    vm.SelectedTab = WordTabType.Written;
                }, _ => vm.OverlayPronChange && vm.SelectedTab != WordTabType.Written && !vm.RecordingPron));

                voiceCommands.Add(new FieldCommand("spoken form", o =>
                {
                    vm.SelectedTab = WordTabType.Spoken;
                }, _ => vm.OverlayPronChange && vm.SelectedTab != WordTabType.Spoken && !vm.RecordingPron));

                voiceCommands.Add(new FieldCommand("record pronunciation", o =>
                {
                    // Unlike the other tab commands, this one checks that the voice tab is visible
                    // instead of the recording state.
                    vm.SelectedTab = WordTabType.Voice;
                }, _ => vm.OverlayPronChange && vm.SelectedTab != WordTabType.Voice && VoiceTab.IsVisible));

                // Retry applies only on the voice tab of the open overlay, and not while a
                // pronunciation is being recorded.
                voiceCommands.Add(new FieldCommand("try again",
                    o => vm.PronCollectorVM.RetryCommand.Execute(null),
                    _ => vm.OverlayPronChange && vm.SelectedTab == WordTabType.Voice && !vm.RecordingPron));

                return voiceCommands;
            }
        }
    }
}
