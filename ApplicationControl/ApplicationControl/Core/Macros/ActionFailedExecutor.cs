/*
 * Gives a failed action an executor whose play does nothing; a sequence that contains any
 * ActionFailed refuses to run at all, so this empty DoPlay is not reached from a sequence.
 */
using System.Collections.Generic;
using ApplicationControl.Core.ActivityLog;
using ApplicationInterfaceLib.Core.Macros;

namespace ApplicationControl.Core.Macros
{
    public class ActionFailedExecutor : ActionBaseExecutor
    {
        private readonly ActionFailed _failedAction;
        public string Comment { get; set; }

        public ActionFailedExecutor(ActionFailed failedAction, IActivityLogCollector activityLog, Dictionary<string, string> variables) : base(failedAction, activityLog, variables, false)
        {
            _failedAction = failedAction;
        }

        protected override void DoPlay()
        {
        }
    }
}
