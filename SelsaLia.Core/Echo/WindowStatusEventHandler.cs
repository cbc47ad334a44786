/*
 * Callback signature passing a display string plus unpermitted-window and error flags.
 */
namespace SelsaLia.Core.Echo
{
    public delegate void WindowStatusEventHandler (string displayString, bool unpermittedWindow, bool hasError);
}
