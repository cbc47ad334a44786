/*
 * Formats the top frames of a stack trace as one "  at Type.Method" line each, for logging.
 */
using System.Diagnostics;
using System.Text;

namespace ApplicationControl.Core.Extensions
{
    public static class StackTraceExtensions
    {
        public static string GetTopFrames(this StackTrace trace, int frameN)
        {
            try
            {
                // A request for more frames than exist is capped at FrameCount, e.g. frameN 10 on
                // a 4-frame trace prints 4 lines; zero or a negative count prints nothing.
                if (frameN > trace.FrameCount)
                {
                    frameN = trace.FrameCount;
                }
                var sb = new StringBuilder();
                for (int i = 0; i < frameN; ++i)
                {
                    var method = trace.GetFrame(i).GetMethod();
                    if (method.DeclaringType != null)
                    {
                        sb.Append("  at " + method.DeclaringType.FullName + "." + method.Name + "\n");
                    }
                    else
                    {
                        sb.Append("  at " + method.Name + "\n");
                    }
                }
                return sb.ToString();
            }
            catch
            {
                // Any failure while reading frames yields an empty string instead of a partial
                // result.
                return string.Empty;
            }
        }
    }
}
