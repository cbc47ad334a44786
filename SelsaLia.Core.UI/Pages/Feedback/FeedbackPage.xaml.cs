/*
 * Hosts the feedback form as a closable, position-restoring page that can also be driven by voice.
 * Opening and closing are passed to FeedbackPageViewModel: Show hands it this page and the
 * requested size, and Close asks it to close the window. The IPositionRestorable members give the
 * position repository a prefix and enable both restoring and persisting the window location. The
 * only spoken command closes the window through the view model's Close command.
 */
using System.Collections.Generic;
using System.Linq;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Repository;
using SelsaLia.Core.UI.ViewModel.Feedback;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.Feedback
{
    public partial class FeedbackPage : ContentPage, IClosablePage, IPositionRestorable, IVoiceActivated
    {
        /// <summary>
        /// Window manager and position repository are stored from the constructor; the shown
        /// members pass opening and closing to the view model instead of using them directly.
        /// </summary>
        private readonly IWindowManager _windowManager;

        private readonly WindowPositionRepository windowPositionRepository;

        private static string windowIdentifier = string.Empty;

        /// <summary>
        /// Yields null when BindingContext is not a FeedbackPageViewModel, so Show, Close and the
        /// voice command require it set.
        /// </summary>
        private FeedbackPageViewModel ViewModel => BindingContext as FeedbackPageViewModel;

        public bool WindowLocationSharable => true;

        /// <summary>
        /// Name under which the repository stores this window's position; both restore and persist
        /// are enabled below.
        /// </summary>
        public string WindowPrefix => "SubmitFeedback";

        public bool ShouldRestoreLocation => true;

        public bool ShouldPersistLocation => true;

        public FeedbackPage(IWindowManager windowManager, WindowPositionRepository windowPositionRepository)
        {
            InitializeComponent();
            _windowManager = windowManager;
            this.windowPositionRepository = windowPositionRepository;
        }

        public void Show()
        {
            // The view model opens the window itself, using this page as content and its requested
            // width and height as the size.
            ViewModel.Show(this, WidthRequest, HeightRequest);
        }

        public bool Close()
        {
            // Always reports true, whatever the view model does when closing.
            ViewModel.CloseWindow();
            return true;
        }

        /// <summary>
        /// The visibility delegate is evaluated each time it is called, so the field manager sees
        /// the page's current IsVisible and IsEnabled.
        /// </summary>
        public FieldManagerGeneric GetFieldManagerGeneric(ApplicationControl.Core.Recording.IRecordingControl recordingControl, DictationResultManager dictationResultManager)
        {
            return new FieldManagerGeneric(recordingControl, dictationResultManager, () => IsVisible && IsEnabled);
        }

        /// <summary>
        /// The close command's lambda reads ViewModel when the phrase is spoken, not when the list
        /// is built.
        /// </summary>
        public List<FieldCommand> VoiceCommands
        {
            get
            {
                FeedbackPageViewModel vm = ViewModel;
                return new FieldCommand[]
                {
                    new FieldCommand("(cancel | close window)", o => { ViewModel.Close.Execute(null); })
                }.ToList();
            }
        }
    }
}
