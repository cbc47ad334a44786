/*
 * Callback signature for handlers that receive hot key up event arguments.
 */
namespace SelsaLia.Core.ButtonMapping.HotKey
{
    public delegate void HotKeyUpDelegate(HotKeyUpEventArgs args);
}
