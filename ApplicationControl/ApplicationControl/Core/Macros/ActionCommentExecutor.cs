/*
 * Plays a comment action as a no-op: the step passes the base variable check and logs nothing of
 * its own, and a sequence drops these executors before running its steps.
 */
using System.Collections.Generic;
using ApplicationControl.Core.ActivityLog;
using ApplicationInterfaceLib.Core.Macros;

namespace ApplicationControl.Core.Macros
{
    public class ActionCommentExecutor : ActionBaseExecutor
    {
        private readonly ActionComment _commentAction;
        public string Comment { get; set; }

        public ActionCommentExecutor(ActionComment commentAction, IActivityLogCollector activityLog, Dictionary<string, string> variables) : base(commentAction, activityLog, variables, false)
        {
            _commentAction = commentAction;
        }

        protected override void DoPlay()
        {
        }
    }
}
