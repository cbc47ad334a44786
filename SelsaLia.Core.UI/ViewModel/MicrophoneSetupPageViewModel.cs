using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using ApplicationControl.Core;
using ApplicationControl.Core.Recording;
using static SelsaLia.Core.UI.Element.DropDown;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.Pages.MicrophoneSetup;
using SelsaLia.Core.UI.Pages.Mapping;
using SelsaLia.Core.UI.ViewModel.Mapping;
using SelsaLia.Core.UI.ViewModel.Device;
using SelsaLia.Core.RecognizerMonitoring;
using Interop.AnyModalCaptureCLR;
using log4net;
using SelsaLia.Core.Extensions;
using static SelsaLia.Core.UserSettingsMonitor;
using Xamarin.Forms;
using SelsaLia.Core;
using ApplicationInterfaceLib.Core;
using Autofac;
using ApplicationControl.Core.ButtonMapping.Actions;
using ResourceManagement;
using HidControl;
using SelsaLia.Core.ButtonMapping;
using WelreVan.Common.Core.Validation;
using SelsaLia.Core.Device;
using SelsaLia.Core.ButtonMapping.Triggers;
using SelsaLia.Core.UI.ViewModel.Device;

namespace SelsaLia.Core.UI.ViewModel
{
    /// <summary>
    /// Events from the settings monitor and devices monitor are wired in the constructor, and
    /// user-settings resources arrive through DesiredResources and UpdateCommonResources. Dispose
    /// detaches the plug and unplug handlers.
    /// </summary>
    public class MicrophoneSetupPageViewModel : BaseViewModel, INotifyPropertyChanged, IDisposable, IKeyMapTextBoxViewModel, ICommonResourceSubscriber
    {
        private const string TextGap = "       ";
        private bool _showAdvanced;
        private bool _isMobilePaired;
        private ObservableCollection<DropDownItem> _devices = new ObservableCollection<DropDownItem>();
        private string _recordBinding;
        /// <summary>
        /// The Behaviors drop-down is built from these names with underscores replaced by spaces,
        /// so Hold_To_Talk is shown as "Hold To Talk".
        /// </summary>
        public enum Behavior { Hold_To_Talk, Toggle_Recording }
        private HidButton _triggerDeviceButton;
        private int _selectedDeviceIndex;
        private DropDownItem<RecordingDevice> _selectedDevice;
        private bool _allowNonKeyboard;
        private readonly RecordingDevicesMonitor _devicesMonitor;
        private readonly IPageFactory _pageFactory;
        private readonly UserSettingsMonitor _userSettingsMonitor;
        private readonly UserSessionDetails _userSessionDetails;
        private readonly ButtonMappingExecutor _buttonMappingExecutor;
        private readonly RecordingControl _recordingControl;
        private bool _isDeviceCalibrated;
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private TriggerDeviceType _trigDeviceType;
        private MobileButton _mobileButton;
        private bool _disableTrigger;
        private bool _calibrationEnabled;
        private bool _displayCalibrationError;
        private readonly ObservableCollection<MappingVM> _mappings = new ObservableCollection<MappingVM>();
        /// <summary>
        /// The primary recording mapping for the selected device's kind. RefreshPrimaryMapping sets
        /// it, and AttemptSave looks it up in the stored list with Equals and then replaces it with
        /// the edited mapping.
        /// </summary>
        private SelsaLia.Core.ButtonMapping.Mapping _mappingForMainTrigger;
        private Command _openCalibrationCommand;
        private object micEventLock = new object();
        /// <summary>
        /// While true, _suppressSave is true, so trigger fields that RefreshPrimaryMapping assigns
        /// do not save back what was just loaded.
        /// </summary>
        private bool _refreshingPrimaryMapping;
        /// <summary>
        /// True for the whole constructor, so the initial device selection and mapping load cannot
        /// trigger AttemptSave.
        /// </summary>
        private bool _loadingMappings;

        public string UnlinkMobileLinkText => Localization.Get("MicSetup.Main.Menu.UnLinkMobile");

        /// <summary>
        /// Both the ShowAdvanced and MobileIsPaired setters raise a change for this property,
        /// because it depends on both.
        /// </summary>
        public bool ShowUnlinkMobile => (ShowAdvanced && MobileIsPaired);

        public string WindowTitle => Localization.Get("MicSetup.Main.WindowTitle");

        /// <summary>
        /// A Mapping copy that adds a hover flag for the list view. CanBeDeleted and IsLocked are
        /// recomputed against the current settings mappings on every read, not cached.
        /// </summary>
        public class MappingVM : SelsaLia.Core.ButtonMapping.Mapping, INotifyPropertyChanged
        {
            private bool _isMouseOver;
            private readonly UserSettingsMonitor _userSettingsMonitor;
            public bool IsMouseOver
            {
                get
                {
                    return _isMouseOver;
                }
                set
                {
                    // CanBeDeleted depends on hover. IsLocked is raised as well so the view
                    // re-reads it against the current settings.
                    _isMouseOver = value;
                    OnPropertyChanged("IsMouseOver");
                    OnPropertyChanged("CanBeDeleted");
                    OnPropertyChanged("IsLocked");
                }
            }

            public bool CanBeDeleted
            {
                get
                {
                    // Deletable only while hovered, not inherited, showing no lock icon, not the
                    // last recording mapping for its device kind, and only for keyboard or
                    // SpeechMike triggers.
                    return IsMouseOver && !IsInherited && String.IsNullOrWhiteSpace(LockData?.LockIconPath)
                        && !IsLastOfType(this, _userSettingsMonitor.GetMappings())
                        && (Trigger.DeviceType.Equals(TriggerDeviceType.KEYBOARD) || Trigger.DeviceType.Equals(TriggerDeviceType.SPEECHMIKE));
                }
            }

            public bool IsLocked
            {
                get
                {
                    // IsLastOfType returns false for non-recording actions, so a non-inherited
                    // mapping with any other action counts as locked here.
                    return !IsInherited && !IsLastOfType(this, _userSettingsMonitor.GetMappings());
                }
            }

            /// <summary>
            /// Copies the stored fields one by one. Hover starts false, and the settings monitor is
            /// kept for the lock and delete checks.
            /// </summary>
            public MappingVM(SelsaLia.Core.ButtonMapping.Mapping mapping, UserSettingsMonitor userSettingsMonitor)
            {
                Action = mapping.Action;
                FailingJson = mapping.FailingJson;
                InheritedFrom = mapping.InheritedFrom;
                IsLocalShadow = mapping.IsLocalShadow;
                IsMouseOver = false;
                LockData = mapping.LockData;
                Trigger = mapping.Trigger;
                _userSettingsMonitor = userSettingsMonitor;
            }

            /// <summary>
            /// Returns a fresh plain Mapping with the same field values, so saves and the edit page
            /// never receive the view model itself. Hover state is not carried over.
            /// </summary>
            public SelsaLia.Core.ButtonMapping.Mapping ToMapping()
            {
                return new SelsaLia.Core.ButtonMapping.Mapping
                {
                    Action = Action,
                    FailingJson = FailingJson,
                    InheritedFrom = InheritedFrom,
                    IsLocalShadow = IsLocalShadow,
                    LockData = LockData,
                    Trigger = Trigger
                };
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public bool ShowAdvanced
        {
            get { return _showAdvanced; }
            set
            {
                _showAdvanced = value;
                NotifyPropertyChanged("ShowAdvanced");
                NotifyPropertyChanged("MobileIsPaired");
                NotifyPropertyChanged("ShowUnlinkMobile");
            }
        }

        public bool MobileIsPaired
        {
            get { return _isMobilePaired; }
            set
            {
                _isMobilePaired = value;
                NotifyPropertyChanged("ShowAdvanced");
                NotifyPropertyChanged("MobileIsPaired");
                NotifyPropertyChanged("ShowUnlinkMobile");
            }
        }

        public ObservableCollection<DropDownItem> Devices
        {
            get { return _devices; }
            set
            {
                // Assigning the same collection instance is ignored, so no change notification is
                // raised.
                if (value == _devices) return;

                _devices = value;
                NotifyPropertyChanged("Devices");
            }
        }

        public ObservableCollection<MappingVM> Mappings
        {
            get { return _mappings; }
        }

        public string RecordBinding
        {
            get { return _recordBinding; }
            set
            {
                _recordBinding = value;
                NotifyPropertyChanged("RecordBinding");
            }
        }

        public HidButton TriggerDeviceButton
        {
            get { return _triggerDeviceButton; }
            set
            {
                // An unchanged value returns early, so reassigning the current button does not
                // save again.
                if (_triggerDeviceButton == value) return;
                _triggerDeviceButton = value;
                NotifyPropertyChanged(nameof(TriggerDeviceButton));
                // HidButton.NONE is what RefreshPrimaryMapping assigns while clearing fields, so
                // that value never starts a save.
                if (_triggerDeviceButton != HidButton.NONE)
                {
                    AttemptSave();
                }
            }
        }

        public int SelectedDeviceIndex
        {
            get { return _selectedDeviceIndex; }
            set
            {
                _selectedDeviceIndex = value;
                NotifyPropertyChanged(nameof(SelectedDeviceIndex));
            }
        }

        public DropDownItem<RecordingDevice> SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                // Null items, null-valued placeholder items and the null that
                // ReloadAndSelectDevice assigns are all ignored, and the current selection is left
                // in place.
                if (value?.Value == null) return;

                var newDevice = value;
                var prevDevice = _devicesMonitor.SelectedDevice;
                var mobileAudioConsumer = MobileAudioConsumer;
                var numConnectedMobileDevices = MobileAudioConsumer?.ConnectedRecordingDevices?.Count ?? 0;
                // The "IPhone" entry added by LoadAvailableDevices acts as a pairing request. If
                // pairing is enabled and no mobile device is connected yet, selecting it opens the
                // pairing dialog, and _selectedDevice is left unchanged.
                if (mobileAudioConsumer != null && mobileAudioConsumer.IsEnabled && numConnectedMobileDevices == 0 && newDevice.Value.Name == "IPhone")
                {
                    _log.Info($"User is selecting link to mobile device.");
                    ShowDevicePairingDialog();
                    return;
                }
                _selectedDevice = value;
                // The trigger fields are refreshed before the change is announced, so bindings
                // read fields that already match the new device.
                RefreshPrimaryMapping(value.Value);
                NotifyPropertyChanged(nameof(SelectedDevice));
                var source = CommonResourceProvider.Instance.GetBundle().AsyncRecognizer?.getAudioEventSource();
                int gain = 0;
                // The current recording gain is carried over only when the device is calibrated
                // and the recognizer exposes an audio source. Otherwise the new device gets a gain
                // of 0.
                if(IsDeviceCalibrated && source != null)
                {
                    gain = source.getRecordingGain();
                }
                // The monitor switches only when the name differs. Reselecting the monitor's own
                // device, for example after a reload, therefore does not restart recording.
                if (prevDevice?.Name != _selectedDevice.Value.Name)
                {
                    _devicesMonitor.ChangeRecordingDevice(SelectedDevice.Value.Name, gain, null, SelectedDevice.Value.IsRemote);
                }
                // Any selection that gets this far enables calibration, which also refreshes the
                // OpenCalibration command's CanExecute.
                CalibrationEnabled = true;
            }
        }

        public bool AllowNonKeyboard
        {
            get { return _allowNonKeyboard; }
            set
            {
                _allowNonKeyboard = value;
                NotifyPropertyChanged(nameof(AllowNonKeyboard));
            }
        }

        private void SelectPreferredDevice()
        {
            try
            {
                if (!Devices.Any()) return;
                // Matches by name against the device the monitor already has selected. If nothing
                // matches, FirstOrDefault gives null and the SelectedDevice setter ignores it.
                UpdateSelectedDevice(Devices.FirstOrDefault(d => ((DropDownItem<RecordingDevice>)d).Value.Name == _devicesMonitor.SelectedDevice?.Name));
            }
            catch (Exception e)
            {
                // Any exception during matching is logged, and the selection is left as it was.
                _log.Error(e);
            }
        }


        private void UpdateSelectedDevice(DropDownItem device)
        {
            SelectedDevice = device as DropDownItem<RecordingDevice>;
        }

        private void ShowDevicePairingDialog()
        {
            // The dialog is shown relative to WindowIdentifier, so nothing opens until the page
            // has set it.
            if (string.IsNullOrEmpty(WindowIdentifier))
            {
                _log.Warn("Device Pairing Dialog was attempted to be opened before microphone setup page WidnowIdentifier was set");
                return;
            }
            TryConnectMobileAudioConsumer();
            var dialog = _pageFactory.Create<DevicePairingPage>();
            // On a successful pairing the callback reloads the devices, selects the paired device
            // by the name it is given, and marks the mobile as paired. It then reloads the
            // mappings, because ReloadMappingsList only includes mobile-trigger mappings while
            // paired.
            dialog.BindingContext = new DevicePairingViewModel(MobileAudioConsumer, device =>
            {
                LoadAvailableDevices();
                var newDevice = Devices.FirstOrDefault(d => ((DropDownItem<RecordingDevice>)d).Value?.Name == device);
                SelectedDevice = newDevice as DropDownItem<RecordingDevice>;
                MobileIsPaired = true;
                ReloadMappingsList();
                dialog.Close();
            },
                _userSessionDetails);
            dialog.Show(WindowIdentifier);
        }

        private void LoadAvailableDevices()
        {
            try
            {
                var dropDownDevices = _devicesMonitor.GetAvailableRecordingDevices()
                    .Select(arg => arg.ToDropDownItem()).ToList();

                // When pairing is enabled but no mobile device is listed, an "IPhone" entry is
                // appended for the pairing flow. With zero real devices the list becomes
                // [null-valued "No devices available", "IPhone"].
                if (IsDevicePairingEnabled)
                {
                    if (!dropDownDevices.Exists(dev => dev.Value.DeviceType == RecordingDeviceType.Mobile))
                    {
                        if (dropDownDevices.Count == 0)
                        {
                            dropDownDevices.Add(new DropDownItem<RecordingDevice> { Title = "No devices available", MultiLine = false, Value = null });
                        }
                        dropDownDevices.Add(RecordingDevice.ConstructNonVirtual("IPhone", RecordingDeviceType.Mobile, null, true).ToDropDownItem());
                    }
                }

                Devices = new ObservableCollection<DropDownItem>(dropDownDevices);
                // Counts as paired only while pairing is enabled and the last-paired date setting
                // is above 0. UnlinkMobile writes an empty string to that setting.
                MobileIsPaired = IsDevicePairingEnabled && CommonResourceProvider.CurrentUserSettings.getLongProperty("DD.LastPairedMobileDate", 0L) > 0;
                _log.Debug($"there are {Devices.Count} available recording devices");
            }
            catch (Exception e)
            {
                // A failure is logged, and Devices and MobileIsPaired keep whatever they held
                // before the step that failed.
                _log.Error("Failed to fully populate the list of available microphones.", e);
            }
        }

        public ObservableCollection<DropDownItem> Behaviors
        {
            get
            {
                // A new collection is built on every read from the Behavior enum names.
                return new ObservableCollection<DropDownItem>(System.Enum.GetNames(typeof(Behavior)).ToList().Select(arg => arg.Replace('_', ' ')).Select(arg => new DropDownItem { Title = arg, Value = arg, MultiLine = false }));
            }
        }

        public DropDownItem SelectedBehavior { get; set; }

        public bool IsDeviceCalibrated
        {
            get { return _isDeviceCalibrated; }
            set
            {
                _isDeviceCalibrated = value;
                // A successful calibration also hides any calibration error. Setting false leaves
                // the error flag as it is.
                if (value) DisplayCalibrationError = false;
                NotifyPropertyChanged(nameof(IsDeviceCalibrated));
            }
        }

        public TriggerDeviceType TriggerDeviceType
        {
            get { return _trigDeviceType; }
            set
            {
                _trigDeviceType = value;
                NotifyPropertyChanged(nameof(TriggerDeviceType));
            }
        }

        public MobileButton MobileButton
        {
            get { return _mobileButton; }
            set
            {
                _mobileButton = value;
                NotifyPropertyChanged(nameof(MobileButton));
            }
        }

        public bool DisableTrigger
        {
            get { return _disableTrigger; }
            set
            {
                _disableTrigger = value;
                NotifyPropertyChanged(nameof(DisableTrigger));
            }
        }

        public bool CalibrationEnabled
        {
            get { return _calibrationEnabled; }
            set
            {
                _calibrationEnabled = value;
                NotifyPropertyChanged(nameof(CalibrationEnabled));
                // Makes the cached OpenCalibration command re-evaluate its CanExecute, which
                // returns CalibrationEnabled.
                OpenCalibration.ChangeCanExecute();
            }
        }

        public bool DisplayCalibrationError
        {
            get { return _displayCalibrationError; }
            set
            {
                _displayCalibrationError = value;
                NotifyPropertyChanged(nameof(DisplayCalibrationError));
            }
        }

        public MobileAudioConsumer MobileAudioConsumer { get; private set; }

        public bool IsDevicePairingEnabled => MobileAudioConsumer.IsEnabled;

        public SafeObservableCollection<VirtualKey> TriggerKeyStrokes { get; set; }

        public event EventHandler OnClosePage;
        public event EventHandler OnMinimizePage;
        public event EventHandler OnOpenCalibration;

        public Predicate<object> TriggerValidation => TriggerPredicate;

        /// <summary>
        /// This command and the others below that use the arrow form are created again on each
        /// read, unlike OpenCalibration.
        /// </summary>
        public ICommand ClosePage => new Command(obj => OnClosePage?.Invoke(this, EventArgs.Empty));
        public ICommand Minimize => new Command(obj => OnMinimizePage?.Invoke(this, EventArgs.Empty));
        public ICommand OpenHelpUrl => new Command(() => { HelpProvider.ShowHelp(HelpTopicIds.MicrophoneSetup); });
        public Command OpenCalibration
        {
            get
            {
                // Created lazily and cached, so CalibrationEnabled's ChangeCanExecute reaches the
                // same instance the view is bound to.
                if (_openCalibrationCommand == null)
                {
                    _openCalibrationCommand = new Command(
                        () =>
                        {
                            // Calibration opens only when the recognizer is connected. Otherwise
                            // the recording control's error handling takes over.
                            if (_recordingControl.IsRecognizerConnected())
                            {
                                OnOpenCalibration?.Invoke(this, EventArgs.Empty);
                            }
                            else
                            {
                                _recordingControl.HandleRecordingStateChangeError();
                            }
                        },
                        () => CalibrationEnabled
                    );
                }
                return _openCalibrationCommand;
            }
        }
        public ICommand ClearText => new Command(() => { RecordBinding = string.Empty; });
        public ICommand DeleteMapping => new Command<MappingVM>(HandleDeleteMapping);
        public ICommand OpenAddMapping => new Command(HandleOpenAddMapping);
        public ICommand OpenEditMapping => new Command<MappingVM>(HandleOpenEditMapping);
        public ICommand UnlinkIphoneCommand => new Command(UnlinkMobile);

        private bool _suppressSave
        {
            // True while either fill flag is set. AttemptSave returns early when it is.
            get => _refreshingPrimaryMapping || _loadingMappings;
        }

        public string WindowIdentifier { get; set; }


        public CommonResources DesiredResources => CommonResources.UserSettings;

        public MicrophoneSetupPageViewModel(RecordingDevicesMonitor devicesMonitor, IPageFactory pageFactory, UserSettingsMonitor userSettingsMonitor,
            UserSessionDetails userSessionDetails, ButtonMappingExecutor buttonMappingExecutor, RecordingControl recordingControl)
        {
            RefetchSpeakerSettingsAndRetrieveForm();

            // Set before any device selection, because selection runs RefreshPrimaryMapping and
            // trigger changes would otherwise try to save. It is cleared after both loads finish.
            _loadingMappings = true;
            _buttonMappingExecutor = buttonMappingExecutor;
            _recordingControl = recordingControl;
            _devicesMonitor = devicesMonitor;
            _pageFactory = pageFactory;
            _userSettingsMonitor = userSettingsMonitor;
            _userSessionDetails = userSessionDetails;


            // The consumer is taken from the monitor and connected with no bundle, since
            // TryConnectMobileAudioConsumer defaults its bundle to null.
            MobileAudioConsumer = _devicesMonitor.MobileAudioConsumer;
            TryConnectMobileAudioConsumer();

            _userSettingsMonitor.ChangeDetected += HandleUserSettingsChange;
            _devicesMonitor.DevicePluggedIn += HandleDeviceConnected;
            _devicesMonitor.DeviceUnplugged += HandleDeviceUnplugged;
            _devicesMonitor.SelectedDeviceChanged += DeviceMonitor_SelectedDeviceChanged;
            TriggerKeyStrokes = new SafeObservableCollection<VirtualKey>();
            // Saves only when the collection is non-empty, so the Clear in RefreshPrimaryMapping
            // does not save. The Add that follows it is blocked by _suppressSave.
            TriggerKeyStrokes.CollectionChanged += (sender, e) => { if (TriggerKeyStrokes.Any()) AttemptSave(); };
            ReloadAndSelectDevice();
            ReloadMappingsList();

            _loadingMappings = false;

            // Subscribed only after the fields and lists are ready, so UpdateCommonResources never
            // runs against a half-built object.
            CommonResourceProvider.Instance.Subscribe(this);
        }

        public IHidHandler GetHidHandler()
        {
            return AppContainer.Container.Resolve<IHidHandler>();
        }

        /// <summary>
        /// Accepts a key only when the selected device is a keyboard and the key is in the accepted
        /// trigger list. Accepts a HID button press only for a SpeechMike device. Everything else
        /// is rejected.
        /// </summary>
        private bool TriggerPredicate(object val)
        {
            if (val is FdKey)
            {
                FdKey key = (FdKey)val;
                if (SelectedDevice.Value.DeviceType != RecordingDeviceType.Keyboard)
                    return false;
                if (!KeyboardLayout.AcceptedMappingTriggerKeyList.Contains(new VirtualKey(key)))
                    return false;
                return true;
            }
            else if (val is PreviewHidButtonPressedEventArgs)
            {
                return SelectedDevice.Value.DeviceType == RecordingDeviceType.SpeechMike;
            }
            else return false;
        }

        /// <summary>
        /// Re-enables mapping execution and recording under the same "key map textbox" reason tag
        /// that the disable handler uses, so the two calls pair up.
        /// </summary>
        public void HandleEnableRecordingAndMappings(object sender, EventArgs args)
        {
            _buttonMappingExecutor.EnableExecution("key map textbox");
            _recordingControl.EnableRecording("key map textbox");
        }

        public void HandleDisableRecordingAndMappings(object sender, EventArgs args)
        {
            _buttonMappingExecutor.DisableExecution("key map textbox");
            _recordingControl.DisableRecording("key map textbox");
        }

        private void HandleUserSettingsChange(object sender, EventArgs args)
        {
            RefreshPrimaryMapping(SelectedDevice?.Value);
        }

        private void HandleDeviceConnected(RecordingDevicesMonitor devicesMonitor, RecordingDevice recordingDevice)
        {
            ReloadAndSelectDevice();
        }

        private void HandleDeviceUnplugged(RecordingDevice device, bool wasSelectedDevice)
        {
            ReloadAndSelectDevice();
        }

        private void DeviceMonitor_SelectedDeviceChanged(RecordingDevice previousDevice, RecordingDevice selectedDevice)
        {
            // Events caused by this view model's own selection carry the same name and are
            // ignored, so the setter does not run twice.
            if (SelectedDevice?.Value?.Name == selectedDevice?.Name)
            {
                // if it was us who selected the device, we can return
                return;
            }

            // With no devices loaded there is nothing to match against.
            if (Devices == null || !Devices.Any()) return;

            SelectPreferredDevice();
        }

        /// <summary>
        /// Reloads the device list from the monitor and then reselects the monitor's current device
        /// in it.
        /// </summary>
        private void ReloadAndSelectDevice()
        {
            SelectedDevice = null;
            LoadAvailableDevices();
            SelectPreferredDevice();
        }
        private void HandleDeleteMapping(MappingVM mapping)
        {
            // Asks for confirmation first. Only a positive result removes the mapping and saves,
            // and the dialog closes either way.
            var deleteDialog = _pageFactory.Create<Dialog, DialogViewModel>();
            deleteDialog.ViewModel.Message = Localization.Get("ButtonMapping.Main.DeleteConfirmation");
            deleteDialog.ViewModel.Title = Localization.Get("Common.WarningDialogTitle");
            deleteDialog.ViewModel.PositiveButtonText = "Yes";
            deleteDialog.ViewModel.NegativeButtonText = "No";
            deleteDialog.ViewModel.OnResult += (sender, e) =>
            {
                if (e)
                {
                    Mappings.Remove(mapping);
                    AdvancedModeSave();
                }
                deleteDialog.Close();
            };
            deleteDialog.Show(null);
        }
        private void HandleOpenAddMapping()
        {
            // Passing null as the mapping opens the page to create a new one. The result is added
            // and saved only if the page closes with DialogResult true.
            var mappingPage = _pageFactory.Create<MappingPage, MappingViewModel>(
                AppContainer.Container.Resolve<IBindingValidatorFactory>(),
                _userSettingsMonitor,
                AppContainer.Container.Resolve<IRecordingControl>(),
                AppContainer.Container.Resolve<ButtonMappingExecutor>(), 
                null,
                AppContainer.Container.Resolve<IHidHandler>()
                , false
                , true
            );
            mappingPage.ViewModel.OnClose += () =>
            {
                if (mappingPage.ViewModel.DialogResult)
                {
                    var newMapping = mappingPage.ViewModel.ConstructMapping(mappingPage.ViewModel);
                    Mappings.Add(new MappingVM(newMapping, _userSettingsMonitor));
                    AdvancedModeSave();
                }
            };
            mappingPage.Show(WindowIdentifier);
        }

        private void HandleOpenEditMapping(MappingVM mapping)
        {
            // Only SpeechMike and keyboard mappings are editable here. Taps on other kinds are
            // ignored.
            if (mapping.Trigger.DeviceType != TriggerDeviceType.SPEECHMIKE &&
                mapping.Trigger.DeviceType != TriggerDeviceType.KEYBOARD)
            {
                return;
            }

            var mappingPage = _pageFactory.Create<MappingPage, MappingViewModel>(
                AppContainer.Container.Resolve<IBindingValidatorFactory>(),
                _userSettingsMonitor,
                AppContainer.Container.Resolve<IRecordingControl>(),
                AppContainer.Container.Resolve<ButtonMappingExecutor>(),
                mapping.ToMapping(),
                AppContainer.Container.Resolve<IHidHandler>()
                , false
                , true
            );
            mappingPage.ViewModel.OnClose += () =>
            {
                if (mappingPage.ViewModel.DialogResult)
                {
                    // The edited mapping replaces the original at the same index, so the list
                    // order is kept.
                    var index = Mappings.IndexOf(mapping);
                    Mappings[index] = new MappingVM(mappingPage.ViewModel.ConstructMapping(mappingPage.ViewModel), _userSettingsMonitor);
                    AdvancedModeSave();
                }
            };
            mappingPage.Show(WindowIdentifier);
        }

        /// <summary>
        /// Saves the trigger fields into the primary recording mapping. It returns early when there
        /// is no real device selected, when the trigger type is GRAPHICAL (the reset value in
        /// RefreshPrimaryMapping), or while saves are suppressed.
        /// </summary>
        private void AttemptSave()
        {
            _log.Info($"Attempting save");
            if (SelectedDevice == null || SelectedDevice.Value == null)
            {
                return;
            }

            if (_mappings == null)
            {
                return;
            }

            if (TriggerDeviceType == TriggerDeviceType.GRAPHICAL)
            {
                return;
            }

            if (_suppressSave)
            {
                return;
            }

            _log.Info($"save not immediately canceled");


            try
            {
                var bundle = CommonResourceProvider.Instance.GetBundle();
                var localMappings = _userSettingsMonitor.GetMappings();
                // The primary mapping is looked up in a fresh list from the settings monitor, and
                // that list is what gets edited and serialized below.
                var primaryMapping = localMappings.FirstOrDefault(m => m.Equals(_mappingForMainTrigger));
                // A device kind the user had no recording mapping for gets the one the page shows.
                if (primaryMapping == null)
                {
                    primaryMapping = _mappingForMainTrigger;
                    localMappings.Add(primaryMapping);
                }

                // If the list already has a valid dictation recording mapping with the same
                // trigger, nothing is saved. For example, choosing a SpeechMike button that is
                // already bound to dictation returns here, which also stops the reload after a
                // save from saving again.
                if (Mappings.Any(m => !m.DeserializationFailed && m.Action is MapActionRecording && (m.Action as MapActionRecording).RecordingGroup == RecordingGroup.Dictation &&
                                 ((TriggerDeviceType == TriggerDeviceType.SPEECHMIKE &&
                                  m.Trigger is MapTriggerSpeechmike &&
                                  (m.Trigger as MapTriggerSpeechmike).Button == TriggerDeviceButton) ||
                                 (TriggerDeviceType == TriggerDeviceType.KEYBOARD &&
                                  m.Trigger is MapTriggerKeyboard &&
                                  TriggerKeyStrokes.Any() &&
                                  (m.Trigger as MapTriggerKeyboard).Key == TriggerKeyStrokes[0]) ||
                                 (TriggerDeviceType == TriggerDeviceType.FOOTPEDAL &&
                                  m.Trigger is MapTriggerPedal &&
                                  (m.Trigger as MapTriggerPedal).Button == TriggerDeviceButton) ||
                                 (TriggerDeviceType == TriggerDeviceType.HANDCONTROL &&
                                  m.Trigger is MapTriggerHandControl &&
                                  (m.Trigger as MapTriggerHandControl).Button == TriggerDeviceButton))))
                {
                    _log.Info("identical mapping exists");
                    return;
                }

                // An inherited primary mapping, or a last-of-kind foot pedal or hand control
                // mapping, is not changed in place. A deep copy of its action and trigger is added
                // and edited, so the source mapping stays as it was.
                if (primaryMapping.IsInherited || (IsLastOfType(primaryMapping, localMappings) &&
                    (TriggerDeviceType == TriggerDeviceType.FOOTPEDAL || TriggerDeviceType == TriggerDeviceType.HANDCONTROL)))
                {
                    var sourceMapping = primaryMapping;
                    primaryMapping = new SelsaLia.Core.ButtonMapping.Mapping
                    {
                        Action = sourceMapping.Action.CloneDeep(),
                        Trigger = sourceMapping.Trigger.CloneDeep()
                    };
                    localMappings.Add(primaryMapping);
                }

                // Builds the new trigger from the current fields. A keyboard trigger changes only
                // if a keystroke was captured, and types not listed here leave the trigger
                // unchanged.
                switch (TriggerDeviceType)
                {
                    case TriggerDeviceType.KEYBOARD:
                        if (TriggerKeyStrokes.Count > 0)
                        {
                            primaryMapping.Trigger = new MapTriggerKeyboard(TriggerKeyStrokes[0]);
                        }
                        break;
                    case TriggerDeviceType.SPEECHMIKE:
                        primaryMapping.Trigger = new MapTriggerSpeechmike(TriggerDeviceButton);
                        break;
                    case TriggerDeviceType.HANDCONTROL:
                        primaryMapping.Trigger = new MapTriggerHandControl(TriggerDeviceButton);
                        break;
                    case TriggerDeviceType.FOOTPEDAL:
                        primaryMapping.Trigger = new MapTriggerPedal(TriggerDeviceButton);
                        break;
                }

                // Remembered so that the next save finds this mapping by Equals.
                _mappingForMainTrigger = primaryMapping;

                // Only mappings the user owns, or local shadows of inherited ones, are written.
                // Other inherited mappings are left out.
                var serializedString = MappingSerializer.Serialize(localMappings.Where(m => !m.IsInherited || m.IsLocalShadow).ToList());

                bundle.UserSettings.setProperty("DD.Shortcuts", serializedString);
                UserManagerExtension.AsyncSaveSettings(bundle.UserManager, bundle.UserSettings, _userSessionDetails);
                _log.Info($"save successful");
                // The displayed list is rebuilt from the settings monitor after the save.
                ReloadMappingsList();
            }
            catch (Exception exception)
            {
                // Failures are logged with the device's full name, and an error page is shown.
                // Nothing is rethrown.
                _log.Error($"Failed to save recording device '{SelectedDevice.Value.FullName}'", exception);
                var message = Localization.Get("MicSetup.Main.Error.Saving");
                var errorPage = _pageFactory.Create<ErrorPage, ErrorPageViewModel>();
                errorPage.ViewModel.Message = message;
                errorPage.Show();
            }
        }

        private void AdvancedModeSave()
        {
            _log.Info($"Advanced save start");
            // Serializes the list as displayed. Inherited mappings that are not local shadows are
            // dropped, and so are those whose trigger display name is "none" in any letter case.
            var serializedString = MappingSerializer.Serialize(Mappings.Select(m => m.ToMapping()).Where(m => (!m.IsInherited || m.IsLocalShadow) && !m.Trigger.DisplayName.Equals("none", StringComparison.CurrentCultureIgnoreCase)).ToList());
            var bundle = CommonResourceProvider.Instance.GetBundle();
            bundle.UserSettings.setProperty("DD.Shortcuts", serializedString);
            UserManagerExtension.AsyncSaveSettings(bundle.UserManager, bundle.UserSettings, _userSessionDetails);
            _log.Info($"Advanced save successful");

            // Lock data is regenerated on copies with the old LockData cleared, and the displayed
            // list is then refilled from those copies.
            MappingVM[] copy = new MappingVM[Mappings.Count];
            Mappings.CopyTo(copy, 0);

            var newMappings = copy.ToList().Select(m => m.ToMapping()).ToList();
            newMappings.ForEach(m => m.LockData = null);

            MainMappingViewModel.GenerateAllLockData(newMappings, _userSettingsMonitor.GetMacros(), _userSessionDetails.IsAdmin, _userSessionDetails.IsGroup);

            Mappings.Clear();
            newMappings.ForEach(m => Mappings.Add(new MappingVM(m, _userSettingsMonitor)));
        }

        private void ReloadMappingsList()
        {
            List<SelsaLia.Core.ButtonMapping.Mapping> mappings = new List<SelsaLia.Core.ButtonMapping.Mapping>();
            // Only recording-action mappings are shown. Mobile-trigger mappings appear only while
            // a mobile is paired.
            _userSettingsMonitor.GetMappings().Where(m => (MobileIsPaired 
                || m.Trigger.DeviceType != TriggerDeviceType.MOBILE)
                && m.Action is MapActionRecording)
                .ToList().ForEach(mapping => mappings.Add(mapping));

            // Lock data is computed against the macros and the session's admin and group flags
            // before the list is refilled.
            MainMappingViewModel.GenerateAllLockData(mappings, _userSettingsMonitor.GetMacros(), _userSessionDetails.IsAdmin, _userSessionDetails.IsGroup);

            Mappings.Clear();
            mappings.ForEach(m => Mappings.Add(new MappingVM(m, _userSettingsMonitor)));
        }

        private void RefreshPrimaryMapping(RecordingDevice device)
        {
            // Does nothing if the settings monitor has no mapping list.
            if (_userSettingsMonitor.GetMappings() == null) return;
            _refreshingPrimaryMapping = true;
            // All trigger fields are reset first, and GRAPHICAL makes AttemptSave return if
            // anything fires before the device's real type is set.
            TriggerDeviceType = TriggerDeviceType.GRAPHICAL;
            TriggerKeyStrokes.Clear();
            TriggerDeviceButton = HidButton.NONE;
            AllowNonKeyboard = false;

            if (device != null)
            {
                // Looks up the primary recording mapping for the device's kind among the stored
                // mappings.
                var mapping = DeviceTypeExtensions.GetPrimaryMapping(device.DeviceType, _userSettingsMonitor.GetMappings());

                TriggerDeviceType = mapping.Trigger.DeviceType;
                DisableTrigger = false;

                // A SpeechMike trigger allows non-keyboard input and loads its button. A keyboard
                // trigger loads its key. A mobile trigger loads its button and disables trigger
                // editing.
                if (mapping.Trigger is MapTriggerSpeechmike speechMikeTrigger)
                {
                    AllowNonKeyboard = true;
                    TriggerDeviceButton = speechMikeTrigger.Button;
                }
                else if (mapping.Trigger is MapTriggerKeyboard keyboardTrigger)
                {
                    TriggerKeyStrokes.Add(keyboardTrigger.Key);
                }
                else if (mapping.Trigger is MapTriggerMobile mobileTrigger)
                {
                    MobileButton = mobileTrigger.Button;
                    DisableTrigger = true;
                }

                _mappingForMainTrigger = mapping;
            }

            // Saves are allowed again only after every field matches the stored mapping.
            _refreshingPrimaryMapping = false;
        }

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _devicesMonitor.DevicePluggedIn -= HandleDeviceConnected;
                _devicesMonitor.DeviceUnplugged -= HandleDeviceUnplugged;
            }
        }

        /// <summary>
        /// True when the mapping is the only recording mapping left for its action's device kind.
        /// Foot pedal and hand control triggers are not counted, and a non-recording action gives
        /// false. For example, with two keyboard-trigger recording mappings this returns false for
        /// both.
        /// </summary>
        public static bool IsLastOfType(SelsaLia.Core.ButtonMapping.Mapping mapping, IList<SelsaLia.Core.ButtonMapping.Mapping> mappings)
        {
            if (!(mapping.Action is MapActionRecording)) { return false; }
            var trigMaps = (mapping.Action as MapActionRecording).DeviceType.GetFullMappings(mappings)
            .Where(m => m.Trigger.DeviceType != TriggerDeviceType.FOOTPEDAL && m.Trigger.DeviceType != TriggerDeviceType.HANDCONTROL)
            .ToList();
            // An empty remaining set also counts as last.
            return !(trigMaps.Any()) || ((trigMaps.Count() == 1) && trigMaps.Contains(mapping));
        }

        private void UnlinkMobile(object obj)
        {
            var dialog = _pageFactory.Create<Dialog>();
            var viewModel = new DialogViewModel
            {
                Title = Localization.Get("MicSetup.Main.Menu.UnLinkMobile.ConfirmationTitle"),
                Message = Localization.Get("MicSetup.Main.Menu.UnLinkMobile.Confirmation"),
                PositiveButtonText = Localization.Get("MicSetup.Main.Menu.UnLinkMobile.Button"),
                NegativeButtonText = Localization.Get("Common.Cancel")
            };
            viewModel.OnResult += (sender, result) =>
            {
                // The confirmation dialog closes whatever the result.
                dialog.Close();
                if (result)
                {
                    var bundle = CommonResourceProvider.Instance.GetBundle();
                    // Unlinking clears the last-paired date and increments the pair counter, for
                    // example from 3 to "4", then saves the settings.
                    var pairCount = bundle.UserSettings.getLongProperty("DD.PairedMobileCounter", 0L);
                    bundle.UserSettings.setProperty("DD.LastPairedMobileDate", "");
                    bundle.UserSettings.setProperty("DD.PairedMobileCounter", (++pairCount).ToString());
                    UserManagerExtension.AsyncSaveSettings(bundle.UserManager, bundle.UserSettings, _userSessionDetails);
                    MobileIsPaired = false;
                    // The consumer is disconnected and then reconnected with the current bundle.
                    MobileAudioConsumer.Disconnect();
                    TryConnectMobileAudioConsumer(bundle);
                    _log.Info("unlink success");
                    // Mobile-trigger mappings drop out of the list now that MobileIsPaired is
                    // false, and the device selection is re-matched.
                    ReloadMappingsList();
                    SelectPreferredDevice();
                }
            };
            dialog.BindingContext = viewModel;
            dialog.Show(WindowIdentifier);
        }

        public void UpdateCommonResources(CommonResourcesBundle bundle)
        {
            // Updates are posted to the UI thread. Calibration stays enabled only while the
            // recognizer exposes an audio source.
            UiThreadUtil.BeginInvokeIfRequired(() =>
            {
                CalibrationEnabled = bundle.AsyncRecognizer?.getAudioEventSource() != null;
                TryConnectMobileAudioConsumer(bundle);
            });
        }
        private void TryConnectMobileAudioConsumer(CommonResourcesBundle bundle = null)
        {
            // The bundle is null when no argument is passed. The session's speaker id and login
            // name are passed along with it.
            MobileAudioConsumer.Connect(bundle, _userSessionDetails.SpeakerOid, _userSessionDetails.LoginName);
        }
    }
}
