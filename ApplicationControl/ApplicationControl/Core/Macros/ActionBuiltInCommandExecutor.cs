/*
 * Runs a built-in command as a macro step by passing its id and optional parameter to the built-in
 * command executor, writing the command name and parameter as the header and a completion line
 * after the call returns.
 */
using ApplicationControl.Core.ActivityLog;
using ApplicationControl.Core.Recording;
using ApplicationInterfaceLib.Core.Macros;
using DesktopDictation.DictationTarget;
using System.Collections.Generic;

namespace ApplicationControl.Core.Macros
{
    public class ActionBuiltInCommandExecutor : ActionBaseExecutor
    {
        private readonly IBuiltInCommandExecutor _builtInCommandExecutor;
        private readonly ActionBuiltInCommand _builtInCommandAction;

        /// <summary>
        /// Passes true for the main-thread flag, so a sequence runs this step on the main UI
        /// thread.
        /// </summary>
        public ActionBuiltInCommandExecutor(ActionBuiltInCommand builtInCommandAction, IBuiltInCommandExecutor builtInCommandExecutor, IActivityLogCollector activityLog, Dictionary<string, string> variables) : base(builtInCommandAction, activityLog, variables, true)
        {
            _builtInCommandAction = builtInCommandAction;
            _builtInCommandExecutor = builtInCommandExecutor;
        }

        protected override void DoPlay()
        {
            _activityLog.AppendLine("ActivityLog.Log.Action.BuiltInCommand");
            // The details tag the run with the command id, the built-in type, the ActionBuiltIn
            // source and a programmatic device, with LogToRal turned off.
            MacroExecutionDetails macroExecutionDetails = new MacroExecutionDetails(_builtInCommandAction.CommandId, CommandType.BuiltIn, MacroExecutionSource.ActionBuiltIn, MacroDeviceType.Programmatic) {LogToRal = false};
            _builtInCommandExecutor.Execute(_builtInCommandAction.CommandId, _builtInCommandAction.CommandParameter, macroExecutionDetails, null);
            // Written only if Execute returns; an exception skips it and leaves the failure to the
            // caller of Play.
            _activityLog.AppendLine("ActivityLog.Log.CompleteHeader");
            _activityLog.AppendLine();
        }

        protected override void DoAddHeader()
        {
            _activityLog.AppendLine("ActivityLog.Log.Command.NameHeader", _builtInCommandAction.CommandId);
            if (!string.IsNullOrEmpty(_builtInCommandAction.CommandParameter))
            {
                _activityLog.AppendLine("ActivityLog.Log.Command.TextHeader", _builtInCommandAction.CommandParameter);
            }
        }
    }
}
