/*
 * Opens the microphone setup view model in a minimizable dialog window and manages its position,
 * closing and voice commands. The window identifier is static and shared by all instances. Show
 * closes any window still alive under that identifier before opening a new one. Close saves the
 * position, closes the window and clears the identifier. The view model asks the page to close,
 * minimize or open the calibration page, which is shown as a child of this window, and key map
 * recording events from DeviceConfiguration are routed to the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Repository;
using SelsaLia.Core.UI.ViewModel;
using ApplicationControl.Core.Recording;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Pages
{
    public partial class MicrophoneSetupPage : IDisposable, IClosablePage, IPositionRestorable, IVoiceActivated
    {
        /// <summary>
        /// This identifier is shared by all instances. It is null after Close, so the next Show has
        /// nothing to close.
        /// </summary>
        private static string _windowIdentifier;

        private bool _disposed;
        private readonly WindowPositionRepository windowPositionRepository;

        public bool WindowLocationSharable => true;
        public string WindowPrefix => "DeviceConfig";
        public bool ShouldRestoreLocation => true;
        public bool ShouldPersistLocation => true;

        private IWindowManager WindowManager { get; }
        private IPageFactory PageFactory { get; }
        /// <summary>
        /// This is a direct cast: a BindingContext of another type throws, while a null
        /// BindingContext yields null.
        /// </summary>
        private MicrophoneSetupPageViewModel ViewModel => (MicrophoneSetupPageViewModel)BindingContext;

        public MicrophoneSetupPage(
            IWindowManager windowManager,
            IPageFactory pageFactory, WindowPositionRepository windowPositionRepository)
        {
            WindowManager = windowManager;
            PageFactory = pageFactory;
            this.windowPositionRepository = windowPositionRepository;
            InitializeComponent();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Show()
        {
            if (!string.IsNullOrWhiteSpace(_windowIdentifier) && WindowManager.IsWindowAlive(_windowIdentifier))
            {
                // The old window is closed without persisting its position, unlike Close().
                WindowManager.CloseWindow(_windowIdentifier);
            }

            // With no stored location, X and Y are -1 and the size comes from WidthRequest and
            // HeightRequest.
            var location = windowPositionRepository.RetrieveLocation(this) ?? new Rectangle(-1, -1, WidthRequest, HeightRequest);

            var frame = new WindowFrame
            {
                Width = location.Width,
                Height = location.Height,
                X = location.Left,
                Y = location.Top
            };

            var options = ModalWindowOptions.StandardDialog;
            options.Minimizable = true;
            options.BackgroundColor = Color.Transparent;
            options.Opaque = true;
            // The same identifier goes into the static field and the view model. The minimize
            // handler reads it from the view model.
            _windowIdentifier = ViewModel.WindowIdentifier = WindowManager.ShowModalWindow(this, frame, options);
            ViewModel.OnClosePage += (sender, e) => { Close(); };
            ViewModel.OnMinimizePage += (sender, e) => { WindowManager.MinimizeWindow(ViewModel.WindowIdentifier); };
            ViewModel.OnOpenCalibration += (sender, e) =>
            {
                var page = PageFactory.Create<MicrophoneCalibrationPage, MicrophoneCalibrationPageViewModel>();
                // The calibration window opens as a child of this window, using the static
                // identifier current when the event fires.
                page.Show(_windowIdentifier);
            };
            // The key map recording events are routed to the view model's enable and disable
            // handlers.
            DeviceConfiguration.KeyMapTB.EnableRecordingAndMappings += ViewModel.HandleEnableRecordingAndMappings;
            DeviceConfiguration.KeyMapTB.DisableRecordingAndMappings += ViewModel.HandleDisableRecordingAndMappings;
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second call does nothing. The flag is set before the view model is disposed.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            if (disposing && ViewModel != null)
            {
                ViewModel.Dispose();
            }
        }

        public bool Close()
        {
            // The position is persisted before the window is closed. Clearing the identifier
            // afterwards makes a later Show skip its close step. The method always returns true.
            windowPositionRepository.PersistLocation(_windowIdentifier, this);
            WindowManager.CloseWindow(_windowIdentifier);
            _windowIdentifier = null;
            return true;
        }

        public FieldManagerGeneric GetFieldManagerGeneric(IRecordingControl recordingControl, DictationResultManager dictationResultManager)
        {
            return new FieldManagerGeneric(recordingControl, dictationResultManager, () => IsVisible && IsEnabled);
        }

        public List<FieldCommand> VoiceCommands
        {
            get
            {
                // The only voice command is cancel or close window, which closes through Close().
                return new FieldCommand[]
                {
                    new FieldCommand("(cancel | close window)",  (o) => Close()),
                }.ToList();
            }
        }
    }
}
