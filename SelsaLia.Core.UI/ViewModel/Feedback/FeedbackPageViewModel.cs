using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using ApplicationControl.Core;
using log4net;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.Feedback;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Pages.Feedback;
using SelsaLia.Core.UI.Repository;
using Xamarin.Forms;
using Category = SelsaLia.Core.UI.ViewModel.Feedback.CategorySelectViewViewModel.Category;

namespace SelsaLia.Core.UI.ViewModel.Feedback
{
    /// <summary>
    /// The feedback window: the user picks a category, describes the problem (for recognition and
    /// formatting problems with one of the recent utterances from the FeedbackDataCache), adds how
    /// often it happens, and sends. The report goes to the result annotation log as user
    /// feedback.
    /// </summary>
    public class FeedbackPageViewModel : BaseViewModel
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IWindowManager _windowManager;
        private readonly WindowPositionRepository _windowPositionRepository;
        private readonly FeedbackDataCache _feedbackDataCache;
        private readonly UserSessionDetails _sessionDetails;
        private string _windowIdentifier;
        private FeedbackPage _page;
        private View _currentView;
        private View _currentButtons;
        private Category _category;
        private View _categoryView;
        private View _categoryButtons;
        private object _categoryViewModel;
        private AdditionalInfoViewViewModel _additionalInfo;

        public FeedbackPageViewModel(IWindowManager windowManager, WindowPositionRepository windowPositionRepository, FeedbackDataCache feedbackDataCache, UserSessionDetails sessionDetails)
        {
            _windowManager = windowManager;
            _windowPositionRepository = windowPositionRepository;
            _feedbackDataCache = feedbackDataCache;
            _sessionDetails = sessionDetails;
            // This ensures CurrentView and CurrentButtons are set before the window is first
            // shown.
            ShowCategories();
        }

        public View CurrentView
        {
            get => _currentView;
            private set
            {
                _currentView = value;
                NotifyPropertyChanged(nameof(CurrentView));
            }
        }

        public View CurrentButtons
        {
            get => _currentButtons;
            private set
            {
                _currentButtons = value;
                NotifyPropertyChanged(nameof(CurrentButtons));
            }
        }

        /// <summary>
        /// The view model of the category step being shown (or last shown).
        /// </summary>
        public object CategoryViewModel => _categoryViewModel;

        public AdditionalInfoViewViewModel AdditionalInfo => _additionalInfo;

        public ICommand Close => new Command(CloseWindow);

        /// <summary>
        /// Opens the window at its stored position, or brings an open one to the front.
        /// </summary>
        public void Show(FeedbackPage page, double width, double height)
        {
            // At most one window exists: an identifier for a live window means it is already open.
            if (!string.IsNullOrEmpty(_windowIdentifier) && _windowManager.IsWindowAlive(_windowIdentifier))
            {
                _windowManager.MakeWindowFrontAndKey(_windowIdentifier);
                return;
            }

            _page = page;
            // Only the stored position is used; width and height always come from the caller. With
            // no stored location, -1 is passed for X and Y.
            var location = _windowPositionRepository.RetrieveLocation(page) ?? new Rectangle(-1, -1, width, height);
            _windowIdentifier = _windowManager.ShowModalWindow(page,
                new WindowFrame { X = location.Left, Y = location.Top, Width = width, Height = height },
                ModalWindowOptions.StandardDialog);
        }

        public void CloseWindow()
        {
            if (string.IsNullOrEmpty(_windowIdentifier))
            {
                return;
            }

            if (_page != null)
            {
                // The position is stored before the window closes.
                _windowPositionRepository.PersistLocation(_windowIdentifier, _page);
            }
            _windowManager.CloseWindow(_windowIdentifier);
            // Cleared so a second call does nothing and Show opens a new window.
            _windowIdentifier = null;
        }

        public void ShowCategories()
        {
            var view = new CategorySelectView();
            // Each call builds a new view and buttons; earlier category views are dropped.
            view.ViewModel.CategorySelected += (s, category) => OpenCategory(category);
            var buttons = new CategorySelectButtons();
            buttons.Cancel += (s, e) => CloseWindow();
            CurrentView = view;
            CurrentButtons = buttons;
        }

        public void OpenCategory(Category category)
        {
            _category = category;
            // Cleared so a report does not carry the last step of a category left with Back.
            _additionalInfo = null;
            switch (category)
            {
                case Category.RecognitionIssue:
                    var recognitionViewModel = new RecognitionIssueViewViewModel(_feedbackDataCache);
                    var recognitionButtons = new RecognitionIssueButtons();
                    recognitionButtons.Back += (s, e) => ShowCategories();
                    recognitionButtons.Cancel += (s, e) => CloseWindow();
                    recognitionButtons.Next += (s, e) => ShowAdditionalInfo();
                    // Recognition and formatting reports go through Next to the last step; general
                    // feedback sends directly.
                    ShowCategory(new RecognitionIssueView { BindingContext = recognitionViewModel }, recognitionButtons, recognitionViewModel);
                    break;
                case Category.FormattingIssue:
                    var formattingViewModel = new FormattingIssueViewViewModel(_feedbackDataCache);
                    var formattingButtons = new FormattingIssueButtons();
                    formattingButtons.Back += (s, e) => ShowCategories();
                    formattingButtons.Cancel += (s, e) => CloseWindow();
                    formattingButtons.Next += (s, e) => ShowAdditionalInfo();
                    ShowCategory(new FormattingIssueView { BindingContext = formattingViewModel }, formattingButtons, formattingViewModel);
                    break;
                default:
                    var generalView = new GeneralFeedbackView();
                    var generalButtons = new GeneralFeedbackButtons();
                    generalButtons.Back += (s, e) => ShowCategories();
                    generalButtons.Cancel += (s, e) => CloseWindow();
                    generalButtons.Send += (s, e) => Send();
                    ShowCategory(generalView, generalButtons, generalView.ViewModel);
                    break;
            }
        }

        /// <summary>
        /// Moves from a recognition or formatting report to the last step, once the report is
        /// valid.
        /// </summary>
        public bool ShowAdditionalInfo()
        {
            if (!IsValid(_categoryViewModel))
            {
                return false;
            }

            var view = new AdditionalInfoView();
            _additionalInfo = view.ViewModel;
            var buttons = new AdditionalInfoButtons();
            // Back shows the stored category view again, bound to the same view model, so its
            // input is kept.
            buttons.Back += (s, e) =>
            {
                CurrentView = _categoryView;
                CurrentButtons = _categoryButtons;
            };
            buttons.Cancel += (s, e) => CloseWindow();
            buttons.Send += (s, e) => Send();
            CurrentView = view;
            CurrentButtons = buttons;
            return true;
        }

        /// <summary>
        /// Sends the report when it is valid, then closes the window.
        /// </summary>
        public bool Send()
        {
            if (!IsValid(_categoryViewModel))
            {
                return false;
            }

            // "user" is null when there are no session details.
            var report = new Dictionary<string, string>
            {
                { "category", _category.ToString() },
                { "user", _sessionDetails?.LoginName }
            };
            switch (_categoryViewModel)
            {
                case RecognitionIssueViewViewModel recognition:
                    report["recognizedText"] = recognition.SelectedUtterance?.Text;
                    report["expectedText"] = recognition.ExpectedText;
                    break;
                case FormattingIssueViewViewModel formatting:
                    report["issueType"] = formatting.SelectedIssueType?.Title;
                    // All cached utterances are sent, one per line.
                    report["recognizedText"] = string.Join("\n", formatting.Utterances.Select(u => u.Text));
                    break;
                case GeneralFeedbackViewViewModel general:
                    report["message"] = general.Message;
                    report["contactPermission"] = general.HasContactPermission.ToString();
                    break;
            }
            // For general feedback this stays null, since OpenCategory clears it and that path has
            // no Next. Its message and permission are therefore not overwritten.
            if (_additionalInfo != null)
            {
                report["frequency"] = _additionalInfo.Frequency;
                report["message"] = _additionalInfo.Message;
                report["contactPermission"] = _additionalInfo.ContactPermissionChecked.ToString();
            }

            _log.Info($"sending {_category} feedback");
            OfflineResultAnnotationLog.Singleton.AddEventLog(ResultAnnotationLogConstants.UserFeedback, report);
            // The window closes only after the report is logged; an invalid report leaves it open.
            CloseWindow();
            return true;
        }

        private void ShowCategory(View view, View buttons, object viewModel)
        {
            _categoryView = view;
            _categoryButtons = buttons;
            _categoryViewModel = viewModel;
            CurrentView = view;
            CurrentButtons = buttons;
        }

        /// <summary>
        /// A step without a validator is always valid.
        /// </summary>
        private static bool IsValid(object viewModel)
        {
            // A null result from Validate, or a view model that is not a BaseViewModel (null
            // included), counts as valid.
            return !(viewModel is BaseViewModel baseViewModel) || baseViewModel.Validate()?.IsValid != false;
        }
    }
}
