/*
 * Edits a key-press macro action. The keys live in an observable Keys list, loaded from an
 * ActionPressKeys or rebuilt from a semicolon-separated string of key names, while KeyMappings
 * holds a readable comma-joined form. Any change to Keys marks the model dirty and refreshes all
 * bindings, and setting either string property reruns validation and copies its result into
 * HasKeyErrors. The recording control, mapping executor and HID handler are only stored here and
 * passed on to clones.
 */
using ApplicationControl.Core;
using ApplicationInterfaceLib.Core;
using ApplicationInterfaceLib.Core.Macros;
using SelsaLia.Core.ButtonMapping;
using SelsaLia.Core.RecognizerMonitoring;
using HidControl;
using log4net;
using ResourceManagement;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor.Actions
{
    public class KeyPressViewModel : BaseActionViewModel
    {
        private bool _hasKeyErrors;
        private readonly RecordingControl _recordingControl;
        private readonly ButtonMappingExecutor _buttonMappingExecutor;
        private readonly IHidHandler _unifiedHidHandler;
        private string _keyMappings;
        private bool _hasKeyMappings;
        private string _keyMappingKeys;
        public bool HasKeyErrors
        {
            get => _hasKeyErrors;
            set
            {
                _hasKeyErrors = value;
                NotifyPropertyChanged(nameof(HasKeyErrors));
            }
        }
        public ObservableCollection<VirtualKey> Keys { get; } = new ObservableCollection<VirtualKey>();

        private static readonly ILog _log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Throws unless running in a designer, so runtime code must use a constructor that takes
        /// the dependencies.
        /// </summary>
        public KeyPressViewModel()
        {
            if(!UiThreadUtil.IsDesignTime())
            {
                throw new NotSupportedException("Do not use this constructor. It is for design time only");
            }
        }

        public KeyPressViewModel(RecordingControl recordingControl, ButtonMappingExecutor btnExecutor, IHidHandler unifiedHidHandler) 
            : this(recordingControl, btnExecutor, null, unifiedHidHandler)
        {

        }

        public KeyPressViewModel(RecordingControl recordingControl, ButtonMappingExecutor btnExecutor, ActionPressKeys action, IHidHandler unifiedHidHandler)
        {
            _recordingControl = recordingControl;
            _buttonMappingExecutor = btnExecutor;
            _unifiedHidHandler = unifiedHidHandler;
            Keys.CollectionChanged += (a, b) =>
            {
                // A null property name tells listeners that every property may have changed.
                NotifyPropertyChanged(null);
                IsDirty = true;
            };
            if (action is null) return;
            ParameterName = action.ParameterName;
            ParameterValue = action.ParameterValue;
            // Adding each key fires the handler above, which sets IsDirty; resetting it after the
            // loop makes a freshly loaded action start clean.
            foreach(FdKey key in action.Keys)
            {
                try
                {
                    VirtualKey virKey = new VirtualKey(key);
                    Keys.Add(virKey);
                }
                catch(Exception e) // just ignore invalid key
                {
                    _log.Error("Failed to construct and add a Virtualkey", e);
                }
            }
            KeyMappings = string.Join(", ", Keys).ToUpper(); // input as mapping
            IsDirty = false;
        }
        public string KeyMappings
        {
            get => _keyMappings;
            set
            {
                _keyMappings = value;
                // Going through this setter also runs Validate(true) and mirrors HasErrors into
                // HasKeyErrors, so the error flag follows the current Keys list.
                HasKeyMappings = !string.IsNullOrEmpty(value);
                Validate(true);
                HasKeyErrors = HasErrors;
                NotifyPropertyChanged(nameof(KeyMappings));
            }
        }
        public bool HasKeyMappings
        {
            get => _hasKeyMappings;
            set
            {
                _hasKeyMappings = value;
                NotifyPropertyChanged(nameof(HasKeyMappings));
            }
        }

        public string KeyMappingKeys
        {
            get => _keyMappingKeys;
            set
            {
                _keyMappingKeys = value;
                // A null value leaves Keys untouched; any other value replaces the whole list.
                // Names are split on ';' and trimmed, and any that don't match an FdKey name are
                // skipped, so a string with two valid names and one unknown gives two keys, and an
                // empty string gives an empty list.
                if (_keyMappingKeys != null)
                {
                    Keys.Clear();
                    foreach (string key in _keyMappingKeys.Split(';'))
                    {
                        FdKey convert = FdKey.ESC;
                        if (Enum.TryParse(key.Trim(), out convert))
                        {
                            Keys.Add(new VirtualKey(convert));
                        }
                    }
                    Validate(true);
                    HasKeyErrors = HasErrors;
                }
                NotifyPropertyChanged(nameof(KeyMappingKeys));
            }
        }
                                         

        public override object Clone()
        {
            KeyPressViewModel clone = new KeyPressViewModel(_recordingControl, _buttonMappingExecutor, _unifiedHidHandler);
            foreach (var key in Keys)
            {
                clone.Keys.Add(key.CloneDeep());
            }
            // The KeyMappingKeys setter clears clone.Keys and rebuilds it from the joined key
            // names, so the clone's final list is whatever those names parse back to, not the deep
            // copies added above.
            clone.KeyMappings = string.Join(", ", Keys).ToUpper(); // must use property to set these to update states
            clone.KeyMappingKeys = string.Join(";", Keys.Select(arg => arg.Key));
            clone.ParameterName = ParameterName;
            clone.ParameterValue = ParameterValue;
            clone.AdvancedMode = AdvancedMode;
            return clone;
        }

        public override string[] GetValidatedProperties()
        {
            // Tells the validation layer to check Keys, the property the
            // KeyPressViewModelValidator rule targets.
            return new string[] { nameof(Keys) };
        }

        /// <summary>
        /// A new Command is built on each read; it empties Keys and sets both strings empty, so
        /// HasKeyMappings turns false and validation reruns.
        /// </summary>
        public ICommand ClearText => new Command(() =>
        {
            Keys.Clear();
            KeyMappings = string.Empty;
            KeyMappingKeys = string.Empty;
        });
    }
}
