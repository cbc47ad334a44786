/*
 * Shows account settings as a single modal wizard window. If no live window exists, Show opens
 * one: it uses the saved location clamped to the minimum size, then gives the identifier and a
 * WizardWindow adapter to the view model and sets advanced mode. Otherwise it brings the existing
 * window to the front. In both cases it then subscribes close, minimize and help handlers and
 * enables validation on the main view model. Close and the view model's Close event share OnClose,
 * which saves the position, closes the window and raises the adapter's Closed event.
 */
using System;
using System.Collections.Generic;
using ApplicationControl.Core.Recording;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Repository;
using SelsaLia.Core.UI.UserControls.Controls.BaseClasses;
using SelsaLia.Core.UI.ViewModel.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.Settings
{
    /// <summary>
    /// What is displayed to the user as a result of logging/having logged into their account.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountSettingsWizard : ContentPage, IPositionRestorable, IVoiceActivated, IClosablePage
    {
        /// <summary>
        /// This is static, so every instance works with the same window. Show asks the window
        /// manager whether this identifier is alive to choose between opening a new window and
        /// bringing the existing one forward.
        /// </summary>
        private static string windowIdentifier = string.Empty;
        private readonly IWindowManager windowManager;
        private readonly IAdvancedModeIndicator advancedModeIndicator;
        private readonly WindowPositionRepository windowPositionRepository;
        private WizardWindow window;

        public bool WindowLocationSharable => true;

        public string WindowPrefix => "AccountSettings";

        public bool ShouldRestoreLocation => true;

        public bool ShouldPersistLocation => true;

        /// <summary>
        /// Voice close goes through the view model's CloseCommand rather than calling the page's
        /// Close directly.
        /// </summary>
        public List<FieldCommand> VoiceCommands => new List<FieldCommand>{
                new FieldCommand("(cancel | close window)", _ => ViewModel.CloseCommand.Execute(null))
            };

        private AccountSettingsWizardViewModel ViewModel => BindingContext as AccountSettingsWizardViewModel;

        public AccountSettingsWizard(IWindowManager windowManager, IAdvancedModeIndicator advancedModeIndicator, WindowPositionRepository windowPositionRepository)
        {
            InitializeComponent();
            this.windowManager = windowManager;
            this.advancedModeIndicator = advancedModeIndicator;
            this.windowPositionRepository = windowPositionRepository;

        }

        public void Show()
        {
            if (!windowManager.IsWindowAlive(windowIdentifier))
            {

                // When we're brand new we need to figure out what mode we are in; all other times
                // It'll be handled by user selection/events
                var fdAdvancedMode = advancedModeIndicator.IsAdvancedModeEvent();

                // make the window bigger and display it
                var location = windowPositionRepository.RetrieveLocation(this) ?? new Xamarin.Forms.Rectangle(0, 0, WidthRequest, HeightRequest);
                // A saved size is never allowed below the minimum. For example, a saved width of
                // 300 with MinimumWidthRequest 500 opens at 500.
                if (location.Width < MinimumWidthRequest)
                {
                    location.Width = MinimumWidthRequest;
                }
                if (location.Height < MinimumHeightRequest)
                {
                    location.Height = MinimumHeightRequest;
                }
                var options = ModalWindowOptions.StandardDialog;
                // The adapter is built before the window is shown, so its key-window handlers are
                // already on the options that ShowModalWindow receives.
                window = new WizardWindow(this, options);
                windowIdentifier = windowManager.ShowModalWindow(this,
                    new WindowFrame { X = location.Left, Y = location.Top, Width = location.Width, Height = location.Height },
                    options);
                ViewModel.WindowIdentifier = windowIdentifier;
                // The view model closes the window when the user signs out, so it gets the window
                // before anything can raise that.
                ViewModel.SetView(window);
                (BindingContext as AccountSettingsWizardViewModel).AdvancedMode = fdAdvancedMode;
                // The window is maximized only when the clamped location is exactly
                // Rectangle.Zero, meaning position and size are all zero.
                if (location == Xamarin.Forms.Rectangle.Zero)
                {
                    windowManager.MaximizeWindow(this, windowIdentifier);
                }
            }
            else
            {
                windowManager.MakeWindowFrontAndKey(windowIdentifier);
            }

            // This runs after both branches, so the handlers are attached whether the window was
            // just opened or only brought to the front.
            AccountSettingsWizardViewModel viewModel = BindingContext as AccountSettingsWizardViewModel;
            viewModel.Close += OnClose;
            viewModel.Minimize += () => windowManager.MinimizeWindow(windowIdentifier);
            viewModel.OpenHelp += OnOpenHelp;
            viewModel._mainViewModel.CanBeValidated = true;
        }

        public bool Close()
        {
            OnClose();
            return true;
        }

        public FieldManagerGeneric GetFieldManagerGeneric(IRecordingControl recordingControl, DictationResultManager dictationResultManager) => new FieldManagerGeneric(recordingControl, dictationResultManager, () =>
        {
            return IsVisible && IsEnabled;
        });

        /// <summary>
        /// The position is saved while the window still exists, then the window is closed. The
        /// adapter reports Closed last. The adapter is null if Show never opened a window.
        /// </summary>
        private void OnClose()
        {
            windowPositionRepository.PersistLocation(windowIdentifier, this);
            windowManager.CloseWindow(windowIdentifier);
            window?.RaiseClosed();
        }

        /// <summary>
        /// The wizard's window as its view model sees it: active while it is the key window, closed
        /// (once) when the page closes it.
        /// </summary>
        private class WizardWindow : FluencyForm
        {
            private readonly AccountSettingsWizard page;
            private bool isActive;

            public WizardWindow(AccountSettingsWizard page, ModalWindowOptions options)
            {
                this.page = page;
                // The flag is updated before the event is raised, so handlers that read IsActive
                // see the new state.
                options.OnWindowBecomeKey += (s, e) => { isActive = true; Activated?.Invoke(this, EventArgs.Empty); };
                options.OnKeyWindowForfeit += (s, e) => { isActive = false; Deactivated?.Invoke(this, EventArgs.Empty); };
            }

            public override event EventHandler Activated;
            public override event EventHandler Deactivated;
            public override event EventHandler Closed;

            public override bool IsActive => isActive;

            /// <summary>
            /// There is no native handle behind this adapter, so it reports zero.
            /// </summary>
            public override IntPtr Handle => IntPtr.Zero;

            /// <summary>
            /// Closing from the view model goes through the page, which ends by calling
            /// RaiseClosed.
            /// </summary>
            public override void Close() => page.Close();

            public void RaiseClosed()
            {
                // Clearing the event before invoking it means current subscribers are dropped, so
                // a later close does not call them again.
                var closed = Closed;
                Closed = null;
                closed?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnOpenHelp()
        {
            // Opens help for the topic ID held by the view model.
            HelpProvider.ShowHelp(ViewModel.HelpTopicID);
        }
    }
}
