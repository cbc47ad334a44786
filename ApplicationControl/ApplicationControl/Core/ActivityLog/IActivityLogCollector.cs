/*
 * Abstraction for appending localized activity log lines, gated by AllowCollection, with
 * LogUpdated for listeners.
 */
using System;

namespace ApplicationControl.Core.ActivityLog
{
    public interface IActivityLogCollector
    {
        bool AllowCollection { get; set; }

        event EventHandler LogUpdated;

        void AppendLine(string localizationKey = null, string param1 = null, string param2 = null, string param3 = null, string param4 = null);
    }
}
