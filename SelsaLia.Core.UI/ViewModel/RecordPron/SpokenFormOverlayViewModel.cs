/*
 * Backs an overlay where a user enters a spoken form and receives an automatically generated
 * pronunciation. Setting SpokenForm validates it and raises a change notification, which the
 * constructor's handler turns into a background generation run when the text is new. Save raises
 * CollectionSaved only if validation passes, while Cancel clears the pronunciation before raising
 * CollectionCanceled.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using SelsaLia.Core.Dictionary;
using log4net;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.RecordPron {
    public class SpokenFormOverlayViewModel : BaseViewModel {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private string _spokenForm;
        private string _pronunciation;
        private string _priorWordText;
        private readonly ThreadTaskScheduler _pronGenerationScheduler = new ThreadTaskScheduler("SpokenFormOverlayViewModel|PronGenerationThread", true);
        /// <summary>
        /// Holds only the most recent generation task; earlier runs are not cancelled and may still
        /// finish and overwrite Pronunciation.
        /// </summary>
        public Task AsyncPronGenerationTask;

        public event EventHandler CollectionCanceled;
        public event EventHandler CollectionSaved;

        public string SpokenForm {
            get => _spokenForm;
            set {
                _spokenForm = value;
                Validate(true);
                NotifyPropertyChanged(nameof(SpokenForm));
            }
        }

        public string Pronunciation {
            get => _pronunciation;
            set {
                _pronunciation = value;
                NotifyPropertyChanged(nameof(Pronunciation));
            }
        }

        /// <summary>
        /// The can-execute lambda always returns true, so validity is checked only inside the
        /// execute action.
        /// </summary>
        public ICommand SaveCommand => new Command(_ => {
            var result = Validate(true);
            _log.Info("Save attempt on SpokenForm overlay");
            if (result.IsValid) {
                CollectionSaved?.Invoke(this, EventArgs.Empty);
            }
        }, _ => true);

        public ICommand CancelCommand => new Command(_ => {
            // Clearing Pronunciation first notifies bindings before cancel listeners run.
            Pronunciation = null;
            _log.Info("Cancel on SpokenForm overlay");
            CollectionCanceled?.Invoke(this, EventArgs.Empty);
        }, _ => true);

        public SpokenFormOverlayViewModel() {
            PropertyChanged += OnPropertyChanged;
        }

        public void Reset() {
            Pronunciation = null;
            // If SpokenForm was non-null, setting it to null counts as new text and starts a
            // generation run with null.
            SpokenForm = null;
        }

        private Task execAsyncAutoPronGen(string text) {
            return Task.Factory.StartNew(() => {
                try {
                    // Failures are logged and swallowed, so the task completes normally and
                    // Pronunciation keeps its earlier value.
                    Pronunciation = DictionaryUtil.GenerateAutoPron(text);
                } catch (Exception e) {
                    _log.Error("pron autoGen failed", e);
                }
            }, CancellationToken.None, TaskCreationOptions.DenyChildAttach, _pronGenerationScheduler);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs) {
            if (propertyChangedEventArgs.PropertyName == nameof(SpokenForm)) {
                // Only generate if we've got new text
                if (SpokenForm != _priorWordText) {
                    AsyncPronGenerationTask = execAsyncAutoPronGen(SpokenForm);
                }
                _priorWordText = SpokenForm;
            }
        }
    }
}
