/*
 * Plays a macro sequence by creating one executor per contained action and running them in order.
 * DoPlay rejects the whole sequence if any action is an ActionFailed, drops comment executors,
 * copies DictatedText to each step and wraps each step's Play in an unstarted Task. RunActionTasks
 * runs the tasks one by one, on the main UI thread when a step requires it, checks the cancel flag
 * between steps, and reports a failing step through ExecutionFailed and the activity log instead
 * of rethrowing.
 */
using ApplicationControl.Core.ActivityLog;
using ApplicationInterfaceLib.Core.DataSets;
using ApplicationInterfaceLib.Core.Exceptions;
using ApplicationInterfaceLib.Core.Macros;
using DesktopDictation.DictationTarget;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace ApplicationControl.Core.Macros
{
    public class ActionSequenceExecutor : ActionBaseExecutor
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ActionSequence _sequenceAction;
        private readonly IMacroActionExecutorFactory _macroActionExecutorFactory;
        private readonly IGraphicalUserInterface _gui;
        private readonly List<DataSet> _dataSets;
        private Thread _incomingThread;
        /// <summary>
        /// The step currently running, kept so Cancel can pass the request on to it.
        /// </summary>
        private IMacroActionExecutor _runningStep;
        /// <summary>
        /// Guards against re-entry: a second RunActionTasks call while one is running logs
        /// AlreadyRunning and returns without running anything.
        /// </summary>
        private bool _busy;

        public event EventHandler<CommandExecutionFailedArgs> ExecutionFailed;

        public ActionSequenceExecutor(ActionSequence sequenceAction, IMacroActionExecutorFactory macroActionExecutorFactory, IGraphicalUserInterface gui, List<DataSet> dataSets, IActivityLogCollector activityLog, Dictionary<string, string> variables) : base(sequenceAction, activityLog, variables, false)
        {
            _sequenceAction = sequenceAction;
            _macroActionExecutorFactory = macroActionExecutorFactory;
            _gui = gui;
            _dataSets = dataSets;
        }

        protected override void DoPlay()
        {
            if (_sequenceAction.Actions.Any(action => action is ActionFailed))
            {
                throw new Exception($"The sequence of actions cannot be executed because at least one of the actions is unknown/corrupt");
            }

            // Steps are created for all actions up front, before any runs; the factory gets the
            // same variables dictionary and data sets as this sequence.
            var actionExecutors = _sequenceAction.Actions.Select(a => _macroActionExecutorFactory.Create(a, _variables, _dataSets)).Where(ae => !(ae is ActionCommentExecutor)).ToList();
            var tasks = new List<TaskData>();
            actionExecutors.ForEach(ae =>
            {
                ae.DictatedText = DictatedText;
                tasks.Add(new TaskData
                {
                    Task = new Task(() =>
                    {
                        ae.Play(_applicationTextFieldMonitor);
                    }),
                    ActionExecutor = ae,
                    MustRunOnMainThread = ae.MustRunOnMainThread
                });
            });

            RunActionTasks(tasks);
        }

        public override void Cancel()
        {
            _cancel = true;
            // Cancelling the running step stops a step already in progress at its next check.
            _runningStep?.Cancel();
        }

        private void RunActionTasks(IEnumerable<TaskData> tasks)
        {
            if (_busy)
            {
                _activityLog.AppendLine("ActivityLog.Log.Command.AlreadyRunning");
                _activityLog.AppendLine();
                return;
            }

            _busy = true;
            if (!UiThreadUtil.IsMainUiThread())
            {
                _incomingThread = Thread.CurrentThread;
            }

            try
            {
                var step = 0;
                var stopwatch = new Stopwatch();
                stopwatch.Start();

                foreach (var taskData in tasks)
                {
                    // Checked only between steps; returning here skips the completion line with
                    // the elapsed time, and the finally block still clears _busy.
                    if (_cancel)
                    {
                        return;
                    }

                    _activityLog.AppendLine("ActivityLog.Log.StepHeader", (++step).ToString());
                    _runningStep = taskData.ActionExecutor;

                    // Main-thread steps run inline when already on the UI thread, otherwise on the
                    // main task scheduler; RunSynchronously blocks here until the step ends, then
                    // _gui.Wait is called before the next step.
                    if (taskData.MustRunOnMainThread)
                    {
                        if (UiThreadUtil.IsMainUiThread())
                        {
                            taskData.Task.RunSynchronously();
                        }
                        else
                        {
                            taskData.Task.RunSynchronously(UiThreadUtil.MainTaskScheduler);
                        }

                        _gui.Wait();
                    }
                    else
                    {
                        if (UiThreadUtil.IsMainUiThread())
                        {
                            // From the UI thread, off-thread steps run inline so any step that
                            // needs the UI thread can still reach it.
                            taskData.Task.RunSynchronously();
                        }
                        else
                        {
                            taskData.Task.RunSynchronously();
                        }
                    }

                    // RunSynchronously does not throw the step's exception; Wait does, wrapped in
                    // an AggregateException, which is why the catch block looks at InnerException.
                    taskData.Task.Wait();
                }

                stopwatch.Stop();

                _activityLog.AppendLine("ActivityLog.Log.Command.CompleteHeader", Math.Round(stopwatch.Elapsed.TotalSeconds, 2).ToString());
                _activityLog.AppendLine();
            }
            catch (Exception ex)
            {
                // Listeners are told before the log lines are written; the exception is not
                // rethrown, so the sequence's Play returns normally and Completed still fires.
                ExecutionFailed?.Invoke(this, new CommandExecutionFailedArgs(DictatedText, ex));

                if (ex.InnerException is WaitForWindowTimeoutException)
                {
                    _activityLog.AppendLine("ActivityLog.Log.WaitForWindow.Error.TimedOut", DictatedText);
                }
                else
                {
                    _activityLog.AppendLine("ActivityLog.Log.Error", ex.InnerException?.Message);
                }

                _activityLog.AppendLine();
            }
            finally
            {
                _busy = false;
            }
        }

        /// <summary>
        /// Pairs a step's unstarted task with its executor and main-thread flag so the loop can
        /// track the running step and pick where to run it.
        /// </summary>
        private struct TaskData
        {
            public bool MustRunOnMainThread;
            public Task Task;
            public IMacroActionExecutor ActionExecutor;
        }
    }
}
