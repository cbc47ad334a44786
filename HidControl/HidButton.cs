/*
 * Names the buttons of microphones, foot pedals and hand controls in one shared enum; alias names
 * give other spellings for the same numbers.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace HidControl
{
	/// <summary>
	/// Only members marked EnumMember take part in data contract serialization. The aliases share
	/// numbers with them, so Enum.Parse accepts either name, but ToString or Enum.GetName on a
	/// shared value may return any of its names; for example, 109 can come out as Record,
	/// RecordButton, CHANNEL_12 or MicrophoneRecord.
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

		/// <summary>
		/// A second range starts at 300, after the jump from 125. The PowerMic text, custom, check
		/// and tab aliases at the end resolve into this range.
		/// </summary>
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
		NONE = None,

		// The names the macOS device handlers give the same buttons; not data members either.
		NoButton = None,
		RecordButton = Record,
		PlayPauseButton = PlayStopToggle,
		FastForwardButton = FwdStart,
		RewindButton = RwdStart,
		EndOfLineButton = EOL,
		InsertButton = Overwrite,
		IButton = Instr,
		F1Button = F1,
		F2Button = F2,
		F3Button = F3,
		F4Button = F4,
		OKButton = Command,

		// The channel numbers of the Olympus handler (its comments give the values).
		CHANNEL_07 = PlayStopToggle,
		CHANNEL_08 = Overwrite,
		CHANNEL_09 = FwdStart,
		CHANNEL_11 = RwdStart,
		CHANNEL_12 = Record,
		CHANNEL_15 = F1,
		CHANNEL_16 = F2,
		CHANNEL_17 = F3,
		CHANNEL_18 = F4,
		CHANNEL_27 = HandControlLeft,
		CHANNEL_29 = HandControlRight,
		BUTTON_21 = VolumeUp,
		BUTTON_22 = VolumeDown,

		// The PowerMic buttons.
		MicrophoneRecord = Record,
		MicrophoneText = TransText,
		MicrophoneTabBack = TabBackward,
		MicrophoneTabForward = TabForward,
		MicrophonePlayPause = PlayStopToggle,
		MicrophoneCheck = Checkmark,
		MicrophoneCustomLeft = CustomLeft,
		MicrophoneCustomRight = CustomRight,
		MicrophoneCustomLower = CustomBottom
	}
}
