/*
 * Turns raw input reports from a HID device into button press and release events. The device
 * listener started by Initialize calls DataReadCallback for each report. That method checks the
 * header byte, pulls a 32-bit button mask out of the report and hands it to
 * RaiseButtonStateChanged. RaiseButtonStateChanged compares the mask with the previous report's
 * mask, held in keyState, and raises a preview event and then a regular event for each button
 * whose bit changed. Initialize must run before reports arrive, because it creates the device list
 * that the callback searches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using ApplicationInterfaceLib.Core;
using CoreFoundation;
using Foundation;
using HidControl;

namespace SelsaLia.macOS.Lib.HID
{
	public class PhilipsSpeechMikeProHandler : HidHandler
	{
        /// <summary>
        /// Holds the button mask from the last processed report. It starts at None, so the first
        /// report treats every set bit as a press. It is one value for the whole handler, shared by
        /// every device that reports through it.
        /// </summary>
        PhilipsSpeechMikeProKey keyState;
        /// <summary>
        /// Static, so mask comparisons and updates are serialized across all instances of this
        /// handler, not just within one.
        /// </summary>
        static object buttonStateLock = new object();
        /// <summary>
        /// Gives each key flag its HidButton. There is an entry for every enum member, so a lookup
        /// for any key produced by Enum.GetValues finds one.
        /// </summary>
        static readonly Dictionary<PhilipsSpeechMikeProKey, HidButton> keyButtonDict = new Dictionary<PhilipsSpeechMikeProKey, HidButton>
        {
            { PhilipsSpeechMikeProKey.None, HidButton.NoButton },
            { PhilipsSpeechMikeProKey.Record, HidButton.RecordButton },
            { PhilipsSpeechMikeProKey.PlayPause, HidButton.PlayPauseButton },
            { PhilipsSpeechMikeProKey.FastForward, HidButton.FastForwardButton },
            { PhilipsSpeechMikeProKey.Rewind, HidButton.RewindButton },
            { PhilipsSpeechMikeProKey.EOL, HidButton.EndOfLineButton },
            { PhilipsSpeechMikeProKey.INS_OVR, HidButton.InsertButton },
            { PhilipsSpeechMikeProKey.I, HidButton.IButton },
            { PhilipsSpeechMikeProKey.F1, HidButton.F1Button },
            { PhilipsSpeechMikeProKey.F2, HidButton.F2Button },
            { PhilipsSpeechMikeProKey.F3, HidButton.F3Button },
            { PhilipsSpeechMikeProKey.F4, HidButton.F4Button },
            { PhilipsSpeechMikeProKey.Command, HidButton.OKButton }
        };

        /// <summary>
        /// Each member is one bit of the report's mask. Bits with no member, such as 0x02 and
        /// 0x100, never produce events, because RaiseButtonStateChanged walks only the defined
        /// members.
        /// </summary>
        [Flags]
        private enum PhilipsSpeechMikeProKey : uint
        {
			None = 0x00000000,
			Record = 0x00000001,
			PlayPause = 0x00000004,
			FastForward = 0x00000008,
			Rewind = 0x00000010,
			EOL = 0x00000020,
			INS_OVR = 0x00000040,
			I = 0x00000080,
			F1 = 0x00000200,
			F2 = 0x00000400,
			F3 = 0x00000800,
			F4 = 0x00001000,
			Command = 0x00002000
        }

        /// <summary>
        /// Runs once. _isInitialized is set only after the listener has started, so later calls
        /// return at once, and a failing start leaves the handler uninitialized.
        /// </summary>
        public override void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            _log.Info("Initializing PhilipsSpeechMikeProHandler");
            _devices = new List<HidControl.HidInfo>();
            // Registers the report, connect and disconnect callbacks with the listener for 0x0921.
            hidMonitorBuilder.StartDeviceListener(0x0921, DataReadCallback, DeviceConnectedCallback, DeviceDisconnectedCallback);
            _isInitialized = true;
            _log.Info("Initialized PhilipsSpeechMikeProHandler");
        }

        protected override void DataReadCallback(NSNotification notification)
        {
            // Reports from a notification without a device id are dropped.
            var deviceId = GetDeviceId(notification);

            if (deviceId == null)
            {
                return;
            }

            // The notification's user info carries the raw report bytes under "data".
            var data = ((NSData)notification.UserInfo["data"]).ToArray();
                        
            //First byte is always 0x80
            if (data[0] != 0x80)
            {
                return;
            }

            /* Expected packet structure (big endian):
             * Byte0 - Always 0x80
             * Bytes 1-2 - VID
             * Bytes 3-4 - PID
             * Byte 5 - Packet type (always 0x04)
             * Bytes 6-9 - Flags (a bit mask each bit represents a button see enum PhilipsSpeechMikeProKey)
            */
            
            // Get the bytes for flags to little endian
            Array.Reverse(data);

            // Convert data to uint flags, discard the last 5 bytes in the processed data
            var flags = BitConverter.ToUInt32(data, 0);

            // Example: a report ending in 00 00 00 05 is reversed to start 05 00 00 00, which on a
            // little-endian host reads as 5, meaning Record plus PlayPause. The sending device
            // must already be in _devices, since First throws when no entry has a matching Id.
            RaiseButtonStateChanged(flags, _devices.First(info => info.Id == deviceId.StringValue));        
        }

        /// <summary>
        /// Diffs the new mask against keyState, one key at a time, raising a press or a release for
        /// each change. It then makes the new mask the stored state.
        /// </summary>
        protected override void RaiseButtonStateChanged(uint flags, HidInfo hidInfo)
        {
            lock (buttonStateLock)
            {
                //this handler only provides support for Speech Mike Pro Wireless model which is the only SpeechMike with HID reporting capabilities
                hidInfo.Type = HidType.SpeechMikeProWireless;
                hidInfo.Manufacturer = HidManufacturer.Philips;

                // Enum.Parse accepts the decimal string of any uint, so parsedFlags keeps every
                // bit of flags, including bits with no member.
                var parsedFlags = (PhilipsSpeechMikeProKey)Enum.Parse(typeof(PhilipsSpeechMikeProKey), flags.ToString());

                // Process each Key flag in enum by comparing to button state
                Enum.GetValues(typeof(PhilipsSpeechMikeProKey)).Cast<PhilipsSpeechMikeProKey>().ToList().ForEach(key =>
                {
                    // HasFlag(None) is true for any value, so neither branch could fire for it
                    // anyway.
                    if (key == PhilipsSpeechMikeProKey.None) { return; }

                    // Example: a previous mask of 0x01 and a new mask of 0x05 pass this test only
                    // for PlayPause, and Record, unchanged, raises nothing. A following mask of
                    // 0x04 reaches the else branch for Record.
                    if (parsedFlags.HasFlag(key) && !keyState.HasFlag(key))
                    {
                        //key pressed
                        _log.Info($"Philips pro {hidInfo.Id} pressed {key}");
                        // The preview event is raised before the regular one. The last argument is
                        // false for a press here and true for a release below.
                        this.RaisePreviewButtonPressed(this, new PreviewHidButtonPressedEventArgs(this, hidInfo, keyButtonDict[key], false));
                        this.RaiseButtonPressed(this, new HidButtonPressedEventArgs(this, hidInfo, keyButtonDict[key], false));
                    }
                    else if (!parsedFlags.HasFlag(key) && keyState.HasFlag(key))
                    {
                        //key released
                        _log.Info($"Philips pro {hidInfo.Id} released {key}");
                        this.RaisePreviewButtonPressed(this, new PreviewHidButtonPressedEventArgs(this, hidInfo, keyButtonDict[key], true));
                        this.RaiseButtonPressed(this, new HidButtonPressedEventArgs(this, hidInfo, keyButtonDict[key], true));
                    }
                });

                // Stored only after every key has been compared, so each comparison uses the
                // previous report's mask.
                keyState = parsedFlags;
            }
        }
	}
}
