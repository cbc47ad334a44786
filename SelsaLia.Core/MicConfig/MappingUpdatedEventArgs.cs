using System;

namespace SelsaLia.Core.MicConfig
{
    /// <summary>
    /// Raised when a button mapping is updated.
    /// </summary>
    public class MappingUpdatedEventArgs : EventArgs
    {
    }
}
