/*
 * Shows the formatting page in one minimizable, resizable modal window, which is closed or
 * minimized from its title buttons, its view model's events or the spoken cancel or close phrase.
 * The window identifier is static, so all instances share one window. A second Show brings the
 * live window forward instead of opening another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel.Formatting;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ApplicationControl.Core.Recording;

namespace SelsaLia.Core.UI.Pages.Formatting
{
    public partial class FormattingPage : ContentPage, IClosablePage, IVoiceActivated
    {
        private IWindowManager _windowManager;
        private UserSettingsMonitor _settingsMonitor;
        /// <summary>
        /// Stays set after the window closes, and IsWindowAlive tells whether it still refers to an
        /// open window.
        /// </summary>
        private static string _windowIdentifier;

        public FormattingViewModel ViewModel => BindingContext as FormattingViewModel;

        public FormattingPage(IWindowManager windowManager, UserSettingsMonitor settingsMonitor)
        {
            InitializeComponent();
            _windowManager = windowManager;
            _settingsMonitor = settingsMonitor;
        }

        public void MinimizeTapped(object sender, EventArgs e)
        {
            _windowManager.MinimizeWindow(_windowIdentifier);
        }

        public void CloseButtonTapped(object sender, EventArgs e)
        {
            _windowManager.CloseWindow(_windowIdentifier);
        }

        public void Show()
        {
            if (_windowIdentifier != null && _windowManager.IsWindowAlive(_windowIdentifier))
            {
                _windowManager.MakeWindowFrontAndKey(_windowIdentifier);

                return;
            }

            var options = ModalWindowOptions.StandardDialog;
            options.Minimizable = true;
            options.Resizable = true;

            // The window takes the page's requested width and height, and the returned identifier
            // is kept both in the view model and in the shared field.
            ViewModel.WindowIdentifier = _windowManager.ShowModalWindow(this, new Contracts.UI.WindowFrame { Width = WidthRequest, Height = HeightRequest }, options);
            _windowIdentifier = ViewModel.WindowIdentifier;

            ViewModel.CloseWindow += (sender, e) =>
            {
                Close();
            };

            ViewModel.MinimizeWindow += (sender, e) =>
            {
                _windowManager.MinimizeWindow(_windowIdentifier);
            };
        }

        /// <summary>
        /// Returns true whether or not there was an open window to close.
        /// </summary>
        public bool Close()
        {
            if (_windowIdentifier != null && _windowManager.IsWindowAlive(_windowIdentifier))
            {
                _windowManager.CloseWindow(_windowIdentifier);
            }

            return true;
        }

        public FieldManagerGeneric GetFieldManagerGeneric(IRecordingControl recordingControl, DictationResultManager dictationResultManager)
        {
            // The lambda reads IsVisible and IsEnabled each time it is invoked, not once when the
            // manager is created.
            return new FieldManagerGeneric(recordingControl, dictationResultManager, () => IsVisible && IsEnabled);
        }

        /// <summary>
        /// A new list is built on every read.
        /// </summary>
        public List<FieldCommand> VoiceCommands => new FieldCommand[]
        {
            new FieldCommand("(cancel | close window)", o => Close()),
        }.ToList();
    }
}
