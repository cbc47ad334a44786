using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;
using ApplicationControl.Core;
using Interop.AnyModalCaptureCLR;
using log4net;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.Abbreviations
{
    /// <summary>
    /// One abbreviation (replacement rule): the spoken source text and the text written in its
    /// place. Saving writes the rule into the user's settings, replacing the rule it was opened
    /// with, and saves the settings.
    /// </summary>
    public class ReplacementRuleViewModel : BaseViewModel
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly UserSessionDetails _sessionDetails;
        private readonly List<ReplacementRuleViewModel> _unavailableSourceRules;
        private string _sourceText;
        private string _targetText;

        public event EventHandler CloseWindow;

        /// <summary>
        /// Raised after the rule has been written into the settings.
        /// </summary>
        public event EventHandler RuleSaved;

        /// <summary>
        /// Tells the rules of one list apart, so the duplicate check skips the rule being edited.
        /// </summary>
        public Guid RunTimeUID { get; } = Guid.NewGuid();

        /// <summary>
        /// The stored rule this one shows; null for a new rule.
        /// </summary>
        public IReplacementRule Rule { get; private set; }

        public string SourceText
        {
            get => _sourceText;
            set
            {
                _sourceText = value;
                NotifyPropertyChanged(nameof(SourceText));
            }
        }

        public string TargetText
        {
            get => _targetText;
            set
            {
                _targetText = value;
                NotifyPropertyChanged(nameof(TargetText));
            }
        }

        public ICommand SaveCommand => new Command(() =>
        {
            if (!Validate(true).IsValid)
            {
                return;
            }

            Save();
            CloseWindow?.Invoke(this, EventArgs.Empty);
        });

        public ICommand CancelCommand => new Command(() =>
        {
            CloseWindow?.Invoke(this, EventArgs.Empty);
        });

        /// <param name="unavailableSourceRules">The rules of the list, whose source texts a new or edited rule may not repeat.</param>
        /// <param name="rule">The stored rule to edit; null to add one.</param>
        public ReplacementRuleViewModel(UserSessionDetails sessionDetails, List<ReplacementRuleViewModel> unavailableSourceRules, IReplacementRule rule = null)
        {
            _sessionDetails = sessionDetails;
            _unavailableSourceRules = unavailableSourceRules;
            Rule = rule;
            if (rule != null)
            {
                _sourceText = rule.sourceText;
                _targetText = rule.targetText;
            }
        }

        public List<ReplacementRuleViewModel> UnavailableSourceRules()
        {
            return _unavailableSourceRules;
        }

        /// <summary>
        /// Both texts are stored trimmed.
        /// </summary>
        private void Save()
        {
            var bundle = CommonResourceProvider.Instance.GetBundle();
            var settings = bundle.UserSettings;

            if (Rule != null)
            {
                settings.removeReplacementRule(Rule);
            }

            var rule = AmccFactories.RecognizerFactory.constructReplacementRule(SourceText.Trim(), TargetText.Trim());
            settings.addReplacementRule(rule);
            Rule = rule;
            _log.Info("replacement rule saved");

            bundle.UserManager.AsyncSaveSettings(settings, _sessionDetails);
            RuleSaved?.Invoke(this, EventArgs.Empty);
        }
    }
}
