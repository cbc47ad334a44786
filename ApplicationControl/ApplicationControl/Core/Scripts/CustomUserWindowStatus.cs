/*
 * States a custom user window passes through, from creation to closing with OK or cancel.
 */
namespace ApplicationControl.Core.Scripts
{
    public enum CustomUserWindowStatus
    {
        Created,
        Opened,
        ClosedOk,
        ClosedCancel
    }
}
