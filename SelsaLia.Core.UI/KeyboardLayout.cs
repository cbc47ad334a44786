/*
 * Holds the fixed set of virtual keys that may serve as triggers for a key mapping; the class
 * carries no instance state, so its empty constructor only allows construction.
 */
using ApplicationControl.Core;
using ApplicationInterfaceLib.Core;
using System.Collections.Generic;

public class KeyboardLayout
{
	public KeyboardLayout()
	{
	}
	/// <summary>
	/// Accepted triggers are grouped as F2 through F24, Scroll Lock, Pause and the OEM keys, the
	/// Insert, Home, End, Prior and Next navigation keys, volume, media and launch keys, the JUNJA,
	/// KANJI, KANA and FINAL input-method keys, and the browser keys; any key not listed, such as
	/// F1, a letter or a digit, is outside this set. The list object is shared by all callers, so
	/// adding to or removing from it changes the set everywhere.
	/// </summary>
	public static readonly List<VirtualKey> AcceptedMappingTriggerKeyList = new List<VirtualKey>()
	{
		new VirtualKey(FdKey.F2),
		new VirtualKey(FdKey.F3),
		new VirtualKey(FdKey.F4),
		new VirtualKey(FdKey.F5),
		new VirtualKey(FdKey.F6),
		new VirtualKey(FdKey.F7),
		new VirtualKey(FdKey.F8),
		new VirtualKey(FdKey.F9),
		new VirtualKey(FdKey.F10),
		new VirtualKey(FdKey.F11),
		new VirtualKey(FdKey.F12),
		new VirtualKey(FdKey.F13),
		new VirtualKey(FdKey.F14),
		new VirtualKey(FdKey.F15),
		new VirtualKey(FdKey.F16),
		new VirtualKey(FdKey.F17),
		new VirtualKey(FdKey.F18),
		new VirtualKey(FdKey.F19),
		new VirtualKey(FdKey.F20),
		new VirtualKey(FdKey.F21),
		new VirtualKey(FdKey.F22),
		new VirtualKey(FdKey.F23),
		new VirtualKey(FdKey.F24),

		new VirtualKey(FdKey.SCROLL_LOCK),
		new VirtualKey(FdKey.PAUSE),
		new VirtualKey(FdKey.OEM_1),
		new VirtualKey(FdKey.OEM_2),
		new VirtualKey(FdKey.OEM_3),
		new VirtualKey(FdKey.OEM_4),
		new VirtualKey(FdKey.OEM_5),
		new VirtualKey(FdKey.OEM_6),
		new VirtualKey(FdKey.OEM_7),
		new VirtualKey(FdKey.OEM_8),
		new VirtualKey(FdKey.OEM_102),

		new VirtualKey(FdKey.INSERT),
		new VirtualKey(FdKey.HOME),
		new VirtualKey(FdKey.END),
		new VirtualKey(FdKey.PRIOR),
		new VirtualKey(FdKey.NEXT),

		new VirtualKey(FdKey.VOLUME_DOWN),
		new VirtualKey(FdKey.VOLUME_UP),
		new VirtualKey(FdKey.VOLUME_MUTE),
		new VirtualKey(FdKey.LAUNCH_MEDIA_SELECT),
		new VirtualKey(FdKey.OEM_PLAY),
		new VirtualKey(FdKey.OEM_STOP),
		new VirtualKey(FdKey.MEDIA_NEXT_TRACK),
		new VirtualKey(FdKey.MEDIA_PLAY_PAUSE),
		new VirtualKey(FdKey.MEDIA_PREV_TRACK),
		new VirtualKey(FdKey.MEDIA_STOP),
		new VirtualKey(FdKey.LAUNCH_MAIL),
		new VirtualKey(FdKey.LAUNCH_APP1),
		new VirtualKey(FdKey.LAUNCH_APP2),

		new VirtualKey(FdKey.JUNJA),
		new VirtualKey(FdKey.KANJI),
		new VirtualKey(FdKey.KANA),
		new VirtualKey(FdKey.FINAL),

		new VirtualKey(FdKey.BROWSER_BACK),
		new VirtualKey(FdKey.BROWSER_FAVORITES),
		new VirtualKey(FdKey.BROWSER_FORWARD),
		new VirtualKey(FdKey.BROWSER_HOME),
		new VirtualKey(FdKey.BROWSER_REFRESH),
		new VirtualKey(FdKey.BROWSER_SEARCH),
		new VirtualKey(FdKey.BROWSER_STOP)

	};
}
