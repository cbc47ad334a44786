/*
 * Runs a single speech box window that is shared across the app, tracked by a static flag and the
 * window id that is stored on the view model class. Show either raises the existing window or
 * opens a new one at the saved position. While the window is modal, losing focus can ask the user
 * to switch it to floating. Closing saves opacity and font size, asks for confirmation if text is
 * present, then clears state, stores the position and closes the window. The page also supplies
 * dictation voice commands and a field manager bound to its visibility.
 */
using ApplicationControl.Core;
using ApplicationControl.Core.NotificationDisplay;
using Autofac;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Repository;
using SelsaLia.Core.UI.ViewModel;
using ResourceManagement;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MessageBoxButton = ApplicationControl.Core.NotificationDisplay.MessageBoxButton;

namespace SelsaLia.Core.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SpeechBoxPage : ContentPage, IClosablePage, IPositionRestorable, IVoiceActivated, IDisposable
    {
        private readonly IWindowManager _windowManager;
        /// <summary>
        /// Provides the saved window location when the page is shown, and receives the location
        /// again in InternalClose.
        /// </summary>
        private readonly WindowPositionRepository windowPositionRepository;
        private readonly IPageFactory _pageFactory;


        /// <summary>
        /// Null when BindingContext is not a SpeechBoxViewModel; Show, Close and the focus handler
        /// use it without a check, so the binding context must be set first.
        /// </summary>
        SpeechBoxViewModel ViewModel => BindingContext as SpeechBoxViewModel;

        /// <summary>
        /// Reported to callers as the paragraph separator: a carriage return followed by a line
        /// feed.
        /// </summary>
        public string ParagraphMarker => "\r\n";

        public bool WindowLocationSharable => false;

        public string WindowPrefix => "Speechbox";
        public bool ShouldRestoreLocation => true;

        public bool ShouldPersistLocation => true;


        /// <summary>
        /// Static, so it is shared by every instance: it is set when Show opens a window and
        /// cleared at the end of InternalClose, and Show will not open a second window while it is
        /// true.
        /// </summary>
        private static bool speechBoxPresent = false;
        public static bool SpeechBoxPresent => speechBoxPresent;

        private bool _forceClose = false;
        private bool _disposed = false;
        /// <summary>
        /// Read by OnUnFocused while the window is modal: when it is false, the next focus loss
        /// only sets it to true and shows no prompt.
        /// </summary>
        public static bool CanLoseFocus { get; set; }

        public event EventHandler Closed;

        /// <summary>
        /// Starts the caret at position 0 with an empty selection.
        /// </summary>
        public SpeechBoxPage(IWindowManager windowManager, WindowPositionRepository windowPositionRepository, IPageFactory pageFactory)
        {
            InitializeComponent();
            textInput.SelectedTextRange = new NativeText.Range(0, 0);
            _windowManager = windowManager;
            _pageFactory = pageFactory;
            this.windowPositionRepository = windowPositionRepository;
        }

        /// <summary>
        /// Static, so callers without a page instance can raise the box; it resolves the window
        /// manager from the container and does nothing if no box is open.
        /// </summary>
        public static void ShowIfPresent()
        {
            if (speechBoxPresent)
            {
                UiThreadUtil.BeginInvokeIfRequired(() =>
                {
                    var windowManager = AppContainer.Container.Resolve<IWindowManager>();

                    windowManager.MakeWindowFrontAndKey(SpeechBoxViewModel.WindowIdentifier);

                });
            }
        }

        public void Show()
        {
            if (speechBoxPresent)
            {
                _windowManager.MakeWindowFrontAndKey(SpeechBoxViewModel.WindowIdentifier);
                return;
            }

            if (!speechBoxPresent)
            {
                // With no stored location it uses (-1, -1) and the requested size, but the frame
                // built below always uses a width of 580 and a height of 400; only X and Y come
                // from this rectangle.
                Rectangle rectangle = windowPositionRepository.RetrieveLocation(this) ?? new Rectangle(-1, -1, this.WidthRequest, this.HeightRequest);
                speechBoxPresent = true;

                WindowLevel windowLevel = WindowLevel.Normal;

                // The window floats above others only when it is both modal and topmost; every
                // other combination gives a normal level.
                if(this.ViewModel.IsModal && this.ViewModel.IsTopmost)
                {
                    windowLevel = WindowLevel.Floating;
                }

                // Show page
                var options = new ModalWindowOptions
                {
                    Movable = true,
                    XOffsetFromWindow = 0f,
                    YOffsetFromWindow = 0f,
                    HasShadow = true,
                    BackgroundColor = Color.Transparent,
                    CustomShape = false,
                    Opaque = false,
                    Activate = true,
                    CanBeKey = true,
                    Level = windowLevel,
                    Resizable = true,
                    OnWindowBecomeKey = OnFocused,
                    OnKeyWindowForfeit = OnUnFocused
                };

                // The id is stored statically so that ShowIfPresent, the focus handler and
                // InternalClose can address the same window.
                SpeechBoxViewModel.WindowIdentifier = _windowManager.ShowModalWindow(this, new WindowFrame { X = rectangle.Left, Y = rectangle.Top, Width = 580, Height = 400 }, options);

                // Unsubscribed in Dispose.
                ViewModel.ClosePageTriggered += OnClosePageTriggered;

            }

            // Only reached on the path that opens a new window, because the open-window case
            // returns above.
            _windowManager.MakeWindowFrontAndKey(SpeechBoxViewModel.WindowIdentifier);

        }

        /// <summary>
        /// Skips the prompt when the page is hidden, has no view model, shows the dictation bar, or
        /// has StopChangeFloating set. Close sets that flag so that focus lost while closing is
        /// ignored; it is reset here, so it suppresses just one focus loss.
        /// </summary>
        private void OnUnFocused(object sender, EventArgs e)
        {
            if(!IsVisible || ViewModel == null || ViewModel.DictationBarVisibility || ViewModel.StopChangeFloating)
            {
                if (ViewModel != null)
                {
                    ViewModel.StopChangeFloating = false;
                }
                return;
            }

            // A non-modal window may lose focus with no prompt.
            if (ViewModel.IsModal)
            {
                if (!CanLoseFocus)
                {
                    CanLoseFocus = true;
                    return;
                }

                var title = Localization.Get("Common.WarningDialogTitle");
                var message = Localization.Get("Speechbox.ChangeToFloating.Confirm");
                var okText = Localization.Get("Speechbox.ChangeToFloating");


                var cancelText = Localization.Get("Common.Cancel");

                var dialogPage = _pageFactory.Create<Dialog>();

                var viewModel = new DialogViewModel
                {
                    Title = title,
                    Message = message,
                    PositiveButtonText = okText,
                    NegativeButtonText = cancelText,
                    PositiveButtonWidth = 130
                };

                // The dialog closes on either answer; accepting makes the box neither modal nor
                // topmost and gives it focus again.
                viewModel.OnResult += (s1, result) =>
                {
                    dialogPage.Close();
                    if (result)
                    {
                        this.ViewModel.IsModal = false;
                        this.ViewModel.IsTopmost = false;
                        _windowManager.MakeWindowFrontAndKey(SpeechBoxViewModel.WindowIdentifier);
                    }
                };

                dialogPage.BindingContext = viewModel;
                // The dialog is shown against the speech box window id.
                dialogPage.Show(SpeechBoxViewModel.WindowIdentifier); ;
            }

        }

        private void OnFocused(object sender, EventArgs e)
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public bool HasUnsavedChanges()
        {
            // A null view model, or text that is empty or only whitespace, counts as no unsaved
            // changes.
            return !String.IsNullOrWhiteSpace(ViewModel?.SpeechBoxText);
        }

        /// <summary>
        /// Returns true when the window was closed and false when the user chose to keep editing.
        /// </summary>
        public bool Close()
        {
            this.ViewModel.StopChangeFloating = true;
            return PrepareClose();
        }

        private void OnClosePageTriggered(object sender, EventArgs eventArgs)
        {
            this.ViewModel.StopChangeFloating = true;
            Close();
        }

        /// <summary>
        /// Order matters: Closed is raised first, then text and target are cleared, and the
        /// location is stored while the window id still refers to an open window, before that
        /// window is closed. The static flag is reset last so Show can open a new box.
        /// </summary>
        void InternalClose()
        {
            Closed?.Invoke(this, EventArgs.Empty);
            ViewModel.SpeechBoxText = null;
            this.ViewModel.ClearTarget.Execute(null);
            windowPositionRepository.PersistLocation(SpeechBoxViewModel.WindowIdentifier, this);
            _windowManager.CloseWindow(SpeechBoxViewModel.WindowIdentifier);
            speechBoxPresent = false;
        }

        /// <summary>
        /// Opacity and font size are saved even when the user cancels the close. _forceClose or an
        /// empty text closes with no prompt.
        /// </summary>
        bool PrepareClose()
        {
            this.ViewModel.SaveOpacity();
            this.ViewModel.SaveFontSize();
            if (_forceClose || !HasUnsavedChanges())
            {
                this.ViewModel.StopChangeFloating = false;
                InternalClose();
                return true;
            }

            var request = new DialogRequest
            {
                Buttons = MessageBoxButton.YesNo,
                OverrideButtonText = new string[]
                {
                    Localization.Get("Common.CloseAnyway"),
                    Localization.Get("Common.ContinueEditing")
                },
                Title = Localization.Get("Common.WarningDialogTitle"),
                Message = Localization.Get("Speechbox.CloseWithText.Confrim")
            };

            // Button1 or Yes closes the window; any other result leaves it open.
            // StopChangeFloating is reset in both cases.
            var result = Notification.ShowDialog(request);
            this.ViewModel.StopChangeFloating = false;
            if (result == DialogResult.Button1 || result == DialogResult.Yes)
            {
                InternalClose();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Guarded by _disposed, so the handler is removed and the view model disposed only once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _disposed = true;
                ViewModel.ClosePageTriggered -= OnClosePageTriggered;
                ViewModel.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The field counts as active only while the page is both visible and enabled.
        /// </summary>
        public FieldManagerGeneric GetFieldManagerGeneric(ApplicationControl.Core.Recording.IRecordingControl recordingControl, DictationResultManager dictationResultManager)
        {
            return new FieldManagerGeneric(
                recordingControl: recordingControl,
                dictationResultManager: dictationResultManager,
                fieldActiveStateChecker: () => IsVisible && IsEnabled,
                stickyThreshold: 3);
        }

        /// <summary>
        /// Builds a new list on each read and captures the view model at that moment. The patterns
        /// accept "transfer text" or "transfer it", "cancel" or "close window", and "recall prior
        /// text"; only the transfer command uses the keep-active variant.
        /// </summary>
        public List<FieldCommand> VoiceCommands
        {
            get
            {
                SpeechBoxViewModel vm = ViewModel;

                // load custom unique commands - dynamically when view loaded
                var cmds = new List<FieldCommand>()
                {
                    new FieldCommandKeepActive
                        (
                            pattern: "( transfer ( text | it ) )",
                            action: _ => vm.TransferTextCommand.Execute(null),
                            canExecute: _ => vm.TransferTextCommand.CanExecute(null)
                        ),
                    new FieldCommand
                        (
                            pattern: "(cancel | close window)",
                            action: _ => vm.ClosePage.Execute(null),
                            canExecute: _ => IsEnabled
                        ),
                    new FieldCommand
                        (
                            pattern: "(recall prior text)",
                            action: _ => vm.RecallTextCommand.Execute(null),
                            canExecute: _ => vm.RecallTextCommand.CanExecute(null)
                        ),
                };
                return cmds;
            }
        }
    }
}
