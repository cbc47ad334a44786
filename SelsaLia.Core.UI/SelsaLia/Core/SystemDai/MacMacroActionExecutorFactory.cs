/*
 * Adapts the shared macro action executor factory: function, menu and script actions get a warning
 * log and no executor, and every other action goes to the base factory. Two hooks are overridden,
 * sending text-action event entries to the OfflineResultAnnotationLog singleton and turning a
 * failed action sequence into an error notification.
 */
using ApplicationControl.Core;
using ApplicationControl.Core.ActivityLog;
using ApplicationControl.Core.Macros;
using ApplicationControl.Core.NotificationDisplay;
using ApplicationInterfaceLib.Core;
using ApplicationInterfaceLib.Core.DataSets;
using ApplicationInterfaceLib.Core.Macros;
using log4net;
using System.Collections.Generic;
using System.Reflection;

namespace SelsaLia.Core.SystemDai
{
    public class MacMacroActionExecutorFactory : MacroActionExecutorFactory
    {
        private readonly DesktopDictation.DictationTarget.IApplicationTextFieldMonitor _textFieldMonitor;
        private readonly IActivityLogCollector _activityLog;

        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The text field monitor and activity log are kept in fields as well as passed to the base
        /// constructor.
        /// </summary>
        public MacMacroActionExecutorFactory(IBuiltInCommandExecutor builtInCommandExecutor,
            DesktopDictation.DictationTarget.IApplicationTextFieldMonitor applicationTextFieldMonitor,
            IActivityLogCollector activityLogCollector,
            DesktopDictation.DictationTarget.IScreen screen,
            DesktopDictation.DictationTarget.IWindow window,
            IKeyboard keyboard,
            DesktopDictation.DictationTarget.IMouse mouse,
            DesktopDictation.DictationTarget.IGraphicalUserInterface graphicalUserInterface,
            ITextConversion textConversion)
            : base(builtInCommandExecutor, applicationTextFieldMonitor, activityLogCollector, screen, window, keyboard, mouse, graphicalUserInterface, textConversion)
        {
            _textFieldMonitor = applicationTextFieldMonitor;
            _activityLog = activityLogCollector;
        }

        /// <summary>
        /// Returns null for the three refused kinds, so callers must handle a missing executor;
        /// variables and dataSets reach only the base factory.
        /// </summary>
        public override IMacroActionExecutor Create(IMacroAction macroAction, Dictionary<string, string> variables, List<DataSet> dataSets)
        {
            IMacroActionExecutor macroActionExecutor = null;

            if (macroAction is ActionFunction)
            {
                _log.Warn("Action function is not supported");
            }
            else if (macroAction is ActionMenu)
            {
                _log.Warn("Action menu is not supported");
            }
            else if (macroAction is ActionScript)
            {
                _log.Warn("Action script is not supported");
            }
            else
            {
                macroActionExecutor = base.Create(macroAction, variables, dataSets);
            }

            return macroActionExecutor;
        }

        protected override void ActionTextExecutor_AddRalEventEntry(string key, string value)
        {
            OfflineResultAnnotationLog.Singleton.AddEventLog(key, value);
        }

        /// <summary>
        /// Logs the exception, then picks the message: when the inner exception was thrown from a
        /// method declared on ActionWaitExecutor, its own message is shown; otherwise the localized
        /// invalid-command text formatted with the dictated text. Both InnerException and its
        /// TargetSite must be non-null, or this handler throws.
        /// </summary>
        protected override void SequenceAction_ExecutionFailed(object sender, CommandExecutionFailedArgs args)
        {
            _log.Warn(args.Exception);
            var invalidCommandMessage = ResourceManagement.Localization.GetFormat("ActivityLog.Log.Command.Invalid", args.DictatedText);

            var displayMessage = args.Exception.InnerException.TargetSite.DeclaringType == typeof(ActionWaitExecutor) ? args.Exception.InnerException.Message : invalidCommandMessage;
            Notification.ShowMessage(9853, null, displayMessage, ApplicationInterfaceLib.Core.NotificationLevel.Error);
        }
    }
}
