/*
 * Describes one HID device as a data contract holding its id, manufacturer, type, serial, model,
 * firmware, vendor and product, and decides whether the device is a foot pedal from its product id
 * alone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace HidControl
{
	[DataContract]
	public class HidInfo
	{
		/// <summary>
		/// Product ids match only as exact strings, so "6212" matches but "0x6212" or "06212" does
		/// not; the set is static and shared by every HidInfo.
		/// </summary>
		public static readonly HashSet<string> FootpedalIds = new HashSet<string>{ "6212", "6220", "2330", "254", "255", "536", "607", "21071" };

		[DataMember]
		public string Id { get; set; }

		[DataMember]
		public HidManufacturer Manufacturer { get; set; }

		[DataMember]
		public HidType Type { get; set; }

		[DataMember]
		public string SerialNumber { get; set; }

		[DataMember]
		public string ModelNumber { get; set; }

		[DataMember]
		public string FirmwareVersion { get; set; }

		[DataMember]
		public string VendorId { get; set; }

		[DataMember]
		public string ProductId { get; set; }

		[DataMember]
		public bool SuppressButtonClicks { get; set; }

		/// <summary>
		/// Null string fields print as empty text. Manufacturer value 2 may print as Olympus or
		/// OLYMPUS, since both names share that value.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Id: {0} Manufacturer: {1} Type={2} SN: {3} Model: {4} Firmware: {5} Vendor: {6} Product: {7} SuppressClicks: {8}", 
				Id, Manufacturer, Type, SerialNumber, ModelNumber, FirmwareVersion, VendorId, ProductId, SuppressButtonClicks);
		}

		/// <summary>
		/// Computed on each read and not a data member, so it is never serialized. It ignores Type:
		/// a device with Type FootPedal but an unlisted ProductId gives false, and a null ProductId
		/// also gives false.
		/// </summary>
		public bool IsFootPedal
		{
			get { return FootpedalIds.Contains(ProductId); }
		}
	}

	[DataContract]
	public enum HidManufacturer
	{
		[EnumMember]
		Unknown = 0,

		[EnumMember]
		Philips = 1,

		[EnumMember]
		Olympus = 2,

		[EnumMember]
		Dictaphone = 3,

		[EnumMember]
		WelreVan = 4,

		[EnumMember]
		Normenex = 5,

		// Another spelling of Olympus; not a data member.
		OLYMPUS = Olympus
	}

	[DataContract]
	public enum HidType
	{
		[EnumMember]
		Unknown = 0,

		[EnumMember]
		Microphone = 1,

		[EnumMember]
		FootPedal = 2,

		[EnumMember]
		HandControl = 3,

		[EnumMember]
		Mobile = 4,

		[EnumMember]
		Ambient = 5,

		[EnumMember]
		Logitech = 6,

		[EnumMember]
		Bluetooth = 7,

		[EnumMember]
		BluetoothLightspeed = 8,

		[EnumMember]
		LightspeedLogitech = 9,

		[EnumMember]
		RECORDER = 10,

		[EnumMember]
		SpeechMicrophone = 11,

		[EnumMember]
		SpeechMikeProWireless = 12
	}
}
