/*
 * Plays one recorded window step: it writes the window header and the step's type and title to the
 * shared activity log, then carries out the step on the window found by that title through the
 * injected window interface. It finishes by logging a completion line and a blank line.
 */
using ApplicationControl.Core.ActivityLog;
using DesktopDictation.DictationTarget;
using ApplicationInterfaceLib.Core.Macros;
using System.Collections.Generic;
using System;

namespace ApplicationControl.Core.Macros
{
    public class ActionWindowExecutor : ActionBaseExecutor
    {
        private readonly ActionWindow _windowAction;
        private readonly IWindow _window;

        public ActionWindowExecutor(ActionWindow windowAction, IWindow window, IActivityLogCollector activityLog, Dictionary<string, string> variables)
            : base(windowAction, activityLog, variables, false)
        {
            _windowAction = windowAction;
            _window = window;
        }

        protected override void DoAddHeader()
        {
            _activityLog.AppendLine("ActivityLog.Log.Action.Window");
            // The header's second line is the action type, a space and the window title. For
            // example, type Close with title "Editor" gives "Close Editor".
            _activityLog.AppendLine(null, string.Format("{0} {1}", _windowAction.Type, _windowAction.WindowTitle));
        }

        /// <summary>
        /// Each of the five known types maps to one window call that uses the action's title, and
        /// Restore sets the normal state. Any other type throws before the completion lines are
        /// written, so a failed step leaves no completion entry in the log.
        /// </summary>
        protected override void DoPlay()
        {
            switch (_windowAction.Type)
            {
                case WindowActionType.Activate:
                    _window.Activate(_windowAction.WindowTitle);
                    break;
                case WindowActionType.Maximize:
                    _window.SetState(_windowAction.WindowTitle, WindowState.Maximized);
                    break;
                case WindowActionType.Minimize:
                    _window.SetState(_windowAction.WindowTitle, WindowState.Minimized);
                    break;
                case WindowActionType.Restore:
                    _window.SetState(_windowAction.WindowTitle, WindowState.Normal);
                    break;
                case WindowActionType.Close:
                    _window.Close(_windowAction.WindowTitle);
                    break;
                default:
                    throw new Exception(string.Format("ActionWindow::DoPlay - cannot execute {0}",
                                                      _windowAction.Type));
            }
            _activityLog.AppendLine("ActivityLog.Log.CompleteHeader");
            _activityLog.AppendLine();
        }
    }
}
