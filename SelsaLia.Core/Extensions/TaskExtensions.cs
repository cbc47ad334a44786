using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelsaLia.Core.Extensions
{
    /// <summary>
    /// Chains the stages of background work: a stage runs only when the one before it succeeded,
    /// and a failure passes down the chain to Catch with the exception the stage threw.
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Fails with a TimeoutException when the task has not finished within the timeout; the
        /// task itself is not stopped.
        /// </summary>
        public static Task Timeout(this Task task, TimeSpan timeout)
        {
            return Task.WhenAny(task, Task.Delay(timeout)).ContinueWith(first =>
            {
                if (first.Result != task)
                {
                    throw new TimeoutException($"The operation did not finish within {timeout}.");
                }
                task.GetAwaiter().GetResult();
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// Runs next on the scheduler after the task succeeded; a failed or cancelled task skips it.
        /// </summary>
        public static Task Then(this Task task, Action next, TaskScheduler scheduler)
        {
            return task.ContinueWith(previous =>
            {
                previous.GetAwaiter().GetResult();
                next();
            }, CancellationToken.None, TaskContinuationOptions.None, scheduler);
        }

        /// <summary>
        /// Calls the handler with the exception of a failed task (on the thread pool unless a
        /// scheduler is given); a successful task does not call it.
        /// </summary>
        public static Task Catch(this Task task, Action<Exception> handler, TaskScheduler scheduler = null)
        {
            return task.ContinueWith(failed => handler(failed.Exception.InnerException),
                CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, scheduler ?? TaskScheduler.Default);
        }
    }
}
