/*
 * Sends a recorded sequence of keys to the active application with a configurable delay between
 * presses. The header logs the delay and each key as text; the play step looks up the active
 * application, sends the keys and, for a speech box target, waits an extra 50 ms before logging
 * completion.
 */
using ApplicationControl.Core.ActivityLog;
using ApplicationInterfaceLib.Core;
using ApplicationInterfaceLib.Core.Macros;
using DesktopDictation.DictationTarget;
using log4net;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using DesktopDictation.Config;

namespace ApplicationControl.Core.Macros
{
    public class ActionPressKeysExecutor : ActionBaseExecutor
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ActionPressKeys _pressKeysAction;
        private readonly IApplicationTextFieldMonitor _textFieldMonitor;
        private readonly IKeyboard _keyboard;

        /// <summary>
        /// Passes false, so a sequence may run this step off the main thread.
        /// </summary>
        public ActionPressKeysExecutor(ActionPressKeys pressKeysAction, IApplicationTextFieldMonitor textFieldMonitor, IKeyboard keyboard, IActivityLogCollector activityLog, Dictionary<string, string> variables) : base(pressKeysAction, activityLog, variables, false)
        {
            _pressKeysAction = pressKeysAction;
            _textFieldMonitor = textFieldMonitor;
            _keyboard = keyboard;
        }

        protected override void DoAddHeader()
        {
            // Read from settings on each call, with 30 as the default value passed to
            // AppSettings.Get.
            var keyPressDelay = AppSettings.Get(SettingKeys.CommandKeyPressDelay, 30);

            _activityLog.AppendLine("ActivityLog.Log.Action.Keypress", keyPressDelay.ToString());
            FdKeyConverter fdKeyConverter = new FdKeyConverter();
            foreach (FdKey fdKey in _pressKeysAction.Keys)
            {
                _activityLog.AppendLine(null, fdKeyConverter.ConvertToString(fdKey));
            }

            _activityLog.AppendLine();
        }

        protected override void DoPlay()
        {
            var activeApp = _textFieldMonitor.GetActiveApp();
            var keyPressDelay = AppSettings.Get(SettingKeys.CommandKeyPressDelay, 30);

            // Without an active application there is nothing to send keys to, so the step throws
            // and the sequence reports the failure.
            if (activeApp == null)
            {
                throw new System.InvalidOperationException("Target window is null");
            }

            _log.Info($"keys='{_keyboard.GetKeysString(_pressKeysAction.Keys, SendKeyOptions.None, 1)}' delay={keyPressDelay}ms");

            activeApp.SendFdKeys(_pressKeysAction.Keys, keyPressDelay);
            // The fixed 50 ms sleep runs after the keys are sent and is noted in the activity log.
            if (activeApp.IsSpeechBox)
            {
                _activityLog.AppendLine(null, $"Additional wait of {50}ms due to speechbox.");
                Thread.Sleep(50);
            }

            _activityLog.AppendLine("ActivityLog.Log.CompleteHeader");
            _activityLog.AppendLine();
        }
    }
}
