/*
 * Turns a macro action into an executor that can play it. Create first swaps a legacy insert-text
 * action for its modern form, then tries each known action class in turn and builds the matching
 * executor. It hands each executor only the shared device interfaces it needs, plus the activity
 * log and the variables. Sequence executors receive the factory itself, so their nested actions
 * are built by the same Create. Subclasses supply the handlers wired to sequence failures and to
 * text-executor event entries.
 */
using System.Collections.Generic;
using ApplicationControl.Core.ActivityLog;
using log4net;
using System.Reflection;
using DesktopDictation.DictationTarget;
using ApplicationInterfaceLib.Core.DataSets;
using ApplicationInterfaceLib.Core;

namespace ApplicationControl.Core.Macros
{
    public abstract class MacroActionExecutorFactory
        : IMacroActionExecutorFactory
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// These are set once by the constructor and shared by every executor this factory creates,
        /// so all played actions drive the same keyboard, mouse, screen, window and log.
        /// </summary>
        private readonly ApplicationInterfaceLib.Core.ITextConversion _textConversion;
        private readonly IBuiltInCommandExecutor _builtInCommandExecutor;
        private readonly IApplicationTextFieldMonitor _textFieldMonitor;
        private readonly IActivityLogCollector _activityLog;
        private readonly IScreen _screen;
        private readonly IWindow _window;
        private readonly IKeyboard _keyboard;
        private readonly IMouse _mouse;
        private readonly IGraphicalUserInterface _gui;

        protected MacroActionExecutorFactory(IBuiltInCommandExecutor builtInCommandExecutor, IApplicationTextFieldMonitor textFieldMonitor,
                                                IActivityLogCollector activityLog, IScreen screen, IWindow window,
                                                IKeyboard keyboard, IMouse mouse, IGraphicalUserInterface gui,
                                                ITextConversion textConversion)
        {
            _builtInCommandExecutor = builtInCommandExecutor;
            _textConversion = textConversion;
            _textFieldMonitor = textFieldMonitor;
            _activityLog = activityLog;
            _screen = screen;
            _window = window;
            _keyboard = keyboard;
            _mouse = mouse;
            _gui = gui;
        }

        /// <summary>
        /// Only the first non-null cast in the if/else chain is used. If an action's class matched
        /// more than one check, the earlier branch would win, so reordering the branches can change
        /// which executor is built. An action matching no branch gets a failed-action executor with
        /// a null action, so Create never returns null. The dataSets argument is forwarded only to
        /// sequence executors.
        /// </summary>
        public virtual IMacroActionExecutor Create(ApplicationInterfaceLib.Core.Macros.IMacroAction macroAction, Dictionary<string, string> variables, List<DataSet> dataSets)
        {
            // The legacy conversion runs before the type checks, and macroAction is replaced, so
            // the converted action goes through the same dispatch below.
            var writingTextAction = macroAction as ApplicationInterfaceLib.Core.Macros.ActionInsertText_Legacy;
            if (writingTextAction != null)
            {
                macroAction = writingTextAction.GetModernAction(_textConversion);
            }

            IMacroActionExecutor executor;

            ApplicationInterfaceLib.Core.Macros.ActionBuiltInCommand actionBuildInCommand =
                macroAction as ApplicationInterfaceLib.Core.Macros.ActionBuiltInCommand;
            ApplicationInterfaceLib.Core.Macros.ActionComment actionComment =
                macroAction as ApplicationInterfaceLib.Core.Macros.ActionComment;
            ApplicationInterfaceLib.Core.Macros.ActionFailed actionFailed =
                macroAction as ApplicationInterfaceLib.Core.Macros.ActionFailed;
            ApplicationInterfaceLib.Core.Macros.ActionMouse actionMouse =
                macroAction as ApplicationInterfaceLib.Core.Macros.ActionMouse;
            ApplicationInterfaceLib.Core.Macros.ActionPressKeys actionPressKeys =
                macroAction as ApplicationInterfaceLib.Core.Macros.ActionPressKeys;
            ApplicationInterfaceLib.Core.Macros.ActionSequence actionSequence =
                macroAction as ApplicationInterfaceLib.Core.Macros.ActionSequence;
            ApplicationInterfaceLib.Core.Macros.ActionText actionText =
                macroAction as ApplicationInterfaceLib.Core.Macros.ActionText;
            ApplicationInterfaceLib.Core.Macros.ActionWait actionWait =
                macroAction as ApplicationInterfaceLib.Core.Macros.ActionWait;
            ApplicationInterfaceLib.Core.Macros.ActionWindow actionWindow =
                macroAction as ApplicationInterfaceLib.Core.Macros.ActionWindow;

            if (actionBuildInCommand != null)
            {
                executor = new ActionBuiltInCommandExecutor(actionBuildInCommand, _builtInCommandExecutor, _activityLog, variables);
            }
            else if (actionComment != null)
            {
                executor = new ActionCommentExecutor(actionComment, _activityLog, variables);
            }
            else if (actionFailed != null)
            {
                executor = new ActionFailedExecutor(actionFailed, _activityLog, variables);
            }
            else if (actionMouse != null)
            {
                executor = new ActionMouseExecutor(actionMouse, _textFieldMonitor, _mouse, _screen, _activityLog, variables);
            }
            else if (actionPressKeys != null)
            {
                executor = new ActionPressKeysExecutor(actionPressKeys, _textFieldMonitor, _keyboard, _activityLog, variables);
            }
            else if (actionSequence != null)
            {
                // Passing this lets the sequence create its child executors through this virtual
                // Create, including any subclass override. The failure handler is subscribed on
                // each sequence executor built here.
                executor = new ActionSequenceExecutor(actionSequence, this, _gui, dataSets, _activityLog, variables);

                ((ActionSequenceExecutor)executor).ExecutionFailed += SequenceAction_ExecutionFailed;
            }
            else if (actionText != null)
            {
                executor = new ActionTextExecutor(actionText, _textFieldMonitor, _keyboard, _activityLog, variables);

                ((ActionTextExecutor)executor).AddRalEventEntry += ActionTextExecutor_AddRalEventEntry;
            }
            else if (actionWait != null)
            {
                executor = new ActionWaitExecutor(actionWait, _textFieldMonitor, _activityLog, variables);
            }
            else if (actionWindow != null)
            {
                executor = new ActionWindowExecutor(actionWindow, _window, _activityLog, variables);
            }
            else
            {
                // This fallback covers any action not matched above, including a null macroAction,
                // since every cast of null yields null.
                executor = new ActionFailedExecutor(null, _activityLog, variables);
            }
            return executor;
        }

        /// <summary>
        /// Subclasses decide what happens when a sequence reports a failed command; this factory
        /// only connects the event.
        /// </summary>
        protected abstract void SequenceAction_ExecutionFailed(object sender, ApplicationInterfaceLib.Core.Macros.CommandExecutionFailedArgs args);
        /// <summary>
        /// Subclasses receive the key/value pairs raised by text executors; this factory only
        /// connects the event.
        /// </summary>
        protected abstract void ActionTextExecutor_AddRalEventEntry(string key, string value);
    }
}
