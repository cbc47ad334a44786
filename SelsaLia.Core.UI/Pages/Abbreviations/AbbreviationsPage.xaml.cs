/*
 * Shows the abbreviations list as a resizable modal dialog, restoring its last saved frame and
 * saving it again on close. Show closes any window opened earlier and then opens a new one. It
 * stores the returned identifier in both a static field and the view model, and wires the view
 * model's close, minimize and resize events back to the window manager. Voice commands and the
 * field manager let dictation drive the page while it is visible and enabled.
 */
using System.Collections.Generic;
using System.Linq;
using ApplicationControl.Core.Recording;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Repository;
using SelsaLia.Core.UI.ViewModel.Abbreviations;
using SelsaLia.Contracts.UI;
using log4net;
using log4net.Core;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Pages.Abbreviations
{
    /// <summary>
    ///     Interaction logic for AbbreviationsPage.xaml
    /// </summary>
    public partial class AbbreviationsPage : ContentPage, IClosablePage, IPositionRestorable, IVoiceActivated
    {
        private readonly IWindowManager _windowManager;
        private readonly WindowPositionRepository windowPositionRepository;
        /// <summary>
        /// Static, so the identifier is shared by every instance of this page, and Show on any
        /// instance closes the window opened by another.
        /// </summary>
        private static string _identifier;

        public AbbreviationsPage(IWindowManager windowManager, WindowPositionRepository windowPositionRepository)
        {
            InitializeComponent();
            _windowManager = windowManager;
            this.windowPositionRepository = windowPositionRepository;
        }

        public AbbreviationsPageViewModel ViewModel => BindingContext as AbbreviationsPageViewModel;

        public bool WindowLocationSharable => true;

        public List<FieldCommand> VoiceCommands
        {
            get
            {
                // The view model is read once when the list is built, so the add command targets
                // the binding context current at that moment.
                var vm = ViewModel;
                return new List<FieldCommand>
                {
                    new FieldCommand("search", o => txtSearch.Focus()),
                    new FieldCommand("add [a | an] [[replacement] rule | entry | abbreviation]", o => vm.AddRuleCommand.Execute(null)),
                    new FieldCommand("(cancel | close window)", o => Close())
                }
                 .ToList();
            }
        }

        public string WindowPrefix => "MainAbbreviationsView";

        public void Show()
        {
            Close(_identifier); // Close the window if it's open
            // With no stored location, the frame falls back to X and Y of -1 and the page's
            // requested size.
            var awFrame = windowPositionRepository.RetrieveLocation(this) ??
                          new Rectangle(-1, -1, WidthRequest, HeightRequest);

            var options = ModalWindowOptions.StandardDialog;
            options.Resizable = true;
            options.Minimizable = true;
            string _id = ViewModel.WindowIdentifier = _identifier = _windowManager.ShowModalWindow(this,
                new WindowFrame
                {
                    X = awFrame.Left,
                    Y = awFrame.Top,
                    Width = awFrame.Width,
                    Height = awFrame.Height
                },
                options);

            // Only a stored frame equal to Rectangle.Zero reaches this maximize step, because the
            // fallback rectangle has X of -1 and so never matches.
            if (awFrame == Rectangle.Zero)
                ResizeWindow(this, System.EventArgs.Empty);

            // The close and minimize handlers are added again on each Show and never removed, so
            // repeated shows stack them.
            ViewModel.CloseWindow += (sender, args) =>
            {
                Close();
            };

            ViewModel.MinimizeWindow += (sender, args) =>
            {
                _windowManager.MinimizeWindow(_identifier);
            };

            // Removing the handler before adding it keeps exactly one ResizeWindow subscription,
            // however many times Show runs.
            ViewModel.ResizeWindow -= new System.EventHandler(ResizeWindow);
            ViewModel.ResizeWindow += new System.EventHandler(ResizeWindow);
        }

        public bool ShouldRestoreLocation => true;
        public bool ShouldPersistLocation => true;

        private void ResizeWindow(object sender, System.EventArgs args)
        {
            _windowManager.MaximizeWindow(this, _identifier);
            // IsMaximized is flipped on every call, so each resize event toggles the flag whatever
            // MaximizeWindow did.
            ViewModel.IsMaximized = !ViewModel.IsMaximized;
        }

        public void Close(string identifier)
        {
            // The location is persisted under the identifier before the window is closed; a null
            // or no longer alive identifier does nothing.
            if (identifier != null && _windowManager.IsWindowAlive(identifier))
            {
                windowPositionRepository.PersistLocation(identifier, this);
                _windowManager.CloseWindow(identifier);
            }
        }

        public bool Close()
        {
            Close(_identifier);
            return true;
        }

        public FieldManagerGeneric GetFieldManagerGeneric(IRecordingControl recordingControl,
            DictationResultManager dictationResultManager)
        {
            return new FieldManagerGeneric(recordingControl, dictationResultManager, () => IsVisible && IsEnabled, 5);
        }
    }
}
