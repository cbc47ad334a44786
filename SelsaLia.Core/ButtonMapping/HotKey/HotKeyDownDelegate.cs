/*
 * Callback signature for handlers that receive hot key down event arguments.
 */
namespace SelsaLia.Core.ButtonMapping.HotKey
{
    public delegate void HotKeyDownDelegate(HotKeyDownEventArgs args);
}
