using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace SelsaLia.Core
{
    /// <summary>
    /// Runs its tasks one after another on a single dedicated thread, in the order they were
    /// queued. Complete stops taking new tasks; the thread ends once the queue is drained.
    /// </summary>
    public class ThreadTaskScheduler : TaskScheduler
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly BlockingCollection<Task> _tasks = new BlockingCollection<Task>();
        private readonly Thread _thread;

        public ThreadTaskScheduler(string name, bool isBackground)
        {
            _thread = new Thread(Run)
            {
                Name = name,
                IsBackground = isBackground,
            };
            _thread.Start();
        }

        public Task<T> RunTask<T>(Func<T> function)
        {
            return Task.Factory.StartNew(function, CancellationToken.None, TaskCreationOptions.DenyChildAttach, this);
        }

        /// <summary>
        /// Queues finalAction (if any) as the last task and lets the thread end after it.
        /// </summary>
        public void Complete(Action finalAction)
        {
            if (_tasks.IsAddingCompleted)
            {
                return;
            }

            if (finalAction != null)
            {
                Task.Factory.StartNew(finalAction, CancellationToken.None, TaskCreationOptions.DenyChildAttach, this);
            }
            _tasks.CompleteAdding();
        }

        private void Run()
        {
            foreach (var task in _tasks.GetConsumingEnumerable())
            {
                TryExecuteTask(task);
            }
            _log.Info($"thread {_thread.Name} finished");
        }

        protected override void QueueTask(Task task)
        {
            _tasks.Add(task);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Only the scheduler's own thread may run a task inline; others wait for the queue.
            return Thread.CurrentThread == _thread && TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return _tasks.ToArray();
        }

        public override int MaximumConcurrencyLevel => 1;
    }
}
