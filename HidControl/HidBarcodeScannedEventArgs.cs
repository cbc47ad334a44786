/*
 * Carries a scanned barcode along with the handler and device that produced it; the empty
 * constructor leaves all three null, to be set through the properties.
 */
using System;

namespace HidControl
{
	public class HidBarcodeScannedEventArgs : EventArgs
	{
		public IHidHandler Handler { get; set; }

		public HidInfo DeviceInfo { get; set; }

		public string Barcode { get; set; }

		public HidBarcodeScannedEventArgs()
		{
		}

		public HidBarcodeScannedEventArgs(IHidHandler handler, HidInfo deviceInfo, string barcode)
		{
			Handler = handler;
			DeviceInfo = deviceInfo;
			Barcode = barcode;
		}
	}
}
