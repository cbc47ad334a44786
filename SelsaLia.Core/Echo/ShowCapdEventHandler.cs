/*
 * Callback signature carrying one isSilent flag, used by ShowCapdReceived.
 */
namespace SelsaLia.Core.Echo
{
    public delegate void ShowCapdEventHandler (bool isSilent);
}
