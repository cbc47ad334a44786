namespace SelsaLia.Core.UI.NativeWindow
{
    /// <summary>
    /// How high a window opens among the other windows; the platform window manager maps each
    /// value to its own window level.
    /// </summary>
    public enum WindowLevel
    {
        Normal,
        Floating,
        Modal,
        TopToAll,
        Alert,
        PopUpMenu
    }
}
