using System;

namespace SelsaLia.Core.UI
{
    /// <summary>
    /// Reports key presses sent to this application.
    /// </summary>
    public interface IKeyboardKeyMonitor
    {
        event EventHandler KeyDown;
    }
}
