/*
 * Shows the microphone calibration view model in a modal window under a parent window and ties
 * dictation to window focus. Show wires the view model's close, support and save-state events and
 * opens the window inside a UI thread callback. Dispose removes the close and support handlers and
 * disposes the view model. Gaining focus uncovers the calibration text and enables dictation;
 * losing focus dims the text again and disables dictation.
 */
using System;
using ApplicationControl.Core;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel;

namespace SelsaLia.Core.UI.Pages
{
    public partial class MicrophoneCalibrationPage : IDisposable
	{
		private bool _disposed;
		private string _windowIdentifier;
		private readonly IWindowManager windowManager;

		public MicrophoneCalibrationPageViewModel ViewModel => BindingContext as MicrophoneCalibrationPageViewModel;

        public MicrophoneCalibrationPage(IWindowManager windowManager)
        {
            InitializeComponent();
            this.windowManager = windowManager;
        }

        public void Show(string parentIdentifier)
        {
            // Event wiring and opening happen inside this UI thread callback, and
            // _windowIdentifier is assigned only there.
            UiThreadUtil.BeginInvokeIfRequired(() =>
            {
                ViewModel.OnClosePage += CloseWindow;
                ViewModel.OnOpenSupportWebPage += OpenSupport;
                ViewModel.CanSaveChanged += () => SaveButton.IsEnabled = ViewModel.CanSave;
                // Save stays disabled until the view model raises CanSaveChanged, which copies
                // CanSave to the button.
                SaveButton.IsEnabled = false;
                _windowIdentifier = windowManager.OpenModal(this, new WindowFrame { Width = WidthRequest, Height = HeightRequest }, parentIdentifier, OnFocused, OnUnFocused);
            });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Handlers are removed and the view model disposed only when not yet disposed and
            // disposing is true. _disposed is set in both cases.
            if (!_disposed & disposing)
            {
                ViewModel.OnClosePage -= CloseWindow;
                ViewModel.OnOpenSupportWebPage -= OpenSupport;
                ViewModel.Dispose();
            }

            _disposed = true;
        }

        private void CloseWindow(object sender, EventArgs e)
        {
            // This closes the window whose identifier was stored when Show opened it.
            windowManager.CloseWindow(_windowIdentifier);
        }

        private void OpenSupport(object sender, EventArgs e)
        {
            HelpProvider.ShowHelp(HelpTopicIds.EnrollmentFailedHelp);
        }

        private void OnFocused()
        {
            calibrationTextCover.Opacity = 0;
            ViewModel.EnrollmentDictationView.ViewModel.IsDictationEnabled = true;
        }

        private void OnUnFocused()
        {
            // An opacity of 0.8 dims the text while the window is unfocused.
            calibrationTextCover.Opacity = 0.8;
            ViewModel.EnrollmentDictationView.ViewModel.IsDictationEnabled = false;
        }
    }
}
