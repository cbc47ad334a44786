using System;
using System.Linq;
using System.Collections.Generic;

using System.Threading;
using System.Reflection;
using log4net;
using System.Diagnostics;

namespace DesktopDictation
{
    /// <summary>
    /// BackgroundWorker is hosed in c#. It will fire one event per ProgressChanged. If you make one call to ReportProgress, then
    /// a granular progress bar will reset itself mid-way through your callback doing everything at once. This MyBackgroundWorker
    /// gets rid of most of those problems.
    /// </summary>
    public class MyBackgroundWorker
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Private Member Variables

        private object lockObject_ = new object();
        private List<TaskDelegate> actions = new List<TaskDelegate>();
        private bool waitingForCompletion_ = false;

        /// <summary>
        /// This is the one BackgroundWorker thread in this whole class, it
        /// goes until the list of actions is exhausted.
        /// NOTE: setting this to null pointer to designate a shutdown.
        /// </summary>
        private Thread workerThread_ = null;
        #endregion
        #region Public API

        public delegate void TaskDelegate();

        /// <summary>
        /// Throws once waitForCompletion has been called. Starts a new worker only when none is
        /// running, so tasks always run one at a time in queue order.
        /// </summary>
        public void queueTask(TaskDelegate task)
        {
            lock(lockObject_)
            {
                if (waitingForCompletion_)
                {
                    throw new Exception("MyBackgroundWorker fails: waitForCompletion() alrdy called, waiting for shutdown...");
                }
                actions.Add(task);
                if (workerThread_ == null || workerThread_.IsAlive == false)
                {
                    workerThread_ = new Thread(ExceptionSafeDelegates.CreateThreadStart(ThreadProc));
                    workerThread_.IsBackground = true;
                    workerThread_.Start();
                }
            }
        }

        /// <summary>
        /// Returns when the worker has drained the queue or timeoutMS has passed, whichever comes
        /// first; it does not report which. The worker is a background thread, so leftover tasks
        /// die with the process.
        /// </summary>
        public void waitForCompletion(int timeoutMS)
        {
            lock(lockObject_)
            {
                waitingForCompletion_ = true;
            }
            var sw = Stopwatch.StartNew();
            while (true)
            {
                lock (lockObject_)
                {
                    if (workerThread_ == null || workerThread_.IsAlive == false)
                    {
                        break;
                    }
                    if (sw.ElapsedMilliseconds >= timeoutMS)
                    {
                        break;
                    }
                }
                Thread.Sleep(20);
            }
        }

        #endregion
        #region Private Implementation

        private void ThreadProc()
        {
            while (true)
            {
                TaskDelegate task = null;
                lock (lockObject_)
                {
                    if (actions.Count == 0)
                    {
                        // Cleared under the lock with the empty check, so queueTask either sees
                        // this thread still running with its task picked up, or sees null and
                        // starts a new one.
                        workerThread_ = null;
                        break;
                    }
                    task = actions.First();
                    actions.RemoveAt(0);
                    // Count is taken after removal, so the warning needs at least three queued
                    // before the dequeue.
                    if (actions.Count > 1)
                    {
                        _log.Warn("action has several queued up tasks: " + actions.Count);
                    }
                }
                // Each task gets up to three attempts; for example a task that throws twice and
                // then succeeds runs three times. A failing task is retried immediately with no
                // delay, and a task that fails all three times is dropped.
                for(int i=0; i<3; i++)
                {
                    try
                    {
                        task();
                        break;
                    }
                    catch (Exception e)
                    {
                        if (i < 2)
                            _log.Error("action invoke failed, retrying...", e);
                        else
                            _log.Error("action invoke failed, giving up", e);
                    }
                }
            }
        }

        #endregion
    }
}
