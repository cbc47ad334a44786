/*
 * Extends the shared client built-in command executor for macOS. It adds two transcription events
 * with protected raisers, claims no macOS-specific commands, and runs built-in commands requested
 * through RemoteAppManager with execution details that mark them as coming from a remote device.
 */
using SelsaLia.Core.BuiltInCommands;
using ApplicationControl.Core.Recording;
using SelsaLia.Core.ScreenScraper;
using ApplicationControl.Core.DictationHistory;
using ApplicationControl.Core.DictationTarget;
using DesktopDictation.DictationTarget;
using SelsaLia.Core.DictationTarget;
using ApplicationControl.Core.Remote;
using RemoteClient;
using System;
using ApplicationControl.Core.Macros;

namespace SelsaLia.macOS.Lib
{
    public class Mac_ClientBuiltInCommandExecutor : Client_BuiltInCommandExecutor
    {
        public event EventHandler ShowSendToTranscription;
        public event EventHandler ShowRecordForTranscription;
        
        protected void RaiseShowSendToTranscription()
        {
            ShowSendToTranscription?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseShowRecordForTranscription()
        {
            ShowRecordForTranscription?.Invoke(this, EventArgs.Empty);
        }
        public Mac_ClientBuiltInCommandExecutor(
            IRecordingControl recordingControl,
            IApplicationTextFieldMonitor textFieldMonitor,
            TextEditorScreenScraper screenScraper,
            HistoryStore history,
            FieldExecutorTextField fieldExecutorTextField,
            FieldExecutorAME fieldExecutorAme,
            RemoteAppManager remoteAppManager,
            FieldManagers fieldManagers)
            : base(recordingControl, textFieldMonitor, history, screenScraper, fieldExecutorTextField, fieldExecutorAme, fieldManagers)
        {
            // Every ExecuteBuiltInCommand from remoteAppManager runs through Execute for as long
            // as that manager keeps this handler.
            remoteAppManager.ExecuteBuiltInCommand += RemoteAppManager_ExecuteBuiltInCommand;
        }

        protected override FieldExecutionResult ExecutePlatformSpecific(
            ApplicationControl.Core.ButtonMapping.Actions.MapActionBuiltInCommand builtInCommand)
        {
            // Every command is reported as unhandled here, so none gets macOS-only handling.
            return FieldExecutionResult.Unhandled;
        }

        private void RemoteAppManager_ExecuteBuiltInCommand(object sender, ExecuteBuiltInCommandArgs args)
        {
            // The source is ExecuteOnRemote, the device type is MmhPhone, and LogToRal is turned
            // off for these runs.
            MacroExecutionDetails mExecDetails = new MacroExecutionDetails(
                                                    args.CommandId,
                                                    CommandType.Builtin,
                                                    MacroExecutionSource.ExecuteOnRemote,
                                                    MacroDeviceType.MmhPhone)
            {
                LogToRal = false
            };
            // The remote command id and parameter are rebuilt into a MapActionBuiltInCommand so
            // they take the same Execute path as local commands.
            Execute(new ApplicationControl.Core.ButtonMapping.Actions.MapActionBuiltInCommand(args.CommandId, args.CommandParameter), mExecDetails);
        }
    }
}
