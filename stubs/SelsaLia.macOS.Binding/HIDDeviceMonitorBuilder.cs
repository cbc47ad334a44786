// Stand-in for the native IOKit binding (SelsaLia.macOS.Binding) that watches USB HID devices of one
// vendor id and reports through NSNotification: input reports with UserInfo["data"] (NSData) and
// UserInfo["device"] (deviceId, vendorId, productId), connects with UserInfo["device"] and removals
// with UserInfo["device.id"]. No USB device is attached here, so a listener is kept and nothing is
// reported.
using System;
using System.Collections.Generic;
using Foundation;

namespace SelsaLia.macOS.Binding
{
    public class HIDDeviceMonitorBuilder
    {
        class Listener
        {
            public int VendorId;
            public Action<NSNotification> DataRead;
            public Action<NSNotification> Connected;
            public Action<NSNotification> Disconnected;
        }

        readonly List<Listener> listeners = new List<Listener>();

        /// <summary>Starts watching devices of the vendor id. Devices present at the start would be reported as connected; there are none.</summary>
        public void StartDeviceListener(int vendorId, Action<NSNotification> dataRead, Action<NSNotification> deviceConnected, Action<NSNotification> deviceDisconnected)
        {
            lock (listeners)
                listeners.Add(new Listener { VendorId = vendorId, DataRead = dataRead, Connected = deviceConnected, Disconnected = deviceDisconnected });
        }
    }
}
