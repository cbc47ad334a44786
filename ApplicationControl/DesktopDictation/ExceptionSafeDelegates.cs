/*
 * Wraps thread-start and timer delegates so that an exception thrown by the wrapped call is logged
 * and swallowed rather than leaving the thread. An exception on a thread that nobody catches would
 * end the process. The returned delegate is passed where the original would have been, for example
 * to new Thread or new Timer.
 */
using System;
using System.Threading;
using System.Reflection;
using log4net;

namespace DesktopDictation
{
    public static class ExceptionSafeDelegates
    {
        static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static ThreadStart CreateThreadStart(ThreadStart start)
        {
            return new ThreadStart(delegate()
            {
                try
                {
                    start.Invoke();
                }
                catch (Exception exception)
                {
                    // Logging is guarded as well, so the wrapper itself never throws.
                    try
                    {
                        _log.Error(exception);
                    }
                    catch
                    {
                        //Whatever it is bad, just give up
                    }
                }
            }
            );
        }

        public static TimerCallback CreateTimerCallback(TimerCallback callback)
        {
            return new TimerCallback(delegate(object data)
            {
                try
                {
                    // The state object from the timer is passed through unchanged.
                    callback.Invoke(data);
                }
                catch (Exception exception)
                {
                    try
                    {
                        _log.Error(exception);
                    }
                    catch
                    {
                        //Whatever it is bad, just give up
                    }
                }
            }
            );
        }
    }
}
