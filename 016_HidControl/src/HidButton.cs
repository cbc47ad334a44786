using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace HidControl
{
	/// <summary>
	/// Numbers are grouped: 101-125 for standard transport and pedal keys, 300 and up for extended
	/// keys. Serialized, so keep existing values fixed.
	/// </summary>
	[DataContract]
	public enum HidButton
	{
		[EnumMember]
		None = 0,

		[EnumMember]
		Play = 101,

		[EnumMember]
		Stop = 102,

		[EnumMember]
		PlayStopToggle = 103,

		[EnumMember]
		Overwrite = 104,

		[EnumMember]
		FwdStart = 105,

		[EnumMember]
		FwdStop = 106,

		[EnumMember]
		RwdStart = 107,

		[EnumMember]
		RwdStop = 108,

		[EnumMember]
		Record = 109,

		/// <summary>
		/// End-of-letter key.
		/// </summary>
		[EnumMember]
		EOL = 110,

		[EnumMember]
		F1 = 111,

		[EnumMember]
		F2 = 112,

		[EnumMember]
		F3 = 113,

		[EnumMember]
		F4 = 114,

		[EnumMember]
		Command = 115,

		[EnumMember]
		Instr = 116,

		[EnumMember]
		VolumeUp = 117,

		[EnumMember]
		VolumeDown = 118,

		[EnumMember]
		PedalTop = 119,

		[EnumMember]
		PedalLeft = 120,

		[EnumMember]
		PedalCenter = 121,

		[EnumMember]
		PedalRight = 122,

		[EnumMember]
		HandControlLeft = 123,

		[EnumMember]
		HandControlCenter = 124,

		[EnumMember]
		HandControlRight = 125,

		[EnumMember]
		TransText = 300,

		[EnumMember]
		CustomLeft = 301,

		[EnumMember]
		CustomBottom = 302,

		[EnumMember]
		CustomRight = 303,

		[EnumMember]
		Checkmark = 304,

		[EnumMember]
		TabBackward = 305,

		[EnumMember]
		TabForward = 306,

		// Another spelling of None; not a data member, so None stays the serialized name.
		NONE = None
	}
}
