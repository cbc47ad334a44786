/*
 * Shows the main dictionary page as a resizable, minimizable modal window, restoring its last
 * saved position and saving it again when closed. Show opens the window, stores the returned
 * identifier in both a static field and the view model, then wires the view model's close,
 * minimize and resize events back to this page. Close reads that static identifier, while minimize
 * and resize read the view model's copy. Voice commands map spoken phrases to search, to adding an
 * entry, and to switching category before adding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelsaLia.Core.Dictionary;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Repository;
using SelsaLia.Core.UI.ViewModel.Dictionary;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.Dictionary
{
    /// <summary>
    /// Main dictionary view
    /// </summary>
    public partial class MainDictionaryView : ContentPage, IDisposable, IClosablePage, IPositionRestorable, IVoiceActivated
    {
        /// <summary>
        /// Window manager used to open, minimize, maximize and close the page's window.
        /// </summary>
        private IWindowManager _windowManager = null;

        /// <summary>
        /// Stores and restores the window's rectangle, keyed by this page's IPositionRestorable
        /// settings.
        /// </summary>
        private readonly WindowPositionRepository windowPositionRepository;

        /// <summary>
        /// Static, so all instances share one identifier and Show closes the window opened by any
        /// earlier Show.
        /// </summary>
        private static string _identifier;

        /// <summary>
        /// Handle item tapeped
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">ItemTappedEventArgs</param>
        public void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped item is passed as the command parameter and only executed when CanExecute
            // allows it for that item.
            if (ViewModel.EditEntryCommand.CanExecute(e.Item))
                ViewModel.EditEntryCommand.Execute(e.Item);
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:SelsaLia.Core.UI.Pages.Dictionary.MainDictionaryView"/> class.
        /// </summary>
        public MainDictionaryView(IWindowManager windowManager, WindowPositionRepository windowPositionRepository)
        {
            InitializeComponent();
            _windowManager = windowManager;
            this.windowPositionRepository = windowPositionRepository;
        }

        /// <summary>
        /// Gets the main dictionary view model
        /// </summary>
        public MainDictionaryViewModel ViewModel => BindingContext as MainDictionaryViewModel;

        /// <summary>
        /// These four members feed the position repository: WindowPrefix names the stored entry,
        /// and the flags enable both restore on Show and persist on Close.
        /// </summary>
        public bool WindowLocationSharable => true;

        public string WindowPrefix => "MainDictionary";

        public bool ShouldRestoreLocation => true;

        public bool ShouldPersistLocation => true;
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Each time the page appears, the first filtered category is selected; the count check
            // skips an empty list, where index 0 would throw.
            if (ViewModel.CategoriesFiltered.Count > 0)
            {
                ViewModel.CurrentCategory = ViewModel?.CategoriesFiltered[0];
            }
        }

        public List<FieldCommand> VoiceCommands
        {
            get
            {
                // Captures the view model when the list is built, so the lambdas act on that
                // instance even if BindingContext changes.
                MainDictionaryViewModel vm = ViewModel;
                return new FieldCommand[]
                {
                    new FieldCommand("search", o => { txtSearch.Focus(); }),
                    new FieldCommand("(add | and) [a | an] [new] [word | entry]", o => { vm.AddEntryCommand.Execute(null); }),
                    new FieldCommand("(add | and) [a | an] [new] [person] name", o =>
                    {
                        // The category is switched before AddEntryCommand runs, so the add
                        // executes with that category current; the same pattern repeats for each
                        // category phrase below, and two phrases both lead to ExcludedWord.
                        vm.SwitchToCategory(Category.Name);
                        vm.AddEntryCommand.Execute(null);
                    }),
                    new FieldCommand("(add | and) [a | an] [new] location", o =>
                    {
                        vm.SwitchToCategory(Category.Location);
                        vm.AddEntryCommand.Execute(null);
                    }),
                    new FieldCommand("(add | and) [a | an] [new] medication", o =>
                    {
                        vm.SwitchToCategory(Category.Medication);
                        vm.AddEntryCommand.Execute(null);
                    }),
                    new FieldCommand("(add | and) [a | an] [new] procedure", o =>
                    {
                        vm.SwitchToCategory(Category.Procedure);
                        vm.AddEntryCommand.Execute(null);
                    }),
                    new FieldCommand("(add | and) [a | an] [new] diagnosis", o =>
                    {
                        vm.SwitchToCategory(Category.Diagnosis);
                        vm.AddEntryCommand.Execute(null);
                    }),
                    new FieldCommand("(add | and) other", o =>
                    {
                        vm.SwitchToCategory(Category.Other);
                        vm.AddEntryCommand.Execute(null);
                    }),
                    new FieldCommand("(add | and) [a | an] [new] excluded [word | entry]", o =>
                    {
                        vm.SwitchToCategory(Category.ExcludedWord);
                        vm.AddEntryCommand.Execute(null);
                    }),
                    new FieldCommand("exclude [a | an] [new] [word | entry]", o =>
                    {
                        vm.SwitchToCategory(Category.ExcludedWord);
                        vm.AddEntryCommand.Execute(null);
                    }),
                    new FieldCommand("(cancel | close window)", o => { Close(); }),

                }.ToList();
            }
        }

        /// <summary>
        /// Show dictionary center
        /// </summary>
        public void Show()
        {
            // Closes any window still open under the shared identifier, persisting its position
            // first, so only one dictionary window exists at a time.
            Close(_identifier);
            // With no stored location, falls back to X and Y of -1 with the page's requested width
            // and height.
            var restoreWindowLocation = windowPositionRepository.RetrieveLocation(this) ?? new Rectangle(-1, -1, WidthRequest, HeightRequest);

            // Starts from the standard dialog options and turns on minimize and resize.
            var options = ModalWindowOptions.StandardDialog;
            options.Minimizable = true;
            options.Resizable = true;
            // One identifier is written to the local, the view model and the static field, because
            // Close reads the static field while resize and minimize read the view model.
            string identifier = ViewModel.WindowIdentifier = _identifier = _windowManager.ShowModalWindow(this,
                new SelsaLia.Contracts.UI.WindowFrame
                {
                    X = restoreWindowLocation.Left,
                    Y = restoreWindowLocation.Top,
                    Width = restoreWindowLocation.Width,
                    Height = restoreWindowLocation.Height,
                },
                options);

            // The fallback rectangle has X of -1, so it never equals Rectangle.Zero; only a
            // retrieved all-zero rectangle makes the window maximize here.
            if (restoreWindowLocation == Rectangle.Zero)
            {
                ResizeWindow(this, EventArgs.Empty);
            }

            // Each handler is removed before being added, so repeated Show calls leave exactly one
            // subscription per event instead of stacking duplicates.
            ViewModel.CloseWindow -= CloseButtonTapped;
            ViewModel.CloseWindow += CloseButtonTapped;
            ViewModel.MinimizeWindow -= MinimizeTapped;
            ViewModel.MinimizeWindow += MinimizeTapped;
            ViewModel.ResizeWindow -= ResizeWindow;
            ViewModel.ResizeWindow += ResizeWindow;
        }

        public void ResizeWindow(object sender, EventArgs e)
        {
            _windowManager.MaximizeWindow(this, ViewModel.WindowIdentifier);
            // IsMaximized is flipped on every call, so starting from false the first call sets it
            // true and the next sets it back to false.
            ViewModel.IsMaximized = !ViewModel.IsMaximized;
        }

        public void MinimizeTapped(object sender, EventArgs e)
        {
            _windowManager.MinimizeWindow(ViewModel.WindowIdentifier);
        }

        public void CloseButtonTapped(object sender, EventArgs e)
        {
            Close(_identifier);
        }

        public void Close(string identifier)
        {
            // A null identifier or a window that is no longer alive makes this a no-op, so calling
            // Close twice is harmless.
            if (identifier != null && _windowManager.IsWindowAlive(identifier))
            {
                // Position is saved before CloseWindow, while the identifier still refers to a
                // live window.
                windowPositionRepository.PersistLocation(identifier, this);
                _windowManager.CloseWindow(identifier);
            }
        }

        public void Dispose()
        {
            // Disposal is forwarded to the view model, so BindingContext must still hold a
            // MainDictionaryViewModel at this point.
            ViewModel.Dispose();
        }

        /// <summary>
        /// IClosablePage version: closes the shared window and reports true whether or not a window
        /// was open.
        /// </summary>
        public bool Close()
        {
            Close(_identifier);
            return true;
        }

        /// <summary>
        /// The delegate is evaluated on each call, giving the field manager the page's current
        /// visibility and enabled state.
        /// </summary>
        public FieldManagerGeneric GetFieldManagerGeneric(ApplicationControl.Core.Recording.IRecordingControl recordingControl, DictationResultManager dictationResultManager)
        {
            return new FieldManagerGeneric(recordingControl, dictationResultManager, () => IsVisible && IsEnabled);
        }

    }
}
