/*
 * ShowWindowCommands lists Win32 show-window values; IWindow activates, sets the state of, or
 * closes a window found by title.
 */
using ApplicationInterfaceLib.Core;

namespace DesktopDictation.DictationTarget
{
    public enum ShowWindowCommands
    {
        Hide = 0,
        Normal = 1,
        ShowMinimized = 2,
        /// <summary>
        /// Maximize and ShowMaximized share the value 3, so converting 3 to a name can give either
        /// one.
        /// </summary>
        Maximize = 3,
        ShowMaximized = 3,
        ShowNoActivate = 4,
        Show = 5,
        Minimize = 6,
        ShowMinNoActive = 7,
        ShowNA = 8,
        Restore = 9,
        ShowDefault = 10,
        ForceMinimize = 11
    }

    public interface IWindow
    {
        void Activate(string title);

        int SetState(string title, int flags);

        int Close(string title);
    }
}
