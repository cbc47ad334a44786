/*
 * Names LED colors; the numbers do not follow declaration order, and Green is 0.
 */
using System.Runtime.Serialization;

namespace HidControl
{
	[DataContract]
	public enum HidLedColor
	{
		[EnumMember]
		Blue = 2,
		[EnumMember]
		Green = 0,
		[EnumMember]
		Red = 1
	}
}
