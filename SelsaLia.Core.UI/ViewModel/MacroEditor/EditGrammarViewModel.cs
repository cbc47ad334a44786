/*
 * Backs a page for editing a macro grammar. Each time Grammar is assigned, Validate runs again: it
 * puts a temporary JSGF header in front of the text, expands parameters from the user's data sets
 * and passes the result to the current recognizer. Any exception becomes ErrorMessage and a
 * validation failure. HasErrors decides whether SaveCommand can run. Save and cancel both report
 * through GrammarSaved.
 */
using System;
using System.Windows.Input;
using SelsaLia.Core.Macros;
using WelreVan.Common;
using Autofac;
using SelsaLia.Core;
using ApplicationInterfaceLib.Core;
using ApplicationInterfaceLib.Core.DataSets;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor
{
    public class EditGrammarViewModel : BaseViewModel
    {
        private UserSettingsMonitor _userSettingsMonitor = null;
        private string _grammar;
        private Command _saveCommand;
        private Command _cancelCommand;
        private string _errorMessage;

        public EditGrammarViewModel(UserSettingsMonitor userSettingsMonitor)
        {
            _userSettingsMonitor = userSettingsMonitor;
        }

        public string Grammar
        {
            get
            {
                return _grammar;
            }
            set
            {
                _grammar = value;
                NotifyPropertyChanged(nameof(Grammar));
                // HasErrors must be set before ChangeCanExecute below, because the save predicate
                // reads it.
                HasErrors = Validate().IsValid == false;
                SaveCommand?.ChangeCanExecute();
            }
        }

        public string WindowTitle => ResourceManagement.Localization.Get("Macros.Grammar.WindowTitle");

        public event EventHandler CloseWindow;
        public ICommand ClosePage
        {
            get
            {
                // A new Command is built on every get, while SaveCommand and CancelCommand are
                // cached.
                return new Command(() =>
                {
                    CloseWindow?.Invoke(this, EventArgs.Empty);
                });
            }
        }

        public event EventHandler<EventArgs<EditGrammarViewModel>> GrammarSaved;

        public Command SaveCommand
        {
            get
            {
                // Created once and cached, so ChangeCanExecute in the Grammar setter acts on the
                // same instance that was handed out earlier.
                return _saveCommand ?? (_saveCommand = new Command(
                    () =>
                        {
                            GrammarSaved?.Invoke(this, new EventArgs<EditGrammarViewModel>(this));
                        },
                        () =>
                        {
                            return !HasErrors;
                        }));
            }
        }

        public Command CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new Command(
                    () =>
                    {
                        // Cancel reuses GrammarSaved with a null payload, so handlers must check
                        // the payload to tell a cancel from a save.
                        GrammarSaved?.Invoke(this, new EventArgs<EditGrammarViewModel>(null));
                    }));
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                NotifyPropertyChanged(nameof(ErrorMessage));
            }
        }

        public override FluentValidation.Results.ValidationResult Validate(bool setHasErrors = true)
        {
            var result = new FluentValidation.Results.ValidationResult();
            // Cleared first so that a grammar which now passes removes the earlier message. A null
            // Grammar then returns with no errors and counts as valid.
            ErrorMessage = string.Empty;
            string errorMessage = null;
            
            if(Grammar == null)
            {
                return result;
            }

            try
            {
                var dataSets = _userSettingsMonitor.GetDataSets();
                // The header comes before the user's text, so the appended text is checked as one
                // complete grammar.
                string grammarTemp = "#JSGF V1.0 ASCII en;grammar FDTemporaryGrammarID;\n";
                grammarTemp += Grammar;
                grammarTemp = GrammarBuilder.AddParametersToGrammar(grammarTemp, dataSets).ToString();
                // If no recognizer is current, this check is skipped, and only a failure while
                // expanding parameters can mark the grammar invalid.
                ResourceManagement.CommonResourceProvider.CurrentRecognizer?.validateGrammar(grammarTemp);
            }
            catch (Exception ex)
            {
                // Angle brackets are removed from the exception text before it is placed in the
                // localized message.
                errorMessage = ResourceManagement.Localization.GetFormat("Macros.Grammar.InvalidGrammar", ex.Message.Replace("<", "").Replace(">", ""));
                ErrorMessage = errorMessage;
                result.Errors.Add(new FluentValidation.Results.ValidationFailure("Grammar", errorMessage));
            }

            return result;
        }
    }
}
