using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ApplicationControl.Core;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.Pages.Abbreviations;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.Abbreviations
{
    /// <summary>
    /// The user's abbreviations (replacement rules) as stored in the current settings, narrowed by
    /// the search text; adding one opens the rule editor over this window.
    /// </summary>
    public class AbbreviationsPageViewModel : BaseViewModel
    {
        private readonly IPageFactory _pageFactory;
        private readonly UserSessionDetails _sessionDetails;
        private readonly UserSettingsMonitor _settingsMonitor;
        private List<ReplacementRuleViewModel> _allRules = new List<ReplacementRuleViewModel>();
        private string _searchText;
        private bool _isMaximized;

        public event EventHandler CloseWindow;
        public event EventHandler MinimizeWindow;
        public event EventHandler ResizeWindow;

        public string WindowIdentifier { get; set; }

        public bool IsMaximized
        {
            get => _isMaximized;
            set
            {
                _isMaximized = value;
                NotifyPropertyChanged(nameof(IsMaximized));
            }
        }

        /// <summary>
        /// The rules whose source or target text contains the search text, ignoring case.
        /// </summary>
        public ObservableCollection<ReplacementRuleViewModel> Rules { get; } = new ObservableCollection<ReplacementRuleViewModel>();

        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                NotifyPropertyChanged(nameof(SearchText));
                ApplySearch();
            }
        }

        public ICommand AddRuleCommand => new Command(ShowNewRule);

        public ICommand ClosePage => new Command(() => CloseWindow?.Invoke(this, EventArgs.Empty));

        public ICommand MinimizePage => new Command(() => MinimizeWindow?.Invoke(this, EventArgs.Empty));

        public ICommand MaximizePage => new Command(() => ResizeWindow?.Invoke(this, EventArgs.Empty));

        public AbbreviationsPageViewModel(IPageFactory pageFactory, UserSessionDetails sessionDetails, UserSettingsMonitor settingsMonitor)
        {
            _pageFactory = pageFactory;
            _sessionDetails = sessionDetails;
            _settingsMonitor = settingsMonitor;
            _settingsMonitor.ChangeDetected += (sender, args) => UiThreadUtil.BeginInvokeIfRequired(LoadRules);

            LoadRules();
        }

        /// <summary>
        /// Reads the rules again from the current settings; hidden rules are not listed.
        /// </summary>
        public void LoadRules()
        {
            var rules = CommonResourceProvider.CurrentUserSettings?.replacementRules ?? new Interop.AnyModalCaptureCLR.IReplacementRule[0];
            var all = new List<ReplacementRuleViewModel>();
            all.AddRange(rules.Where(r => !r.hidden).Select(r => new ReplacementRuleViewModel(_sessionDetails, all, r)));
            _allRules = all;
            ApplySearch();
        }

        private void ApplySearch()
        {
            Rules.Clear();
            foreach (var rule in _allRules.Where(Matches).OrderBy(r => r.SourceText, StringComparer.CurrentCultureIgnoreCase))
            {
                Rules.Add(rule);
            }
        }

        private bool Matches(ReplacementRuleViewModel rule)
        {
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                return true;
            }

            var search = SearchText.Trim();
            return (rule.SourceText ?? string.Empty).IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0
                   || (rule.TargetText ?? string.Empty).IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Opens the rule editor for a new rule as a sheet of this window; the list is read again
        /// once the rule is saved.
        /// </summary>
        private void ShowNewRule()
        {
            var view = _pageFactory.Create<ReplacementRuleView>();
            var vm = new ReplacementRuleViewModel(_sessionDetails, _allRules);
            vm.RuleSaved += (sender, args) => LoadRules();
            view.BindingContext = vm;
            view.Show(WindowIdentifier);
        }
    }
}
