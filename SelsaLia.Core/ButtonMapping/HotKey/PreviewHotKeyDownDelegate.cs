/*
 * Callback signature for handlers that receive preview hot key down arguments.
 */
namespace SelsaLia.Core.ButtonMapping.HotKey
{
    public delegate void PreviewHotKeyDownDelegate(PreviewHotKeyDownEventArgs args);
}
