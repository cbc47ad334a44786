/*
 * Drives the account settings window as a sequence of page views. With canCancel set it holds a
 * single settings page; otherwise it runs a start, a settings and a done page in that order. Each
 * page's view model raises PerformAction, which Vm_PerformAction turns into moving to the next
 * page, finishing or cancelling; finishing closes the view and raises Close. Voice commands are
 * enabled only for the current page and only while the view is active, tracked through the page
 * setter and the view's Activated and Deactivated events. SetView must supply the view before the
 * main view model's close and view-available events fire, because their handlers use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ApplicationControl.Core;
using ApplicationControl.Core.NotificationDisplay;
using ApplicationControl.Core.Recording;
using SelsaLia.Core;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.Pages.Settings;
using SelsaLia.Core.UI.UserControls.Controls.BaseClasses;
using WelreVan.Common;
using WelreVan.Common.Core;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.Settings
{
    public class AccountSettingsWizardViewModel : BaseViewModel, IRequiresView
    {
        public event Action Close;
        public event Action Minimize;
        public event Action OpenHelp;
        /// <summary>
        /// True for the standalone one-page window; CanClose then returns at once without a
        /// warning.
        /// </summary>
        private readonly bool _canCancel;
        public readonly AccountSettingsViewModel _mainViewModel;
        private readonly IAdvancedModeIndicator _advancedModeIndicator;
        /// <summary>
        /// Pages in navigation order. The index of CurrentPage in this list decides between Next
        /// and Finish.
        /// </summary>
        private readonly List<ContentView> _pages = new List<ContentView>();

        private FluencyForm _view;
        private string _windowIdentifier;
        private string _windowTitle;
        private ContentView _currentPage;
        private GenericCommand _shiftClickTitle;

        public string WindowIdentifier
        {
            get => _windowIdentifier;
            set
            {
                // The value is forwarded to the view model of the first SettingsPage in the list;
                // both constructor branches add one.
                _windowIdentifier = value;
                ((_pages.First(p => p is SettingsPage) as SettingsPage).BindingContext as SettingsViewModel).ViewModel.WindowIdentifier = value;
            }
        }

        public string WindowTitle
        {
            get => _windowTitle;
            set
            {
                _windowTitle = value;
                NotifyPropertyChanged(nameof(WindowTitle));
            }
        }

        public bool AdvancedMode
        {
            get => _mainViewModel.AdvancedMode;
            set
            {
                // Returning early keeps the title suffix from being added twice.
                if (_mainViewModel.AdvancedMode == value) return;
                _mainViewModel.AdvancedMode = value;
                if (AdvancedMode)
                {
                    // With title T and suffix S, turning the mode on gives TS, and turning it off
                    // removes S again.
                    WindowTitle += Localization.Get("Common.AdvancedModeWindowTitle");
                }
                else
                {
                    WindowTitle = WindowTitle.Replace(Localization.Get("Common.AdvancedModeWindowTitle"), "");
                }

                NotifyPropertyChanged(nameof(AdvancedMode));
            }
        }

        /// <summary>
        /// Null when there is no page or its binding context is not a wizard page, which the ?.
        /// calls rely on.
        /// </summary>
        private IWizardPage _currentWizardPage => _currentPage?.BindingContext as IWizardPage;

        public ContentView CurrentPage
        {
            get => _currentPage;
            set
            {
                // The outgoing page loses voice commands before the switch. The incoming page gets
                // them only if the view exists and is active.
                _currentWizardPage?.DisableVoiceCommands();
                _currentPage = value;
                NotifyPropertyChanged(nameof(CurrentPage));
                if (_view?.IsActive ?? false)
                    _currentWizardPage?.EnableVoiceCommands();
            }
        }

        public HelpTopicIds HelpTopicID
        {
            get => _currentWizardPage.HelpTopicID;
            // The assigned value is ignored. Setting only signals bindings to read the getter,
            // which takes the topic from the current page.
            set => NotifyPropertyChanged(nameof(HelpTopicID));
        }

        /// <summary>
        /// Created on first read. It toggles advanced mode only when the indicator's
        /// IsAdvancedModeEvent returns true.
        /// </summary>
        public GenericCommand ShiftClickTitle => _shiftClickTitle ?? (_shiftClickTitle = new GenericCommand(mapping =>
        {
            if (_advancedModeIndicator.IsAdvancedModeEvent())
            {
                AdvancedMode = !AdvancedMode;
            }
        }));

        /// <summary>
        /// Closing from the window takes the same path as a Cancel action.
        /// </summary>
        public ICommand CloseCommand => new Command(Cancel);

        public ICommand MinimizeCommand => new Command(() =>
        {
            Minimize?.Invoke();
        });

        public ICommand HelpCommand => new Command(() =>
        {
            OpenHelp?.Invoke();
        });


        public AccountSettingsWizardViewModel(AccountSettingsViewModel mainViewModel,
            IRecordingControl recordingControl,
            IPageFactory pageFactory,
            IAdvancedModeIndicator advancedModeIndicator,
            bool canCancel = true)
        {
            _advancedModeIndicator = advancedModeIndicator;
            _canCancel = canCancel;
            _mainViewModel = mainViewModel;
            // These handlers use _view, so SetView must run before either event is raised.
            _mainViewModel.CloseWindowEvent += (s, a) => { _view.Close(); };
            // View_Closed is hooked only once the main view model reports its view as available.
            _mainViewModel.ViewAvailableEvent += (s, a) => { _view.Closed += View_Closed; };

            if (canCancel)
            {
                AddPage(pageFactory.CreateContentView<SettingsPage, SettingsViewModel>(_mainViewModel, recordingControl, true));
                WindowTitle = Localization.Get("AcctSettings.Title.Standalone");
            }
            else
            {
                AddPage(pageFactory.CreateContentView<StartPage, StartViewModel>(recordingControl));
                AddPage(pageFactory.CreateContentView<SettingsPage, SettingsViewModel>(_mainViewModel, recordingControl, true));
                AddPage(pageFactory.CreateContentView<DonePage, DoneViewModel>(recordingControl));
                WindowTitle = Localization.Get("AcctSettings.Title.Wizard");
            }

            // Starts on the first page, which is the settings page in standalone mode and the
            // start page in wizard mode.
            SetCurrentPage(0);
        }

        public void SetView(FluencyForm fluencyForm)
        {
            _view = fluencyForm;
            _mainViewModel.SetView(fluencyForm);

            _view.Deactivated += (s, a) => _currentWizardPage?.DisableVoiceCommands();
            _view.Activated += (s, a) => _currentWizardPage?.EnableVoiceCommands();
            // An already active window raises no Activated event, so the current page is enabled
            // here.
            if (_view.IsActive)
            {
                _currentWizardPage.EnableVoiceCommands();
            }
        }

        public void Dispose()
        {
            // Requires that SetView has run.
            _view.Closed -= View_Closed;
            _view = null;
        }

        private void View_Closed(object sender, EventArgs e)
        {
            _mainViewModel.Dispose();
            // Each page view is disposed only if it implements IDisposable.
            _pages.ForEach(p => (p as IDisposable)?.Dispose());
        }

        #region Navigation

        /// <summary>
        /// Registers the page's navigation handler; the page's binding context must be an
        /// IWizardPage.
        /// </summary>
        private void AddPage(ContentView vm)
        {
            ((vm.BindingContext) as IWizardPage).PerformAction += Vm_PerformAction;
            _pages.Add(vm);
        }

        // Handles the Perform Form Navigation Action
        private void Vm_PerformAction(object sender, CancelEventArgs<WizardNavAction> args)
        {
            switch (args.Value)
            {
                case WizardNavAction.Next:
                    // Next on the last page (the standalone settings window has only one) finishes.
                    if (GetCurrentPageIndex() < _pages.Count - 1)
                    {
                        NextPage();
                        break;
                    }
                    goto case WizardNavAction.Finish;
                case WizardNavAction.Finish:
                    _view?.Close();
                    Close?.Invoke();
                    break;
                case WizardNavAction.Cancel:
                    Cancel();
                    break;
                default:
                    // Any action other than Next, Finish or Cancel throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private int GetCurrentPageIndex()
        {
            // Returns -1 if CurrentPage is not in the list.
            return _pages.FindIndex(p => p == CurrentPage);
        }

        private void SetCurrentPage(int index)
        {
            CurrentPage = _pages[index];
            // Refreshes the help topic binding for the page just shown.
            HelpTopicID = (CurrentPage.BindingContext as IWizardPage).HelpTopicID;
        }

        private void NextPage()
        {
            var nextIndex = GetCurrentPageIndex() + 1;
            // Vm_PerformAction calls this only when a later page exists, so the index stays in
            // range.
            CurrentPage = _pages[nextIndex];
        }

        private void PreviousPage()
        {
            var previousIndex = GetCurrentPageIndex() - 1;
            CurrentPage = _pages[previousIndex];
        }

        public bool CanClose()
        {
            // Every path returns true; the checks only decide whether a warning dialog is shown
            // first.
            if (_canCancel) return true;

            // Closing while the main view model's UI is blocked skips the warning.
            if (_mainViewModel.UiBlocked) return true;

            //See if we are on the final page.  If so, don't show the popup
            if (_pages.Count > 1 && CurrentPage == _pages.Last())
            {
                return true;
            }

            var bundle = CommonResourceProvider.Instance.GetBundle();

            // A bundle without user settings also skips the warning. In wizard mode on the start
            // page with user settings present, the dialog is shown and closing still proceeds.
            if(bundle.UserSettings == null)
                   return true;

            Notification.ShowDialog(new DialogRequest(Localization.Get("AcctSettings.Popup.WillReopen"))
            {
                Title = Localization.Get("Common.WarningDialogTitle"),
                Buttons = MessageBoxButton.OK
            });

            return true;
        }

        private void Cancel()
        {
            // Same steps as Finish: close the view if one is set, then raise Close.
            _view?.Close();
            Close?.Invoke();
        }

        #endregion
    }
}
