/*
 * Handles built-in commands fired by ButtonMappingExecutor on macOS; of these commands, it acts
 * only on TRANSFER_TEXT. That command takes the speech box text, optionally strips field markers
 * and replaces bullets, adjusts its boundaries for the target app, and then either sends it
 * through the API transfer or hands it to the target app and tells the audio tracker. The work is
 * marshalled to the UI thread because it reads focus state and view models and may show a dialog.
 */
using System;
using ApplicationControl.Core;
using ApplicationControl.Core.ButtonMapping.Actions;
using ApplicationControl.Core.NotificationDisplay;
using Autofac;
using DesktopDictation.Config;
using DesktopDictation.DictationTarget;
using SelsaLia.Core;
using SelsaLia.Core.ButtonMapping;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.ViewModel;
using SelsaLia.macOS.Lib.TextControls;


namespace SelsaLia.macOS.Lib
{
    public class MacButtonMappingExecutor
    {
        private readonly ButtonMappingExecutor buttonMappingExecutor;
        private readonly IApplicationTextFieldMonitor applicationTextFieldMonitor;
        private readonly AudioTrackerForEmr audioTrackerForEmr;
        private readonly Core.ScreenScraper.TextEditorScreenScraper screenScraper;
        private readonly Core.UI.WindowsDictationControl windowsDictationControl;

        public MacButtonMappingExecutor(
            ButtonMappingExecutor buttonMappingExecutor,
            IApplicationTextFieldMonitor applicationTextFieldMonitor,
            AudioTrackerForEmr audioTrackerForEmr,
            Core.UI.WindowsDictationControl windowsDictationControl,
            Core.ScreenScraper.TextEditorScreenScraper screenScraper)
        {
            this.buttonMappingExecutor = buttonMappingExecutor;
            this.applicationTextFieldMonitor = applicationTextFieldMonitor;
            this.audioTrackerForEmr = audioTrackerForEmr;
            this.screenScraper = screenScraper;
            this.windowsDictationControl = windowsDictationControl;
            // The subscription is made in the constructor, so each instance handles commands for
            // as long as the executor lives.
            this.buttonMappingExecutor.ExecuteBuiltInCommand += OnExecuteBuiltInCommand;
        }

        private void OnExecuteBuiltInCommand(MapActionBuiltInCommand action, bool isFromRemote)
        {
            // Matching is case-insensitive through ToUpper; a null CommandId matches no case and
            // is ignored.
            switch (action.CommandId?.ToUpper())
            {
                case "TRANSFER_TEXT":
                    UiThreadUtil.BeginInvokeIfRequired(new Action(() =>
                    {
                        IAppWindow foregroundAppWin = applicationTextFieldMonitor.FocusAppWin;
                        // Transferring into the speech box itself is refused with a localized
                        // dialog.
                        if (foregroundAppWin.IsSpeechBox())
                        {
                            Notification.ShowDialog(new DialogRequest(ResourceManagement.Localization.Get("Speechbox.Error.TransferTextSelf")));
                            return;
                        }

                        // When the speech box is the dictation target, the text goes to the app of
                        // the foreground window; otherwise it goes to the monitor's active app.
                        var activeApp = applicationTextFieldMonitor.DictationAppWin.IsSpeechBox() ?
                            applicationTextFieldMonitor.GetAppForWindow(foregroundAppWin) : applicationTextFieldMonitor.GetActiveApp();

                        if (activeApp.IsRemoteApp)
                        {
                            // For a remote app, the foreground window is saved as the remote
                            // correction app before the transfer.
                            applicationTextFieldMonitor.SaveRemoteCorrectionApp(foregroundAppWin);
                        }

                        var speechBox = AppContainer.Container.Resolve<SpeechBoxViewModel>();
                        // Field stripping is on unless the setting turns it off; with it off, the
                        // text is sent with its field markers.
                        string textToTransfer = AppSettings.Get(SettingKeys.RemoveAllFieldsFromTransferredText, true) ? RemoveAllFields(speechBox.SpeechBoxText) : speechBox.SpeechBoxText;
                        string bulletReplacementChar = AppSettings.Get(SettingKeys.ReplaceBulletChar, string.Empty);
                        if (!string.IsNullOrEmpty(bulletReplacementChar))
                        {
                            // An empty setting leaves "•" bullets as they are.
                            textToTransfer = textToTransfer.Replace("•", bulletReplacementChar);
                        }
                        new DictationTextProcessing(new ValidWordEvaluator())
                            .AdjustTextBoundaries(activeApp, ref textToTransfer);

                        // Attempt to transfer using API
                        if (windowsDictationControl.ApiTransferTextEnabled)
                        {
                            windowsDictationControl.ApiTransferText(textToTransfer);
                        }
                        else
                        {
                            // An IsAthena text field has its saved selection restored first, so
                            // the text lands where the selection was.
                            if (activeApp is ApplicationTextField activeTextField && activeTextField.IsAthena)
                                (activeTextField as ApplicationTextField).SetSavedSelection();

                            activeApp.TransferText(textToTransfer);

                            // The audio tracker is told only on this path, not after an API
                            // transfer.
                            audioTrackerForEmr.SpeechboxTextTransferred(
                                activeApp, TextTransferredMethod.ButtonMapperTransfer, true);
                        }
                    }));
                    break;
            }
        }	    

        /// <summary>
        /// Repeats until GetFirstField finds no field. Each pass removes the character at
        /// fieldStart and then, since that shifted the rest left by one, the character that stood
        /// at fieldEnd - 1.
        /// </summary>
        private string RemoveAllFields(string text)
        {
            string field;
            while (!string.IsNullOrEmpty(field = new DictationTextProcessing(new ValidWordEvaluator())
                .GetFirstField(text, out int fieldStart, out int fieldEnd)))
            {
                text = text.Remove(fieldStart, 1);
                text = text.Remove(fieldEnd - 2, 1);
            }

            return text;
        }

    }
}
