namespace ApplicationInterfaceLib.Core
{
    public enum ClipboardDataFormat
    {
        Text,
        Rtf,
        Html,
    }

    /// <summary>
    /// How a login came about.
    /// </summary>
    public enum LoginOrigin
    {
        None,
        NoOrigin = None,
        NetLogin,
        NetLoginDomain,
        NetLoginWinUser,
        OfflineFallback,
        DesktopDictationRemote,
        Remote,
        ConnectionLost,
    }

    /// <summary>
    /// The application a single-sign-on user came from.
    /// </summary>
    public enum SSOApplication
    {
        None,
        Unknown,
        Invalid,
        ChannelDisconnected,
        USER,
        ACTIVE_DIRECTORY,
    }

    public enum NotificationLevel
    {
        Information,
        Error,
        Green,
    }

    /// <summary>
    /// Whether a text field relies on the program's own undo.
    /// </summary>
    public enum Usage
    {
        None,
        No,
        Yes,
        Always = Yes,
    }

    public enum TextFormat
    {
        Bold,
        Italic,
        Underline,
    }
}
