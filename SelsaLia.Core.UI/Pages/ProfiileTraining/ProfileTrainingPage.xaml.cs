/*
 * Presents profile training as a modal window whose position is restored from, and saved to, a
 * WindowPositionRepository. Show first closes any existing window and wires the view model's
 * minimize and close events. It then opens a standard dialog whose key-window events turn the
 * current capture view's enrollment controller off and on. Close saves the position before
 * closing, but only if the window manager still reports the window alive. The voice command and
 * the field manager predicate let dictation close the window, and act only while the page is
 * visible and enabled.
 */
using System;
using System.Collections.Generic;
using ApplicationControl.Core.Recording;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Repository;
using SelsaLia.Core.UI.ViewModel.ProfileTraining;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.ProfiileTraining
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileTrainingPage : ContentPage, IDisposable, IClosablePage, IPositionRestorable, IVoiceActivated
    {
        private bool _disposed;
        private readonly IWindowManager _windowManager;
        private readonly WindowPositionRepository windowPositionRepository;
        /// <summary>
        /// This field is static, so it is shared by every instance. Close or Minimize on any
        /// instance acts on the window shown most recently.
        /// </summary>
        private static string _windowIdentifier;

        public ProfileTrainingViewModel ViewModel => BindingContext as ProfileTrainingViewModel;

        public bool WindowLocationSharable => true;

        public string WindowPrefix => "ProfileTraining";

        public bool ShouldRestoreLocation => true;

        public bool ShouldPersistLocation => true;

        /// <summary>
        /// Each read builds a new list holding one command, whose action calls Close.
        /// </summary>
        public List<FieldCommand> VoiceCommands => new List<FieldCommand>{
            new FieldCommand("(cancel | close window)", o => Close())
        };

        public ProfileTrainingPage(IWindowManager windowManager, WindowPositionRepository windowPositionRepository)
        {
            _windowManager = windowManager;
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
            // Closing first means a repeated Show replaces the previous window instead of adding a
            // second one. The old window's position is saved on the way out.
            Close();

            ViewModel.OnMinimize += Minimize;
            ViewModel.OnClose += () => Close();

            // Without a saved location, the window is placed at -1,-1. In either case only the
            // saved X and Y are used below, because the frame's size always comes from
            // WidthRequest and HeightRequest.
            var location = windowPositionRepository.RetrieveLocation(this) ?? new Rectangle(-1, -1, WidthRequest, HeightRequest);

            var options = ModalWindowOptions.StandardDialog;
            // Enrollment is switched off when the window loses key status and on again when it
            // regains it. This happens only while the current view is a TrainingCaptureView.
            options.OnKeyWindowForfeit += HandleKeyForfeit;
            options.OnWindowBecomeKey += HandleBecomeKey;
            _windowIdentifier = _windowManager.ShowModalWindow(this, new WindowFrame { X = location.Left, Y = location.Top, Width = WidthRequest, Height = HeightRequest }, options);
        }

        public FieldManagerGeneric GetFieldManagerGeneric(IRecordingControl recordingControl, DictationResultManager dictationResultManager) => new FieldManagerGeneric(recordingControl, dictationResultManager, () =>
        {
            // Dictation treats the page as a target only while it is both visible and enabled.
            return IsVisible && IsEnabled;
        });

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes sure the view model is disposed at most once, however many times
            // Dispose is called.
            if (disposing && !_disposed)
            {
                ViewModel?.Dispose();
                _disposed = true;
            }
        }

        private void HandleKeyForfeit(object sender, EventArgs args)
        {
            if (ViewModel?.CurrentView is TrainingCaptureView currentView)
            {
                currentView.ViewModel.CaptureTrainingViewModel.EnrollmentController.SetEnabled(false);
            }
        }

        private void HandleBecomeKey(object sender, EventArgs args)
        {
            if (ViewModel?.CurrentView is TrainingCaptureView currentView)
            {
                currentView.ViewModel.CaptureTrainingViewModel.EnrollmentController.SetEnabled(true);
            }
        }

        private void Minimize()
        {
            _windowManager.MinimizeWindow(_windowIdentifier);
        }

        public bool Close()
        {
            // The identifier is null before any Show. The liveness check skips saving the position
            // and closing when the window is already gone.
            if (_windowIdentifier != null)
            {
                if (_windowManager.IsWindowAlive(_windowIdentifier))
                {
                    windowPositionRepository.PersistLocation(_windowIdentifier, this);
                    _windowManager.CloseWindow(_windowIdentifier);
                }
            }
            return true;
        }
    }
}
