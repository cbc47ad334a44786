/*
 * Backs the overlay where a user speaks a word to record its pronunciation. It owns a
 * PronCollectorSpeechCmds for the word and turns its PronCollected event into Pronunciation and
 * DisplayPronunciation. It keeps the instructions text current as user settings or the recording
 * device change. Save, Retry and Cancel commands disconnect or reconnect the collector and report
 * the outcome through CollectionSaved and CollectionCanceled. Connect and Disconnect pass straight
 * through to the collector.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using ApplicationControl.Core;
using SelsaLia.Core;
using SelsaLia.Core.Dictionary;
using SelsaLia.Core.RecognizerMonitoring;
using ResourceManagement;
using Xamarin.Forms;
using log4net;
using WelreVan.Common;

namespace SelsaLia.Core.UI.ViewModel.RecordPron
{
    public class RecordPronControlViewModel : BaseViewModel, IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(
                    MethodBase.GetCurrentMethod().DeclaringType);
        public event EventHandler CollectionCanceled;
        public event EventHandler CollectionSaved;

        private readonly UserSettingsMonitor _settingsMonitor;
        private readonly RecordingDevicesMonitor _deviceMonitor;
        /// <summary>
        /// Created only by the full constructor; the design-time constructor leaves it null.
        /// </summary>
        private readonly PronCollectorSpeechCmds _speechCmds;
        private string _recorderInstructions;
        private string _wordToSpeak;
        private string _pronunciation;
        private string _displayPronunciation;

        public string RecorderInstructions
        {
            get => _recorderInstructions;
            set
            {
                _recorderInstructions = value;
                NotifyPropertyChanged(nameof(RecorderInstructions));
            }
        }
        public string WordToSpeak
        {
            get => _wordToSpeak;
            set
            {
                _wordToSpeak = value;
                // Keeps the collector's field text in step with the displayed word. The null check
                // covers the design-time constructor, which has no collector.
                if (_speechCmds != null)
                    _speechCmds.WrittenForm = _wordToSpeak;
                NotifyPropertyChanged(nameof(WordToSpeak));
            }
        }
        public string Pronunciation
        {
            get => _pronunciation;
            set
            {
                _pronunciation = value;
                NotifyPropertyChanged(nameof(Pronunciation));
            }
        }
        public string DisplayPronunciation
        {
            get => _displayPronunciation;
            set
            {
                _displayPronunciation = value;
                NotifyPropertyChanged(nameof(DisplayPronunciation));
            }
        }

        /// <summary>
        /// Each read builds a new command that can always execute.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                return new Command(_ =>
                {
                    _log.Info("Save attempt on RecordPron overlay");
                    // Pronunciation is kept so that CollectionSaved listeners can read it; only
                    // the display text is cleared.
                    DisplayPronunciation = null;
                    _speechCmds.Disconnect();
                    CollectionSaved?.Invoke(this, EventArgs.Empty);

                }, _ => true);
            }
        }
        public ICommand RetryCommand
        {
            get
            {
                return new Command(_ =>
                {
                    _log.Info("Retry on RecordPron overlay");
                    Pronunciation = null;
                    DisplayPronunciation = null;
                    // Connect clears the collector's fired flag, so a new result or timeout can be
                    // reported.
                    _speechCmds.Connect();
                }, _ => true);
            }
        }
        public ICommand CancelCommand
        {
            get
            {
                return new Command(_ =>
                {
                    _log.Info("Cancel on RecordPron overlay");
                    // Clearing Pronunciation before raising the event means listeners see no value
                    // for a cancelled collection.
                    Pronunciation = null;
                    _speechCmds.Disconnect();
                    CollectionCanceled?.Invoke(this, EventArgs.Empty);
                }, _ => true);
            }
        }

        public RecordPronControlViewModel()
        {
            // Throws outside design time, so runtime code must use the constructor that takes the
            // collector's dependencies.
            if (!UiThreadUtil.IsDesignTime())
            {
                throw new NotSupportedException("Do not use this constructor. It is for design time only");
            }
            RecorderInstructions = "Press the record key on your device and dictate:";
            WordToSpeak = "default value";
        }
        public RecordPronControlViewModel(string word, UserSettingsMonitor settingsMonitor,
            RecordingDevicesMonitor deviceMonitor,
            RecordingControl recordingControl)
        {
            _settingsMonitor = settingsMonitor;
            _deviceMonitor = deviceMonitor;
            _speechCmds = new PronCollectorSpeechCmds(word, recordingControl);

            // Runs on the UI thread because the collector raises this event through
            // UiThreadUtil.BeginInvoke.
            _speechCmds.PronCollected += (_, pron) =>
            {
                try
                {
                    // A null value means the collector timed out. The display then falls back to
                    // an automatic pronunciation of WordToSpeak while Pronunciation stays null, so
                    // after a six-second timeout the generated form is shown but nothing is saved.
                    DisplayPronunciation = pron.Value ?? DictionaryUtil.GenerateAutoPron(WordToSpeak);
                    Pronunciation = pron.Value;
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            };

            // Assigned after the collector exists, so the setter also updates its WrittenForm.
            WordToSpeak = word;
            _settingsMonitor.ChangeDetected += SettingsMonitor_ChangeDetected;
            _deviceMonitor.SelectedDeviceChanged += DeviceMonitor_SelectedDeviceChanged;
            UpdateInstructions();
        }

        public void Reset()
        {
            Pronunciation = null;
            // The setter also clears the collector's WrittenForm.
            WordToSpeak = null;
            UpdateInstructions();
        }

        private void UpdateInstructions()
        {
            // Rebuilt from the localized instruction template, the current user settings and the
            // currently selected device.
            RecorderInstructions = RecordingInstructionFactory.GetInstructionsUsing(
                Localization.Get("Dictionary.Edit.Pron.Voice.Instructions"),
                _settingsMonitor, _deviceMonitor.SelectedDevice, false);
        }

        public void SettingsMonitor_ChangeDetected(object sender, EventArgs args)
        {
            // Change events may arrive off the UI thread. The handler re-posts itself there and
            // returns, so UpdateInstructions runs only on the main UI thread.
            if (!UiThreadUtil.IsMainUiThread())
            {
                UiThreadUtil.BeginInvoke(() => { SettingsMonitor_ChangeDetected(sender, args); });
                return;
            }

            UpdateInstructions();
        }

        /// <summary>
        /// Calls UpdateInstructions on whatever thread raised the event.
        /// </summary>
        private void DeviceMonitor_SelectedDeviceChanged(RecordingDevice previousDevice, RecordingDevice selectedDevice)
        {
            UpdateInstructions();
        }

        public void Dispose()
        {
            // Detaches only the monitor handlers; the speech collector is disconnected through
            // Disconnect, not here.
            _settingsMonitor.ChangeDetected -= SettingsMonitor_ChangeDetected;
            _deviceMonitor.SelectedDeviceChanged -= DeviceMonitor_SelectedDeviceChanged;
        }

        public void Connect()
        {
            _speechCmds.Connect();
        }

        public void Disconnect()
        {
            _speechCmds.Disconnect();
        }

        /// <summary>
        /// Exposes the collector's field id, which PronCollectorSpeechCmds.IsPronunciationField
        /// recognizes.
        /// </summary>
        public string getFieldId()
        {
            return _speechCmds.FieldId;
        }
    }
}
