/*
 * Runs the shared play flow for macro action executors: Play records the text field monitor, has
 * the subclass write its activity-log header, checks the action's optional variable condition, and
 * only then calls the subclass's DoPlay. Completed fires from a finally block, so it follows every
 * Play call, whether the action ran, was skipped or threw. Cancel only sets a flag that looping
 * subclasses poll.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ApplicationControl.Core.ActivityLog;
using ApplicationInterfaceLib.Core.Macros;
using DesktopDictation.DictationTarget;
using log4net;

namespace ApplicationControl.Core.Macros
{
    public abstract class ActionBaseExecutor : IMacroActionExecutor
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected readonly IMacroAction _macroAction;
        protected readonly IActivityLogCollector _activityLog;
        protected readonly Dictionary<string, string> _variables;
        protected readonly bool _mustRunOnMainThread;

        protected bool _cancel;
        /// <summary>
        /// Set at the start of each Play call and null before it; subclasses read it during their
        /// header and play steps.
        /// </summary>
        protected IApplicationTextFieldMonitor _applicationTextFieldMonitor;

        public event EventHandler Completed;

        public string DictatedText { get; set; }

        public bool MustRunOnMainThread
        {
            get { return _mustRunOnMainThread; }
        }

        protected ActionBaseExecutor(IMacroAction macroAction, IActivityLogCollector activityLog, Dictionary<string, string> variables, bool mustRunOnMainThread)
        {
            _macroAction = macroAction;
            _activityLog = activityLog;
            _variables = variables ?? new Dictionary<string, string>();
            _mustRunOnMainThread = mustRunOnMainThread;
        }

        public void Play(IApplicationTextFieldMonitor applicationTextFieldMonitor)
        {
            try
            {
                _applicationTextFieldMonitor = applicationTextFieldMonitor;

                // The header comes before the variable check, so a skipped action still logs what
                // it would have done.
                DoAddHeader();

                if (!HasVariableMatch())
                {
                    return;
                }

                DoPlay();
            }
            finally
            {
                // Runs even when DoPlay throws; the exception still reaches the caller afterwards.
                Completed?.Invoke(this, EventArgs.Empty);
            }
        }

        public virtual void Cancel()
        {
            _cancel = true;
        }

        protected virtual void DoPlay()
        {
            throw new Exception("unknown/corrupt command");
        }

        protected virtual void DoAddHeader()
        {
        }

        private bool HasVariableMatch()
        {
            // A condition applies only when name and value are both set. Brackets are stripped, so
            // ParameterName '<Mode>' with value 'Fast' and variables {Mode: Slow} fails the exact,
            // case-sensitive value match and skips the action; a missing key skips it too.
            if (string.IsNullOrEmpty(_macroAction.ParameterName) || string.IsNullOrEmpty(_macroAction.ParameterValue))
            {
                return true;
            }

            string variable = _macroAction.ParameterName.Replace("<", "").Replace(">", "");
            if (!_variables.ContainsKey(variable))
            {
                _log.Info($"type={GetType()} - skipped because variable '{variable}' wasn't found");
                _activityLog.AppendLine("ActivityLog.Log.SkippedHeader");
                _activityLog.AppendLine();

                return false;
            }

            if (_variables[variable] != _macroAction.ParameterValue)
            {
                _log.Info($"type={GetType()} - skipped because variable '{variable}' is equal to '{_variables[variable]}', but expected '{_macroAction.ParameterValue}'");
                _activityLog.AppendLine("ActivityLog.Log.SkippedHeader");
                _activityLog.AppendLine();

                return false;
            }

            return true;
        }
    }
}
