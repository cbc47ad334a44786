/*
 * Records one thread as the main UI thread, together with its SynchronizationContext and a
 * TaskScheduler, and marshals delegates to it. SetMainUiThread must run on that thread before any
 * Invoke or BeginInvoke variant; until then all of them throw InvalidOperationException.
 * UnsetMainUiThread clears the recorded state again. The IfRequired variants run the delegate
 * inline when already on the main thread and otherwise go through the context, using Send for
 * Invoke and Post for BeginInvoke.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ApplicationControl.Core.Extensions;
using log4net;

namespace ApplicationControl.Core
{
    public class UiThreadUtil
    {
        private static Thread _mainUiThread;
        private static SynchronizationContext _syncContext;

        public static SynchronizationContext SynchronizationContext
        {
            get { return _syncContext; }
        }

        public static TaskScheduler MainTaskScheduler { get; private set; }

        public static void SetMainUiThread()
        {
            // Cleared on every call and never set back to true, not even by UnsetMainUiThread.
            isDesignTime = false;
            if (_mainUiThread != null)
            {
                // Repeat calls from the same thread do nothing more. A call from any other thread
                // throws until UnsetMainUiThread is called.
                if (_mainUiThread != Thread.CurrentThread)
                {
                    throw new InvalidOperationException("already called for a different thread");
                }
            }
            else
            {
                _mainUiThread = Thread.CurrentThread;

                // A thread without a context gets a plain SynchronizationContext. With that base
                // class, Post queues the delegate to the thread pool and Send runs it on the
                // calling thread.
                if (System.Threading.SynchronizationContext.Current == null)
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
                }

                _syncContext = System.Threading.SynchronizationContext.Current;

                try
                {
                    // A failure is logged and leaves MainTaskScheduler null, while the thread and
                    // the context stay recorded.
                    MainTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
                }
                catch (Exception e)
                {
                    _log.Error("failed to get Main UI thread's task scheduler", e);
                }
            }
        }

        public static void UnsetMainUiThread()
        {
            _mainUiThread = null;
            _syncContext = null;
            MainTaskScheduler = null;
        }

        public static bool IsMainUiThreadSet()
        {
            // Tests the context rather than the thread field; SetMainUiThread sets both together
            // and UnsetMainUiThread clears both.
            return (_syncContext != null);
        }

        public static bool IsMainUiThread()
        {
            // it is possible that this thread is actually null if running in visual studio
            if (!IsMainUiThreadSet())
            {
                // Before setup, a process named devenv counts as being on the main thread; in any
                // other process the call throws.
                using (Process proc = Process.GetCurrentProcess())
                {
                    if (proc.ProcessName.ToLower().Trim() == "devenv")
                    {
                        return true;
                    }
                }

                throw new InvalidOperationException("Main UI thread has not been set");
            }

            return _mainUiThread == Thread.CurrentThread;
        }

        public static void AssertIsMainUiThread()
        {
            try
            {
                if (IsMainUiThread())
                {
                    return;
                }
            }
            catch
            {
            }

            // Any failure, including the not-set exception, only logs a warning with the top ten
            // frames of the current stack, and execution continues.
            _log.Warn("failed\n" + new StackTrace().GetTopFrames(10));
        }

        public static Thread GetThread()
        {
            return _mainUiThread;
        }

        public static bool IsDesignTime()
        {
            return isDesignTime;
        }

        public static bool IsUnitTest()
        {
            // Recognises test hosts only by the main thread's name; with no thread set, both
            // comparisons are false.
            return _mainUiThread?.Name == "Runner thread" || _mainUiThread?.Name == "TemporaryUiThread";
        }

        public static void BeginInvoke(Action func)
        {
            if (!IsMainUiThreadSet())
            {
                throw new InvalidOperationException("Main UI thread has not been set");
            }

            // Post returns at once. An exception from func is rethrown inside the posted callback,
            // so it surfaces wherever the context runs that callback, not in the caller.
            _syncContext.Post((data) =>
            {
                try
                {
                    // do what we really needed to do.
                    func();
                }
                catch (Exception ex)
                {
                    ex.ReThrowPreservingStackTrace();
                }
            }, null);
        }

        public static void BeginInvokeIfRequired(Action func)
        {
            if (!IsMainUiThreadSet())
            {
                throw new InvalidOperationException("Main UI thread has not been set");
            }

            if (IsMainUiThread())
            {
                // just do it
                func.Invoke();
            }
            else
            {
                BeginInvoke(func);
            }
        }

        public static void Invoke(Action func)
        {
            if (!IsMainUiThreadSet())
            {
                throw new InvalidOperationException("Main UI thread has not been set");
            }

            // Send blocks the caller until the delegate has run, and the rethrow keeps the
            // original stack trace.
            _syncContext.Send((data) =>
            {
                try
                {
                    // do what we really needed to do.
                    func();
                }
                catch (Exception ex)
                {
                    ex.ReThrowPreservingStackTrace();
                }
            }, null);
        }

        public static void InvokeIfRequired(Action func)
        {
            if (!IsMainUiThreadSet())
            {
                throw new InvalidOperationException("Main UI thread has not been set");
            }

            // On the main thread the delegate runs immediately, without going through the context.
            if (IsMainUiThread())
            {
                // just do it
                func.Invoke();
            }
            else
            {
                Invoke(func);
            }
        }

        // !!! not fool-proof: if a bunch of these are called and they're not finished execution before the delay completes, then there will be multiple threads waiting to do their jobs
        public static void DelayedInvokeIfRequired(Action func, int miliseconds)
        {
            // After the delay the continuation runs on a thread-pool thread and hands func to
            // BeginInvokeIfRequired, which posts it through the context.
            Task.Delay(miliseconds).ContinueWith(t => { UiThreadUtil.BeginInvokeIfRequired(func); });
        }

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Starts true, so IsDesignTime reports true until SetMainUiThread has run.
        /// </summary>
        private static bool isDesignTime = true;
    }
}
