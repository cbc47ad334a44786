namespace DesktopDictation.DictationTarget
{
    /// <summary>
    /// Window states as the show-window flags IWindow.SetState takes.
    /// </summary>
    public static class WindowState
    {
        public const int Normal = (int)ShowWindowCommands.Restore;
        public const int Minimized = (int)ShowWindowCommands.Minimize;
        public const int Maximized = (int)ShowWindowCommands.Maximize;
    }
}
