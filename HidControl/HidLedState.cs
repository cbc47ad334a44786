/*
 * Names LED states; AllOff at 101 sits apart from the 0 to 3 range.
 */
using System.Runtime.Serialization;

namespace HidControl
{
	[DataContract]
	public enum HidLedState
	{
		[EnumMember]
		On = 3,
		[EnumMember]
		Off = 0,
		[EnumMember]
		AllOff = 101,
		[EnumMember]
		BlinkSlow = 1,
		[EnumMember]
		BlinkFast = 2
	}
}
