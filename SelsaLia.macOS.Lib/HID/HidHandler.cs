/*
 * Tracks connected HID devices and publishes their connect, disconnect, button and barcode events
 * to subscribers. A subclass's Initialize creates the _devices list and hands DataReadCallback,
 * DeviceConnectedCallback and DeviceDisconnectedCallback to the Cocoa monitor. Connection
 * notifications add a HidInfo built from the device's deviceId, vendorId and productId, and
 * disconnection notifications remove it by id. The subclass parses report data in DataReadCallback
 * and reports through RaiseButtonStateChanged, which fires events through the protected Raise
 * helpers. _devices is state that every callback and query reads, so it must exist before any
 * callback runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using HidControl;
using Foundation;
using log4net;

namespace SelsaLia.macOS.Lib.HID
{
    public abstract class HidHandler : IHidHandler
    {
        /// <summary>
        /// Because the field is static, the declaring type resolves to HidHandler, so every
        /// subclass logs under this one logger.
        /// </summary>
        protected static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        // The bridge between Cocoa and the managed world.
        protected readonly SelsaLia.macOS.Binding.HIDDeviceMonitorBuilder hidMonitorBuilder = 
            new SelsaLia.macOS.Binding.HIDDeviceMonitorBuilder();

		/// <summary>
		/// Set by the subclass's Initialize so that a second call neither restarts the listener nor
		/// replaces _devices.
		/// </summary>
		protected bool _isInitialized = false;
		/// <summary>
		/// Stays null until Initialize runs; entries are keyed by the deviceId's string form.
		/// </summary>
		protected List<HidInfo> _devices;
		protected HidInfo _lastUsedDevice;

		public abstract void Initialize();

		protected abstract void DataReadCallback(NSNotification notification);

		protected abstract void RaiseButtonStateChanged(uint flags, HidInfo hidInfo);

		public event EventHandler<HidConnectedEventArgs> DeviceConnected;
		public event EventHandler<HidDisconnectedEventArgs> DeviceDisconnected;
		public event EventHandler<HidBarcodeScannedEventArgs> BarcodeScanned;
		public event EventHandler<HidButtonPressedEventArgs> ButtonPressed;
		public event EventHandler<PreviewHidButtonPressedEventArgs> PreviewButtonPressed;

		public ButtonMode ButtonMode
		{
			get;
			internal set;
		}

		public RecordingMode RecordingMode
		{
			get;
			internal set;
		}

		/// <summary>
		/// Drops every subscriber of the five events, so nothing is notified afterwards.
		/// </summary>
		public virtual void Dispose()
		{
			DeviceConnected = null;
			DeviceDisconnected = null;
			BarcodeScanned = null;
			ButtonPressed = null;
			PreviewButtonPressed = null;
		}

		/// <summary>
		/// Returns the live list rather than a copy, so callers see later connects and disconnects,
		/// and any change they make alters the handler's own state.
		/// </summary>
		public virtual List<HidInfo> GetAllDevices()
		{
			return _devices;
		}

		public HidInfo GetLastUsedDeviceInfo()
		{
			return _lastUsedDevice;
		}

		/// <summary>
		/// Returns null, after logging, when the notification has no "device" entry or that entry
		/// has no numeric deviceId, so callers must check for null.
		/// </summary>
		protected NSNumber GetDeviceId(NSNotification notification)
		{
			var device = notification.UserInfo["device"];

			if (device != null)
			{
				var deviceId = device.ValueForKey(new NSString("deviceId")) as NSNumber;
				if (deviceId != null)
				{
					return deviceId;
				}
			}

			_log.Info("Failed data reading during extracting deviceId");
			return null;
		}

		/// <summary>
		/// All three ids must be NSNumbers; if any is missing, control falls through to the log
		/// line with no event raised.
		/// </summary>
		protected void DeviceConnectedCallback(NSNotification notification)
		{
            var device = notification.UserInfo["device"];
			if (device != null)
			{
				var deviceId = device.ValueForKey(new NSString("deviceId")) as NSNumber;
				if (deviceId != null)
				{
					var productId = device.ValueForKey(new NSString("productId")) as NSNumber;
					if (productId != null)
					{
						var vendorId = device.ValueForKey(new NSString("vendorId")) as NSNumber;
						if (vendorId != null)
						{
							// A repeated connect for an id already listed (for example, deviceId 5
							// twice) returns here silently, so DeviceConnected fires once per id.
							if (_devices.Exists(d => d.Id == deviceId.StringValue))
								return;

							_devices.Add(new HidInfo{Id = deviceId.StringValue, 
                                                     VendorId = vendorId.StringValue, 
                                                     ProductId = productId.StringValue});

							// Subscribers get a separate HidInfo instance from the stored one, so
							// changes they make do not reach the list entry; the sender is null.
							DeviceConnected?.Invoke(null, new HidConnectedEventArgs(this, 
                                new HidInfo { Id = deviceId.StringValue, 
                                              VendorId = vendorId.StringValue, 
                                              ProductId = productId.StringValue }));
                            return;
                        }
					}
				}
			}
			_log.Info("Failed device connection during extracting deviceId, producId, or vendorId");
		}

		/// <summary>
		/// The id is read from a flat "device.id" key, unlike the nested "device" object used on
		/// connect.
		/// </summary>
		protected void DeviceDisconnectedCallback(NSNotification notification)
		{
			var id = (NSNumber)notification.UserInfo["device.id"];

            // An id that is not listed returns without raising DeviceDisconnected.
            if (_devices.Exists(d => d.Id == id.ToString()))
                _devices.Remove(_devices.Find(d => d.Id == id.ToString()));
			else
				return;

			DeviceDisconnected?.Invoke(null, new HidDisconnectedEventArgs(this, id.StringValue, false));
		}

		public string GetModelNumber(string deviceName = "")
		{
            // The argument is compared with Id, not with any name; if nothing matches, the method
            // returns an empty string.
            HidInfo info = _devices.FirstOrDefault(d => 
                               d.Id == deviceName);  

            return info == null ? string.Empty : info.ModelNumber;
		}

		// You can not set the LED on a Mac right now.
		public void SetLed(int ledIndex, HidLedColor color, HidLedState state)
		{
        }

        /// <summary>
        /// The sender is passed through unchanged; subclasses raise this before ButtonPressed, so
        /// preview subscribers run first.
        /// </summary>
        protected void RaisePreviewButtonPressed(object sender, PreviewHidButtonPressedEventArgs args)
        {
            PreviewButtonPressed?.Invoke(sender, args);
        }

        protected void RaiseButtonPressed(object sender, HidButtonPressedEventArgs args)
        {
            ButtonPressed?.Invoke(sender, args);
        }

        protected void RaiseBarcodeScanned(object sender, HidBarcodeScannedEventArgs args)
        {
            BarcodeScanned?.Invoke(sender, args);
        }
    }
}
