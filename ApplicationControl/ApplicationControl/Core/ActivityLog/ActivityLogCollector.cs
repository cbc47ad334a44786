/*
 * Collects localized activity messages in a text buffer while AllowCollection is true. Each line
 * is also written to the debug log and announced through LogUpdated, and GetText returns
 * everything gathered so far.
 */
using log4net;
using ResourceManagement;
using System;
using System.Reflection;
using System.Text;

namespace ApplicationControl.Core.ActivityLog
{
    public class ActivityLogCollector : IActivityLogCollector
    {
        public event EventHandler LogUpdated;

        public bool AllowCollection { get; set; }

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly StringBuilder _debugLog;

        public ActivityLogCollector()
        {
            _debugLog = new StringBuilder();
        }

        /// <summary>
        /// Shares the caller's builder rather than copying it, so both see the same text.
        /// </summary>
        public ActivityLogCollector(StringBuilder log)
        {
            _debugLog = log;
        }

        public string GetText()
        {
            return _debugLog.ToString();
        }

        public void AppendLine(string localizationKey = null, string param1 = null, string param2 = null, string param3 = null, string param4 = null)
        {
            if (!this.AllowCollection)
            {
                return;
            }

            // With a null key, param1 is used verbatim; otherwise the last non-null parameter
            // picks the overload, so key, param1 and param3 (param2 null) formats three arguments
            // with null as the second.
            string text = string.Empty;
            if (localizationKey == null)
            {
                text = param1;
            }
            else if (param4 != null)
            {
                text = Localization.GetFormat(localizationKey, param1, param2, param3, param4);
            }
            else if (param3 != null)
            {
                text = Localization.GetFormat(localizationKey, param1, param2, param3);
            }
            else if (param2 != null)
            {
                text = Localization.GetFormat(localizationKey, param1, param2);
            }
            else if (param1 != null)
            {
                text = Localization.GetFormat(localizationKey, param1);
            }
            else
            {
                text = Localization.Get(localizationKey);
            }

            _log.Debug(text);

            _debugLog.AppendLine(text);

            // Raised after appending so handlers calling GetText see the new line.
            LogUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
