/*
 * Callback signature passing one flag for the is-updating event.
 */
namespace SelsaLia.Core.Echo
{
    public delegate void IsUpdatingEventHandler (bool isUpdating);
}
