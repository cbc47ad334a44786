/*
 * Turns input reports from an Olympus recorder into per-button press and release events.
 * Initialize creates the device list and starts the Cocoa listener with the base class's connect
 * and disconnect callbacks and this class's DataReadCallback. The leading bytes of each 64-byte
 * report become a bit mask. RaiseButtonStateChanged compares that mask with the previous one held
 * in keyState and, for each named bit that changed, raises PreviewButtonPressed and then
 * ButtonPressed with the mapped HidButton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;

using HidControl;
using Foundation;

namespace SelsaLia.macOS.Lib.HID
{
    public class OlympusRecMicHandler : HidHandler
    {
        /// <summary>
        /// Each value is one bit of the report's button mask.
        /// </summary>
        [Flags]
        enum OlympusRecMicKey : uint
        {
            None = 0x00000000,

            PlayPause = 0x00000002,
            Rewind = 0x00000004,
            FastForward = 0x00000008,
            Record = 0x00000010,
            InsOver = 0x01000000,

            VolumeDown = 0x00001000,
            VolumeUp = 0x00002000,

            F1 = 0x00004000,

            F2 = 0x00008000,
            F3 = 0x00080000,
            F4 = 0x00400000,

            LeftMouse = 0x00100000,
            RightMouse = 0x00200000,
        }

        /// <summary>
        /// Holds the previous report's mask for this instance across all its devices; it starts as
        /// None, so keys already held in the first report count as presses.
        /// </summary>
        private OlympusRecMicKey keyState;
        /// <summary>
        /// Static, so button processing is serialised across every instance, not just within one.
        /// </summary>
        private static object buttonStateLock = new object();

        /// <summary>
        /// Every named flag has an entry, so each lookup in RaiseButtonStateChanged finds a button.
        /// </summary>
        private static readonly Dictionary<OlympusRecMicKey, HidButton> keyButtonDict =
            new Dictionary<OlympusRecMicKey, HidButton>
            {
                { OlympusRecMicKey.None, HidButton.NONE },

                { OlympusRecMicKey.PlayPause, HidButton.CHANNEL_07 },           // 103
                { OlympusRecMicKey.Rewind, HidButton.CHANNEL_11 },              // 107
                { OlympusRecMicKey.FastForward, HidButton.CHANNEL_09 },         // 105
                { OlympusRecMicKey.Record, HidButton.CHANNEL_12 },              // 109
                { OlympusRecMicKey.InsOver, HidButton.CHANNEL_08 },             // 104

                { OlympusRecMicKey.VolumeUp, HidButton.BUTTON_21 },             // 117
                { OlympusRecMicKey.VolumeDown, HidButton.BUTTON_22 },           // 118

                { OlympusRecMicKey.F1, HidButton.CHANNEL_15 },                  // 111
                { OlympusRecMicKey.F2, HidButton.CHANNEL_16 },                  // 112 
                { OlympusRecMicKey.F3, HidButton.CHANNEL_17 },                  // 113
                { OlympusRecMicKey.F4, HidButton.CHANNEL_18 },                  // 114 

                { OlympusRecMicKey.LeftMouse, HidButton.CHANNEL_27 },           // 123
                { OlympusRecMicKey.RightMouse, HidButton.CHANNEL_29 },          // 125
            };

        public override void Initialize()
        {
            if (_isInitialized)
                return;

            _log.Info("Initializing OlympusRecMicHandler");
            _devices = new List<HidInfo>();

            // Registered only after _devices exists, because the connect callback adds to it.
            hidMonitorBuilder.StartDeviceListener(1972,
                                                  DataReadCallback,
                                                  DeviceConnectedCallback,
                                                  DeviceDisconnectedCallback);

            _isInitialized = true;
            _log.Info("Initialized OlympusRecMicHandler");
        }

        protected override void DataReadCallback(NSNotification notification)
        {
            NSNumber deviceId = GetDeviceId(notification);
            if (deviceId == null) return;

            byte[] data = ((NSData)notification.UserInfo["data"]).ToArray();
            // Reports of any other length are dropped.
            if (data.Length != 64) return;

            // Bytes 0 to 7 are read in machine byte order; the cast below keeps only the low 32
            // bits. For example, a first byte of 0x02 gives PlayPause.
            ulong flags = BitConverter.ToUInt64(data, 0); // 8 bytes are active, not all bits are used

            // The device must already be in _devices; otherwise First throws.
            RaiseButtonStateChanged((uint)flags, _devices.First(info => info.Id == deviceId.StringValue));
        }

        protected override void RaiseButtonStateChanged(uint flags, HidInfo hidInfo)
        {
            lock (buttonStateLock)
            {
                // Stamps type and manufacturer on the listed entry itself, on every report.
                hidInfo.Type = HidType.RECORDER;
                hidInfo.Manufacturer = HidManufacturer.OLYMPUS;
                // Parsing the decimal string yields an enum with the same numeric value, unnamed
                // bits included; those bits are ignored because only named keys are looped over.
                OlympusRecMicKey parsedFlags = (OlympusRecMicKey)(Enum.Parse(typeof(OlympusRecMicKey), flags.ToString()));

                Enum.GetValues(typeof(OlympusRecMicKey))
                    .Cast<OlympusRecMicKey>()
                    .ToList()
                    .ForEach((key) =>
                    {
                        // None is zero, and HasFlag of zero is always true, so it would match
                        // every report.
                        if (key == OlympusRecMicKey.None)
                            return;

                        // Example: with keyState 0x02 (PlayPause), flags 0x12 raise a Record press
                        // only; a later 0x10 raises a PlayPause release (true).
                        if (parsedFlags.HasFlag(key) &&
                            !keyState.HasFlag(key))
                        {
                            _log.Info(string.Format("Olympus mic {0} pressed {1}", hidInfo.Id, key));

                            RaisePreviewButtonPressed(this, new PreviewHidButtonPressedEventArgs(this, hidInfo, keyButtonDict[key], false));
                            RaiseButtonPressed(this, new HidButtonPressedEventArgs(this, hidInfo, keyButtonDict[key], false));
                        }
                        else if (!parsedFlags.HasFlag(key) && 
                                  keyState.HasFlag(key))
                        {
                            _log.Info(string.Format("Olympus mic {0} released {1}", hidInfo.Id, key));

                            RaisePreviewButtonPressed(this, new PreviewHidButtonPressedEventArgs(this, hidInfo, keyButtonDict[key], true));
                            RaiseButtonPressed(this, new HidButtonPressedEventArgs(this, hidInfo, keyButtonDict[key], true));
                        }
                    });

                // Saved only after the loop, so every key is compared against the previous report.
                keyState = parsedFlags;
            }
        }
    }
}
