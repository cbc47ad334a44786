/*
 * Hosts the specialty selection view model in a resizable, minimizable dialog window and handles
 * its opening, closing and voice control. The open window's identifier is kept in the static
 * MedicalSpecialtyViewModel.WindowIdentifier, so calling Show again while that window is alive
 * only brings it to the front. Show places the window at a stored or default position. Every close
 * path goes through Close(string), which saves the position before closing. OnAppearing scrolls
 * the list to the first selected specialty.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.Repository;
using SelsaLia.Core.UI.ViewModel;
using System.Collections.Generic;
using ApplicationControl.Core;
using ApplicationControl.Core.Recording;
using SelsaLia.Core.UI.NativeWindow;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Pages
{
    public partial class MedicalSpecialtyPage : ContentPage, IClosablePage, IPositionRestorable, IVoiceActivated
    {
        private readonly IWindowManager _windowManager;
        private readonly IPageFactory _pageFactory;
        private readonly WindowPositionRepository windowPositionRepository;

        public MedicalSpecialtyPage(IWindowManager windowManager, IPageFactory pageFactory, WindowPositionRepository windowPositionRepository)
        {
            InitializeComponent();
            _windowManager = windowManager;
            _pageFactory = pageFactory;
            this.windowPositionRepository = windowPositionRepository;
        }

        public MedicalSpecialtyViewModel ViewModel => BindingContext as MedicalSpecialtyViewModel;

        /// <summary>
        /// These settings are read by the window position repository, which receives this page in
        /// RetrieveLocation and PersistLocation: the location is shared, restored on Show and saved
        /// on close.
        /// </summary>
        public bool WindowLocationSharable => true;
        public string WindowPrefix => "Specialty";
        public bool ShouldRestoreLocation => true;
        public bool ShouldPersistLocation => true;
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The view model's Close event closes the window through ViewModel_Close. It is
            // subscribed again on each appearance.
            ViewModel.Close += ViewModel_Close;
            UiThreadUtil.Invoke(async () =>
            {
                // This runs on the UI thread after a fixed 200 ms wait. If no specialty in the
                // filtered list is selected, nothing is scrolled.
                await Task.Delay(200);
                var firstSpecialty = ViewModel.SpecialtiesFiltered.FirstOrDefault(x => x.IsSpecialtySelected);
                if (firstSpecialty != null)
                {
                    SpecialtySelector.ScrollTo(firstSpecialty);
                }
            });
        }

        public void Show()
        {
            // A live window already exists, so it is raised and made key, and no second window or
            // second set of handlers is created.
            if (MedicalSpecialtyViewModel.WindowIdentifier != null && _windowManager.IsWindowAlive(MedicalSpecialtyViewModel.WindowIdentifier))
            {
                _windowManager.MakeWindowFrontAndKey(MedicalSpecialtyViewModel.WindowIdentifier);
                return;
            }

            // With no stored location, X and Y are -1 and the size comes from the page's
            // WidthRequest and HeightRequest.
            var location = windowPositionRepository.RetrieveLocation(this) ?? new Rectangle(-1, -1, WidthRequest, HeightRequest);

            var options = ModalWindowOptions.StandardDialog;
            options.Resizable = true;
            options.Minimizable = true;
            options.Activate = false;
            MedicalSpecialtyViewModel.WindowIdentifier = _windowManager.ShowModalWindow(this, new WindowFrame
            {
                X = location.Left,
                Y = location.Top,
                Width = location.Width,
                Height = location.Height
            }, options);

            // A stored location equal to Rectangle.Zero (all four values 0) is followed by
            // maximizing the window that was just opened.
            if (location == Rectangle.Zero)
            {
                _windowManager.MaximizeWindow(this, MedicalSpecialtyViewModel.WindowIdentifier);
            }

            // These handlers act on whichever window the static identifier names at the moment the
            // view model raises them.
            ViewModel.CloseWindow += (sender, e) => { Close(); };
            ViewModel.MinimizeWindow += (sender, e) => { _windowManager.MinimizeWindow(MedicalSpecialtyViewModel.WindowIdentifier); };
        }

        public void MaximizeTapped(object sender, EventArgs e)
        {
            _windowManager.MaximizeWindow(this, MedicalSpecialtyViewModel.WindowIdentifier);
        }

        public void MinimizeTapped(object sender, EventArgs e)
        {
            _windowManager.MinimizeWindow(MedicalSpecialtyViewModel.WindowIdentifier);
        }

        public void CloseButtonTapped(object sender, EventArgs e)
        {
            Close(MedicalSpecialtyViewModel.WindowIdentifier);
        }

        /// <summary>
        /// The position is persisted and the window closed only when the identifier is non-null and
        /// the window still exists. Otherwise nothing happens. All callers pass the static
        /// identifier, so the persisted window and the closed window are the same.
        /// </summary>
        private void Close(string identifier)
        {
            if (identifier != null && _windowManager.IsWindowAlive(identifier))
            {
                windowPositionRepository.PersistLocation(MedicalSpecialtyViewModel.WindowIdentifier, this);
                _windowManager.CloseWindow(identifier);
            }
        }

        private void ViewModel_Close(object sender, EventArgs e)
        {
            Close(MedicalSpecialtyViewModel.WindowIdentifier);
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is the IClosablePage entry point. It returns true even when no window was open.
        /// </summary>
        public bool Close()
        {
            Close(MedicalSpecialtyViewModel.WindowIdentifier);
            return true;
        }

        public FieldManagerGeneric GetFieldManagerGeneric(IRecordingControl recordingControl, DictationResultManager dictationResultManager)
        {
            // The predicate reads IsVisible and IsEnabled when it is invoked, not when the field
            // manager is created.
            return new FieldManagerGeneric(recordingControl, dictationResultManager, () => IsVisible && IsEnabled);
        }

        public List<FieldCommand> VoiceCommands
        {
            get
            {
                // The view model is captured when the getter runs, so a later change of
                // BindingContext does not affect commands already returned. Saying save, safe, ok
                // or apply runs OkCommand; saying cancel or close window closes the window.
                var vm = ViewModel;
                return new FieldCommand[]
                {
                    new FieldCommand("(save | safe | ok | apply)", (o) => vm.OkCommand.Execute(null)),
                    new FieldCommand("(cancel | close window)", (o) => Close())
                }.ToList();
            }
        }
    }
}
