/*
 * Turns raw input reports from a dictation microphone into press and release events. Initialize
 * registers DataReadCallback with the device listener. Each report is widened into a 32-bit flag
 * word and handed to RaiseButtonStateChanged, which compares it with the previous report's flags
 * held in keyState. For every key whose bit changed, it raises a preview event and then a button
 * event. A lock shared by all instances serializes these comparisons.
 */
using Foundation;
using HidControl;
using System;
using System.Collections.Generic;
using System.Linq;
using DesktopDictation;

namespace SelsaLia.macOS.Lib.HID
{
    public class NormenexPowerMicHandler : HidHandler
    {

        /// <summary>
        /// Each key except None is a single bit of the report word. None sets all 32 bits and
        /// serves only as the no-report-yet marker.
        /// </summary>
        [Flags]
        private enum PowerMicKey : uint
        {
            None = 0xffffffff,
            Record = 0x00040000,
            Text = 0x00010000,
            TabBack = 0x00020000,
            TabForward = 0x00080000,
            PlayPause = 0x00400000,
            CheckMark = 0x01000000,
            CustomLeft = 0x00800000,
            CustomRight = 0x02000000,
            CustomLower = 0x20000000
        }

        /// <summary>
        /// Starts as None, meaning no report has been seen yet. On the first report every key that
        /// is set is treated as newly pressed.
        /// </summary>
        PowerMicKey keyState = PowerMicKey.None;

        static readonly Dictionary<PowerMicKey, HidButton> keyButtonDict = new Dictionary<PowerMicKey, HidButton>()
        {
            { PowerMicKey.Record, HidButton.MicrophoneRecord },
            { PowerMicKey.Text, HidButton.MicrophoneText },
            { PowerMicKey.TabBack, HidButton.MicrophoneTabBack },
            { PowerMicKey.TabForward, HidButton.MicrophoneTabForward },
            { PowerMicKey.PlayPause, HidButton.MicrophonePlayPause },
            { PowerMicKey.CheckMark, HidButton.MicrophoneCheck },
            { PowerMicKey.CustomLeft, HidButton.MicrophoneCustomLeft },
            { PowerMicKey.CustomRight, HidButton.MicrophoneCustomRight },
            { PowerMicKey.CustomLower, HidButton.MicrophoneCustomLower }
        };

        #region Overrides

        /// <summary>
        /// Static, so reports from every instance are processed one at a time, even though each
        /// instance keeps its own keyState.
        /// </summary>
        static object buttonStateLock = new object();

        public override void Initialize()
        {
            if (_isInitialized)
                return;
            _log.Info("Initializing NormenexPowerMicHandler");

            _devices = new List<HidInfo>();

            hidMonitorBuilder.StartDeviceListener(0x0554, DataReadCallback, DeviceConnectedCallback, DeviceDisconnectedCallback);

            _isInitialized = true;
            _log.Info("Initialized NormenexPowerMicHandler");
        }

        protected override void DataReadCallback(NSNotification notification)
        {
            var deviceId = GetDeviceId(notification);
            if (deviceId == null)
                return;
            var dataBufferArray = ((NSData)notification.UserInfo["data"]).ToArray();
            // Report byte i is copied to index i+1 and index 0 stays zero, then the buffer is read
            // little-endian as on macOS hardware. The report 00 04 00 becomes bytes 00 00 04 00,
            // which reads as 0x00040000, the Record bit. The four-byte buffer fits reports of up
            // to three bytes.
            var arrayToConvert = new byte[4];
            arrayToConvert[0] = 0;
            for (short i = 0; i < dataBufferArray.Length; i++)
            {
                arrayToConvert[i + 1] = dataBufferArray[i];
            }
            var flags = BitConverter.ToUInt32(arrayToConvert, 0);
            // First throws InvalidOperationException unless the id is already listed in _devices.
            RaiseButtonStateChanged(flags, _devices.First(info => info.Id == deviceId.StringValue));
        }

        protected override void RaiseButtonStateChanged(uint flags, HidInfo hidInfo)
        {
            lock (buttonStateLock)
            {
                // Type and manufacturer are stamped on the shared HidInfo on every report, so
                // listeners always see a Normenex speech microphone.
                hidInfo.Type = HidType.SpeechMicrophone;
                hidInfo.Manufacturer = HidManufacturer.Normenex;

                var parsedFlags = (PowerMicKey)Enum.Parse(typeof(PowerMicKey), flags.ToString());

                Enum.GetValues(typeof(PowerMicKey))
                    .Cast<PowerMicKey>()
                    .ToList()
                    .ForEach(key =>
                {
                    if (key == PowerMicKey.None)
                    {
                        return;
                    }
                    // A press is a bit set now that was clear before. The keyState == None test is
                    // needed because None holds every bit, so HasFlag would otherwise count every
                    // key as already held. Example: previous 0x00040000, current 0x00050000 raises
                    // a press of Text only.
                    if (parsedFlags.HasFlag(key) && (keyState == PowerMicKey.None || !keyState.HasFlag(key)))
                    {
                        _log.Info($"PowerMic {hidInfo.Id} pressed {key}");
                        RaisePreviewButtonPressed(this, new PreviewHidButtonPressedEventArgs(this, hidInfo, keyButtonDict[key], false));
                        RaiseButtonPressed(this, new HidButtonPressedEventArgs(this, hidInfo, keyButtonDict[key], false));
                    }
                    else if (!parsedFlags.HasFlag(key) && keyState != PowerMicKey.None && keyState.HasFlag(key))
                    {
                        // A release is a bit that was set in the previous report and is clear now.
                        // None is excluded, so the first report never releases anything.
                        _log.Info($"Olympus mic {hidInfo.Id} released {key}");
                        RaisePreviewButtonPressed(this, new PreviewHidButtonPressedEventArgs(this, hidInfo, keyButtonDict[key], true));
                        RaiseButtonPressed(this, new HidButtonPressedEventArgs(this, hidInfo, keyButtonDict[key], true));
                    }
                });

                // Stored only after every key is compared, so the whole report is checked against
                // the previous flags. A word with every bit set equals None, and the next report
                // then counts all its keys as new presses.
                keyState = parsedFlags;
            }
        }

        #endregion
    }
}
