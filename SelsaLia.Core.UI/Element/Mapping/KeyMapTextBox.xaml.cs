/*
 * A Xamarin.Forms control that captures one key mapping. The mapping is either keyboard keys typed
 * into the inner KeyCaptureEntry, or a button from a HID device such as a foot control, Bluetooth
 * remote or Lightspeed device. Keyboard input arrives through the PreviewKeyDown delegate, which
 * is installed when a binding context is set. HID buttons arrive through the view model's handler
 * or through a consumer's RemoteButtonPressed. Each path acts only while the inner entry has focus
 * and writes DeviceType, DeviceButton and KeyStrokes; every change then flows into UpdateText,
 * which rebuilds the shown text on the UI thread. Focus changes on the entry raise
 * DisableRecordingAndMappings and EnableRecordingAndMappings.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using ApplicationControl.Core;
using ApplicationInterfaceLib.Core;
using SelsaLia.Core.ButtonMapping;
using SelsaLia.Core.Device;
using SelsaLia.Core.RecognizerMonitoring;
using SelsaLia.Core.RecognizerMonitoring.EventArgs;
using SelsaLia.Core.UI.Behaviors;
using SelsaLia.Core.UI.ViewModel.Mapping;
using HidControl;
using log4net;
using ResourceManagement;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Element.Mapping
{
    public partial class KeyMapTextBox : ContentView
    {
        #region Bindable Properties

        /// <summary>
        /// Only the HID preview path checks this; while false,
        /// UnifiedHidHandler_PreviewButtonPressed returns without changing the mapping.
        /// </summary>
        public static readonly BindableProperty AllowNonKeyboardProperty = BindableProperty.Create("AllowNonKeyboard",
            typeof(bool), typeof(KeyMapTextBox), null, BindingMode.OneWay);

        public bool AllowNonKeyboard
        {
            get { return (bool)GetValue(AllowNonKeyboardProperty); }
            set { SetValue(AllowNonKeyboardProperty, value); }
        }

        public static readonly BindableProperty KeyValidationPredicateProperty = BindableProperty.Create(
            "KeyValidationPredicate", typeof(Predicate<object>), typeof(KeyMapTextBox),
            default(Predicate<object>), BindingMode.OneWay);

        public Predicate<object> KeyValidationPredicate
        {
            get => (Predicate<object>)GetValue(KeyValidationPredicateProperty);
            set => SetValue(KeyValidationPredicateProperty, value);
        }

        /// <summary>
        /// Shares the DeviceButton change callback, so setting it refreshes the text; UpdateText
        /// shows it only when DeviceType is IPhoneRemote.
        /// </summary>
        public static readonly BindableProperty MobileButtonProperty = BindableProperty.Create(
            "MobileButton", typeof(MobileButton), typeof(KeyMapTextBox),
            MobileButton.None, BindingMode.TwoWay, null, OnDeviceButtonPropertyChanged);

        public MobileButton MobileButton
        {
            get => (MobileButton)GetValue(MobileButtonProperty);
            set => SetValue(MobileButtonProperty, value);
        }

        /// <summary>
        /// Holds the HID button for non-keyboard mappings; a captured keyboard key resets it to
        /// HidButton.None.
        /// </summary>
        public static readonly BindableProperty DeviceButtonProperty = BindableProperty.Create("DeviceButton",
            typeof(HidButton), typeof(KeyMapTextBox),
            HidButton.None, BindingMode.TwoWay, null, OnDeviceButtonPropertyChanged);

        public HidButton DeviceButton
        {
            get => (HidButton)GetValue(DeviceButtonProperty);
            set => SetValue(DeviceButtonProperty, value);
        }

        /// <summary>
        /// Chooses which of KeyStrokes, DeviceButton or MobileButton UpdateText shows; clearing
        /// sets it to None, which also hides the device type indicator.
        /// </summary>
        public static readonly BindableProperty DeviceTypeProperty = BindableProperty.Create("DeviceType",
            typeof(TriggerDeviceType), typeof(KeyMapTextBox),
            TriggerDeviceType.Keyboard, BindingMode.TwoWay, null, OnDeviceTypePropertyChanged);

        public TriggerDeviceType DeviceType
        {
            get => (TriggerDeviceType)GetValue(DeviceTypeProperty);
            set => SetValue(DeviceTypeProperty, value);
        }

        /// <summary>
        /// Each instance that never sets KeyStrokes gets its own default collection, watched for
        /// changes so the text stays current.
        /// </summary>
        public static readonly BindableProperty KeyStrokesProperty = BindableProperty.Create("KeyStrokes",
            typeof(SafeObservableCollection<VirtualKey>), typeof(KeyMapTextBox),
            null, BindingMode.OneWay, null, OnKeyStrokesPropertyChanged,
            defaultValueCreator: b =>
            {
                var strokes = new SafeObservableCollection<VirtualKey>();
                if (b is KeyMapTextBox box)
                    strokes.CollectionChanged += box.KeyStrokes_CollectionChanged;
                return strokes;
            });

        public SafeObservableCollection<VirtualKey> KeyStrokes
        {
            get => (SafeObservableCollection<VirtualKey>)GetValue(KeyStrokesProperty);
            set => SetValue(KeyStrokesProperty, value);
        }

        public static readonly BindableProperty PulseOnFocusProperty = BindableProperty.Create("PulseOnFocus", typeof(bool), typeof(KeyMapTextBox), default(bool), BindingMode.OneWay);

        public bool PulseOnFocus
        {
            get => (bool)GetValue(PulseOnFocusProperty);
            set => SetValue(PulseOnFocusProperty, value);
        }

        /// <summary>
        /// The default is looked up once, when the static field is initialised, so it uses the
        /// language active at that moment.
        /// </summary>
        public static readonly BindableProperty WatermarkTextProperty = BindableProperty.Create("WatermarkText",
            typeof(string), typeof(KeyMapTextBox), Localization.Get("ButtonMapping.Edit.Button.Watermark"), BindingMode.TwoWay);

        public string WatermarkText
        {
            get => (string)GetValue(WatermarkTextProperty);
            set => SetValue(WatermarkTextProperty, value);
        }

        public static readonly BindableProperty IsClearableProperty = BindableProperty.Create(
            "IsClearable", typeof(bool), typeof (KeyMapTextBox),
            default(bool), BindingMode.OneWay);

        public bool IsClearable
        {
            get => (bool)GetValue(IsClearableProperty);
            set => SetValue(IsClearableProperty, value);
        }

        public static readonly BindableProperty ClearTooltipProperty = BindableProperty.Create(
            "ClearTooltip", typeof (string), typeof (KeyMapTextBox),
            "Clear", BindingMode.OneWay);

        public string ClearTooltip
        {
            get => (string)GetValue(ClearTooltipProperty);
            set => SetValue(ClearTooltipProperty, value);
        }

        /// <summary>
        /// The constructor subscribes OnCleared, so the mapping is reset before any handler added
        /// later runs.
        /// </summary>
        public event Action Cleared;

        public static readonly BindableProperty SelectionStartProperty = BindableProperty.Create(
            "SelectionStart", typeof (int), typeof (KeyMapTextBox),
            0, BindingMode.OneWay);

        public int SelectionStart
        {
            get => (int)GetValue(SelectionStartProperty);
            set => SetValue(SelectionStartProperty, value);
        }

        public static readonly BindableProperty SelectionLengthProperty = BindableProperty.Create(
             "SelectionLength", typeof (int), typeof (KeyMapTextBox),
             0, BindingMode.OneWay);

        public int SelectionLength
        {
            get => (int)GetValue(SelectionLengthProperty);
            set => SetValue(SelectionLengthProperty, value);
        }

        /// <summary>
        /// UpdateText sets this to false only when DeviceType is None.
        /// </summary>
        bool _isDeviceTypeVisible = true;
        public bool IsDeviceTypeVisible 
        {
            get => _isDeviceTypeVisible;
            set
            {
                _isDeviceTypeVisible = value;
                OnPropertyChanged(nameof(IsDeviceTypeVisible));
            }
        } 


        #endregion

        #region Commands

        /// <summary>
        /// Ignored while the control is disabled; otherwise Cleared resets the mapping through
        /// OnCleared, then focus returns to the entry, whose Focused handler raises
        /// DisableRecordingAndMappings.
        /// </summary>
        public ICommand ClearCommand => new Command(() =>
        {
            if (!IsEnabled)
                return;

            Cleared?.Invoke();
            TheKeyCaptureEntry.Focus();
        });

        #endregion

        /// <summary>
        /// Kept so its PreviewButtonPressed subscription can be removed when the binding context
        /// changes.
        /// </summary>
        HidControl.IHidHandler _hidHandler;
        /// <summary>
        /// The three properties that together make up a mapping.
        /// </summary>
        public BindableProperty[] ValidatedBindings => new[] { DeviceTypeProperty, KeyStrokesProperty, DeviceButtonProperty };
        public bool ShowWatermark => Content == null;

        /// <summary>
        /// Forwards to the inner entry; UpdateText is what normally writes it.
        /// </summary>
        public string Text
        {
            get => KeyCaptureEntry.Text;
            set => KeyCaptureEntry.Text = value;
        }

        public KeyPreviewEntry TheKeyCaptureEntry => KeyCaptureEntry;

        /// <summary>
        /// When false, each key replaces the earlier ones and ends capture by unfocusing; when
        /// true, keys add up and focus stays.
        /// </summary>
        public bool AllowMultipleKeys { get; set; }


        /// <summary>
        /// Raised when the entry loses focus; DisableRecordingAndMappings is raised when it gains
        /// focus.
        /// </summary>
        public event EventHandler EnableRecordingAndMappings;
        public event EventHandler DisableRecordingAndMappings;
        /// <summary>
        /// Raised only at the end of UpdateText; its early returns, which set the text empty or
        /// show the IPhoneRemote button, skip it.
        /// </summary>
        public event EventHandler ReevaluateWatermarkVisibility;

        public KeyMapTextBox()
        {
            InitializeComponent();

            // In the designer the constructor stops here, so no handlers are attached and no
            // defaults are set.
            if (UiThreadUtil.IsDesignTime())
                return;
            this.SetValue(KeyMapTextBoxBehaviors.IsDictationEnabledProperty, false);

            PulseOnFocus = true;
            IsClearable = true;
            BindingContextChanged += OnDataContextChanged;
            Cleared += OnCleared;

            // If nothing subscribes to EnableRecordingAndMappings and a debugger is attached,
            // execution breaks here.
            this.KeyCaptureEntry.Focused += (s, a) =>
            {
                if (this.EnableRecordingAndMappings == null && Debugger.IsAttached)
                    Debugger.Break();
                this.DisableRecordingAndMappings?.Invoke(this, EventArgs.Empty);
            };

            this.KeyCaptureEntry.Unfocused += (s, a) =>
            {
                this.EnableRecordingAndMappings?.Invoke(this, EventArgs.Empty);
            };
            UpdateText();
            
        }

        /// <summary>
        /// Sends a consumer's remote button presses into RemoteButtonPressed; each call adds
        /// another subscription.
        /// </summary>
        public void SubscribeToRemoteHID(BaseAudioConsumer consumer)
        {
            consumer.RemoteButtonPressed += RemoteButtonPressed;
        }

        /// <summary>
        /// Runs on the UI thread and acts only while the entry has focus. Unlike the preview path,
        /// it does not check IsEnabled or AllowNonKeyboard, does not clear KeyStrokes and does not
        /// unfocus.
        /// </summary>
        private void RemoteButtonPressed(object sender, RemoteButtonPressedEventArgs remoteButtonPressedEventArgs)
        {
            if (UiThreadUtil.IsDesignTime())
                return;

            UiThreadUtil.BeginInvokeIfRequired(() =>
            {
                if (!this.KeyCaptureEntry.IsFocused)
                    return;

                // A HidType not listed keeps the current DeviceType but still stores the button.
                // For Bluetooth, DeviceType becomes IPhoneRemote, so UpdateText then shows
                // MobileButton and not the DeviceButton set below.
                switch (remoteButtonPressedEventArgs.DeviceInfo.Type)
                {
                    case HidType.Logitech:
                        DeviceType = TriggerDeviceType.FootControl;
                        break;
                    case HidType.Bluetooth:
                        DeviceType = TriggerDeviceType.IPhoneRemote;
                        break;
                    case HidType.BluetoothLightspeed:
                        DeviceType = TriggerDeviceType.LightspeedDevice;
                        break;
                    case HidType.LightspeedLogitech:
                        DeviceType = TriggerDeviceType.PlusLightspeedLogitechReceiver;
                        break;
                }

                DeviceButton = remoteButtonPressedEventArgs.Button;
                UpdateText();
            });
        }

        /// <summary>
        /// Any add, remove or clear on the current KeyStrokes collection refreshes the text.
        /// </summary>
        private void KeyStrokes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            UpdateText();
        }

        /// <summary>
        /// Each SetValue also triggers UpdateText through the property callbacks. With DeviceType
        /// None and DeviceButton None, UpdateText falls into the non-keyboard, no-button branch and
        /// empties the text.
        /// </summary>
        private void OnCleared()
        {
            SetValue(DeviceButtonProperty, HidButton.None);
            SetValue(DeviceTypeProperty, TriggerDeviceType.None);
            KeyStrokes?.Clear();
            UpdateText();
        }

        /// <summary>
        /// A null context returns early and keeps the earlier handler subscription. A non-null
        /// context that does not implement IKeyMapTextBoxViewModel throws.
        /// </summary>
        private void OnDataContextChanged(object sender, EventArgs dependencyPropertyChangedEventArgs)
        {
            if (this.BindingContext == null)
                return;

            var viewModel = BindingContext as IKeyMapTextBoxViewModel;
            if (viewModel == null && BindingContext != null)
                throw new Exception("Must have the DataContext implement IKeyMapTextBoxViewModel");

            if (_hidHandler != null)
                _hidHandler.PreviewButtonPressed -= UnifiedHidHandler_PreviewButtonPressed;
            _hidHandler = viewModel.GetHidHandler();
            // The earlier handler is unsubscribed before the new one is subscribed.
            _hidHandler.PreviewButtonPressed += UnifiedHidHandler_PreviewButtonPressed;

            // The returned bool tells whether this control took the key.
            KeyCaptureEntry.PreviewKeyDown = Keyboard_PreviewKeyDown;
            UpdateText();

        }

		/// <summary>
		/// Returns false for Pause and PlayPause, when the entry lacks focus or the control is
		/// disabled, and for modifier keys and Back, so none of these become a mapping. Example:
		/// with AllowMultipleKeys true, pressing A then B leaves KeyStrokes holding A and B; with
		/// it false, only B remains.
		/// </summary>
		private bool Keyboard_PreviewKeyDown(FdKey key)
		{

            if (key == FdKey.Pause|| key == FdKey.PlayPause)
                return false;

            // not focused or not enabled then let the other guy handle it.
            if (!this.KeyCaptureEntry.IsFocused || !this.IsEnabled)
                return false;

            if (key == FdKey.Shift || key == FdKey.Control || key == FdKey.Alt || key == FdKey.LeftWin || key == FdKey.RightWin || key == FdKey.Back)
                return false;

            // Assigning a new collection runs OnKeyStrokesPropertyChanged, which subscribes to it.
            if (KeyStrokes == null)
                KeyStrokes = new SafeObservableCollection<VirtualKey>();

            if (!AllowMultipleKeys)
                KeyStrokes.Clear();

            // Set before Add so that the UpdateText triggered by the collection change already
            // renders the keyboard case.
            DeviceType = TriggerDeviceType.Keyboard;
            KeyStrokes.Add(new VirtualKey(key));
            DeviceButton = HidButton.None;

            if (!AllowMultipleKeys)
            {
                // Raises ClearNativeFocusRequested on the entry, then unfocuses it; the Unfocused
                // handler raises EnableRecordingAndMappings.
                KeyCaptureEntry.RequestClearNativeFocus();
                this.KeyCaptureEntry.Unfocus();
            }
            UpdateText();
            return true;
        }

        /// <summary>
        /// Runs on the UI thread and needs focus, IsEnabled and AllowNonKeyboard. A press, or a
        /// release with no button, is only marked Handled, so only a real release records a
        /// mapping.
        /// </summary>
        private void UnifiedHidHandler_PreviewButtonPressed(object sender, PreviewHidButtonPressedEventArgs args)
        {
            UiThreadUtil.BeginInvokeIfRequired(() =>
            {
                if (!this.KeyCaptureEntry.IsFocused || !this.IsEnabled || !this.AllowNonKeyboard)
                    return;

                if (!args.IsReleased || args.Button == HidButton.None)
                {
                    args.Handled = true;
                    return;
                }

                // Every HidType other than the two Lightspeed types, Logitech and Bluetooth
                // included, maps to FootControl here.
                TriggerDeviceType deviceType = TriggerDeviceType.FootControl;
                if (args.DeviceInfo.Type == HidType.BluetoothLightspeed)
                    deviceType = TriggerDeviceType.LightspeedDevice;
                else if (args.DeviceInfo.Type == HidType.LightspeedLogitech)
                    deviceType = TriggerDeviceType.PlusLightspeedLogitechReceiver;

                DeviceType = deviceType;
                DeviceButton = args.Button;
                // Clearing KeyStrokes keeps a device mapping from also carrying leftover keys.
                KeyStrokes?.Clear();
                args.Handled = true;

                KeyCaptureEntry.RequestClearNativeFocus();
               
                this.KeyCaptureEntry.Unfocus();
                UpdateText();

            });

        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one, so only
        /// the current collection drives the text.
        /// </summary>
        private static void OnKeyStrokesPropertyChanged(BindableObject depObject, Object oldValue, Object newValue)
        {
            var textBox = depObject as KeyMapTextBox;
            if (textBox == null)
                return;

            if (oldValue != null)
                ((SafeObservableCollection<VirtualKey>) oldValue).CollectionChanged -= textBox.KeyStrokes_CollectionChanged;


            if (newValue != null)
                ((SafeObservableCollection<VirtualKey>) newValue).CollectionChanged += textBox.KeyStrokes_CollectionChanged;

            textBox.UpdateText();
        }

        private static void OnDeviceTypePropertyChanged(BindableObject depObject, Object oldValue, Object newValue)
        {
            var textBox = depObject as KeyMapTextBox;
            if (textBox == null)
                return;

            textBox.UpdateText();
        }

        /// <summary>
        /// Used by both DeviceButton and MobileButton.
        /// </summary>
        private static void OnDeviceButtonPropertyChanged(BindableObject depObject, Object oldValue, Object newValue)
        {
            var textBox = depObject as KeyMapTextBox;
            if (textBox == null)
                return;

            textBox.UpdateText();
        }

        /// <summary>
        /// Recomputes Text on the UI thread in this order. IPhoneRemote shows MobileButton.
        /// Keyboard with no keys, or any other type with DeviceButton None, gives empty text.
        /// Otherwise the type's value is shown uppercased: for Keyboard, each key's ToString joined
        /// with ", ". DeviceType None with a button set matches no case, so Text stays unchanged.
        /// </summary>
        private void UpdateText()
        {
            if (UiThreadUtil.IsDesignTime())
                return;

            UiThreadUtil.BeginInvokeIfRequired(() =>
            {
                // Set before any early return, so the indicator follows DeviceType even when the
                // text is emptied.
                IsDeviceTypeVisible = DeviceType != TriggerDeviceType.None;
                if (DeviceType == TriggerDeviceType.IPhoneRemote)
                {
                    Text = MobileButton.ToString().ToUpper();

                    return;
                }

                if (DeviceType == TriggerDeviceType.Keyboard)
                {
                    if (KeyStrokes == null || !KeyStrokes.Any())
                    {
                        Text = "";

                        return;
                    }
                }

                if (DeviceType != TriggerDeviceType.Keyboard && DeviceButton == HidButton.None)
                {
                    Text = "";

                    return;
                }

                switch (DeviceType)
                {
                    case TriggerDeviceType.FootControl:
                        Text = DeviceButton.ToString().ToUpper();
                        break;
                    case TriggerDeviceType.Keyboard:

                        if (KeyStrokes != null && KeyStrokes.Any())
                            Text = string.Join(", ", KeyStrokes).ToUpper();
                        else
                            Text = "";
                        break;
                    case TriggerDeviceType.LightspeedDevice:
                        Text = DeviceButton.ToString().ToUpper();
                        break;
                    case TriggerDeviceType.PlusLightspeedLogitechReceiver:
                        Text = DeviceButton.ToString().ToUpper();
                        break;
                }

                // Reached only when no early return above was taken.
                ReevaluateWatermarkVisibility?.Invoke(this, EventArgs.Empty);
            });
        }

        void FlashBackground()
        {
            Console.WriteLine("The input should be flashing.");
        }
    }
}
