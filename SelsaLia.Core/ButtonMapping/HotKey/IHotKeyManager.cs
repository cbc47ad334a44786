using ApplicationControl.Core;

namespace SelsaLia.Core.ButtonMapping.HotKey
{
    /// <summary>
    /// System-wide hot keys: a registered key raises PreviewHotKeyDown and HotKeyDown when pressed
    /// and HotKeyUp when released, whichever application has the focus.
    /// </summary>
    public interface IHotKeyManager
    {
        event PreviewHotKeyDownDelegate PreviewHotKeyDown;
        event HotKeyDownDelegate HotKeyDown;
        event HotKeyUpDelegate HotKeyUp;

        VirtualKey GetHotKeyBy(string hotKeyId);

        HotKeyDefinition RegisterHotKey(VirtualKey hotKey, string hotKeyDescription = "");

        bool UnregisterHotKey(string hotKeyId);

        void UnregisterAllHotKeys();
    }
}
