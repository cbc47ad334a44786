using System.Reflection;
using log4net;
using log4net.Core;

namespace DesktopDictation.DictationTarget
{
	using ILogger = log4net.Core.ILogger;

	// this also shows how you can add information to log4net
	public static class ILogExtentions
	{
		/// <summary>
		/// Sits one step above Info, so a threshold of Info still passes REMOTE entries while Warn
		/// filters them out.
		/// </summary>
		public static readonly Level RemoteLogLevel = new Level(Level.Info.Value + 1, "REMOTE");

		public static void Remote(this ILog log, string message)
		{
			
			// The declaring type is passed as the caller boundary so log4net reports the caller's
			// location, not this helper.
			log.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, RemoteLogLevel, message, null);
		}

		/// <summary>
		/// Sits one step above Debug and below Info, so it shows only when the threshold is Debug
		/// or lower.
		/// </summary>
		public static readonly Level ExtensionLogLevel = new Level(Level.Debug.Value + 1, "EXTENSION");

		public static void Extension(this ILog log, string message)
		{
			log.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, ExtensionLogLevel, message, null);
		}

		/// <summary>
		/// Extension method to log a VERBOSE level
		/// 
		/// It is recommended to use this logging method instead of the native .Debug(), .Info(), .Warn, .Error() ones
		/// 
		/// Suggested usage:
		/// TraceVerbose("Batch size: " + _uploadBatchSize);
		/// 
		/// </summary>
		/// <param name="logger"></param>
		/// <param name="message"></param>
		public static void TraceVerbose(this ILogger logger, string message)
		{
			logger.Log(MethodBase.GetCurrentMethod().DeclaringType, Level.Trace, message, null);
		}
	}
}
