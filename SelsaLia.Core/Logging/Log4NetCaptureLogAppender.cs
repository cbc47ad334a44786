using log4net;
using log4net.Appender;
using log4net.Core;

namespace SelsaLia.Core.Logging
{
    /// <summary>
    /// The log4net appender (named in log4net.config) that writes each logging event, laid out by
    /// the configured layout, into the program's log file through Logger.
    /// </summary>
    public class Log4NetCaptureLogAppender : AppenderSkeleton
    {
        private static string _time2FileName;

        /// <summary>
        /// Events logged while no logger is set are dropped.
        /// </summary>
        public static DDCaptureLogger Logger { get; set; }

        /// <summary>
        /// The name of this run's log file; also given to log4net as the "Time2FileName" property,
        /// so layouts and file names in log4net.config can use it.
        /// </summary>
        public static string Time2FileName
        {
            get => _time2FileName;
            set
            {
                _time2FileName = value;
                GlobalContext.Properties["Time2FileName"] = value;
            }
        }

        protected override bool RequiresLayout => true;

        protected override void Append(LoggingEvent loggingEvent)
        {
            Logger?.WriteLine(RenderLoggingEvent(loggingEvent).TrimEnd('\r', '\n'));
        }
    }
}
