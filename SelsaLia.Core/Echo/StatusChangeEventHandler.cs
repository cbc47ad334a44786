/*
 * Callback signature carrying a displayError flag for connection status changes.
 */
namespace SelsaLia.Core.Echo
{
    public delegate void StatusChangeEventHandler (bool displayError);
}
