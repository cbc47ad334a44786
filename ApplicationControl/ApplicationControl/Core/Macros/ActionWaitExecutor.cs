/*
 * Pauses a macro either for a fixed number of milliseconds or until the focused window's title
 * contains one of several listed titles. Both waits poll the cancel flag and return early, without
 * a completion line, when it is set. A window wait that times out throws
 * WaitForWindowTimeoutException when FailWhenWindowNotFound is set; otherwise it logs a not-active
 * line and the macro continues.
 */
using ApplicationControl.Core.ActivityLog;
using ApplicationInterfaceLib.Core.Exceptions;
using ApplicationInterfaceLib.Core.Macros;
using DesktopDictation.DictationTarget;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace ApplicationControl.Core.Macros
{
    public class ActionWaitExecutor : ActionBaseExecutor
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ActionWait _waitAction;
        private readonly IApplicationTextFieldMonitor _textFieldMonitor;

        public ActionWaitExecutor(ActionWait waitAction, IApplicationTextFieldMonitor textFieldMonitor, IActivityLogCollector activityLog, Dictionary<string, string> variables) : base(waitAction, activityLog, variables, false)
        {
            _waitAction = waitAction;
            _textFieldMonitor = textFieldMonitor;
        }

        protected override void DoAddHeader()
        {
            if (_waitAction.Type == DelayType.TimeInMilliseconds)
            {
                _activityLog.AppendLine("ActivityLog.Log.Action.Wait");
                _activityLog.AppendLine("ActivityLog.Log.Wait.SecHeader", Convert.ToString(TimeSpan.FromMilliseconds(_waitAction.TimeInMilliseconds).TotalSeconds)); 
            }
            else
            {
                _activityLog.AppendLine("ActivityLog.Log.Wait.WindowTitleHeader", Convert.ToString($"{_waitAction.TimeInSecondsForWindow}"), _waitAction.WindowTitles);
            }
        }

        protected override void DoPlay()
        {
            if (_waitAction.Type == DelayType.TimeInMilliseconds)
            {
                _activityLog.AppendLine("ActivityLog.Log.RunningHeader");

                Stopwatch stopwatch = Stopwatch.StartNew();
                // The timed wait spins on the stopwatch without sleeping, checking _cancel on
                // every pass.
                while (stopwatch.Elapsed.TotalMilliseconds < _waitAction.TimeInMilliseconds)
                {
                    if (_cancel)
                    {
                        return;
                    }
                }

                stopwatch.Stop();
            }
            else
            {
                _activityLog.AppendLine("ActivityLog.Log.RunningHeader");
                 // Titles are separated by semicolons, trimmed, and empty entries dropped:
                 // 'Editor; ;Report ' becomes ['Editor', 'Report'].
                 var titles = new List<string>(_waitAction.WindowTitles.Split(';'));
                for (var i = 0; i < titles.Count; i++)
                {
                    titles[i] = titles[i].Trim();
                }
                titles.RemoveAll(string.IsNullOrEmpty);

                Stopwatch stopwatch = Stopwatch.StartNew();

                var waitResult = false;
                // TimeInSecondsForWindow is compared to elapsed seconds as a double, so a value of
                // 0 skips the loop and counts as not found.
                while (stopwatch.Elapsed.TotalSeconds < _waitAction.TimeInSecondsForWindow)
                {
                    if (_cancel)
                    {
                        return;
                    }

                    var activeWindowTitle = _textFieldMonitor.FocusAppWin.GetTopWindowTitle();
                    // A title matches when it appears anywhere in the window title, ignoring case:
                    // 'report' matches 'Monthly Report - Draft'. A null window title matches
                    // nothing.
                    var match = titles.FirstOrDefault(t => activeWindowTitle != null && activeWindowTitle.IndexOf(t, StringComparison.OrdinalIgnoreCase) != -1);

                    if (match == null)
                    {
                        System.Threading.Thread.Sleep(5);
                        continue;
                    }

                    waitResult = true;
                    break;
                }

                stopwatch.Stop();

                // Inside a sequence, Task.Wait wraps this exception, and the sequence checks the
                // inner exception to log the timed-out message.
                if (!waitResult && _waitAction.FailWhenWindowNotFound)
                {
                    _log.Error("Window with the correct title does not appear in time and the command has timed out");
                    throw new WaitForWindowTimeoutException();
                }
                if (!waitResult)
                {
                    // Without the fail flag, a timeout only logs this line and still falls through
                    // to the completion line.
                    _activityLog.AppendLine("Macros.Actions.Wait.Error.WindowNotActive", DictatedText);
                }
            }

            _activityLog.AppendLine("ActivityLog.Log.CompleteHeader");
            _activityLog.AppendLine();
        }
    }
}
