using System.Windows.Input;
using ApplicationControl.Core;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.Pages.Feedback;
using SelsaLia.Core.UI.ViewModel.Feedback;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel
{
    /// <summary>
    /// View model of the pill's help submenu: About, the activity log and feedback. The pill sets
    /// IsLoggedIn and IsAdvancedMode each time it opens the submenu; feedback is offered only to a
    /// signed-in user.
    /// </summary>
    public class TrayHelpMenuPageViewModel : BaseViewModel
    {
        private readonly IPageFactory _pageFactory;

        private bool _isLoggedIn;
        private bool _isAdvancedMode;

        public TrayHelpMenuPageViewModel(IPageFactory pageFactory)
        {
            _pageFactory = pageFactory;

            // Each command marshals to the UI thread because the pages are created and shown
            // there, and Create is called on every use.
            OpenAbout = new Command(() => UiThreadUtil.Invoke(() =>
            {
                var about = _pageFactory.Create<AboutPage>();
                about.Show();
            }));
            OpenActivityLog = new Command(() => UiThreadUtil.Invoke(() =>
            {
                var activityLog = _pageFactory.Create<ActivityLogView, ActivityLogViewModel>();
                activityLog.Show();
            }));
            OpenFeedback = new Command(() => UiThreadUtil.Invoke(() =>
            {
                var feedback = _pageFactory.Create<FeedbackPage, FeedbackPageViewModel>();
                feedback.Show();
            }));
        }

        /// <summary>
        /// Built once in the constructor, so the bindings keep the same command instances.
        /// </summary>
        public ICommand OpenAbout { get; }
        public ICommand OpenActivityLog { get; }
        public ICommand OpenFeedback { get; }

        public bool IsLoggedIn
        {
            get => _isLoggedIn;
            set
            {
                _isLoggedIn = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsAdvancedMode
        {
            get => _isAdvancedMode;
            set
            {
                _isAdvancedMode = value;
                NotifyPropertyChanged();
            }
        }
    }
}
