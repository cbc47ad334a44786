/*
 * Registers a voice-activated window's commands with a field manager and keeps them in step with
 * the native window's key status: commands are added up front, cleared and re-added whenever the
 * window becomes key, removed when it resigns key, and the manager is disposed when the page
 * disappears.
 */
using System.Reflection;
using ApplicationControl.Core.Recording;
using AppKit;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI;
using log4net;
using Xamarin.Forms;

namespace SelsaLia.macOS.UI.NativeWindow
{
    public class FluencyFieldManager
    {
        private static ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void AutoConfigure(IVoiceActivated voiceActivatedWindow, IRecordingControl recordingControl, DictationResultManager dictationResultManager, ContentPage page, NSWindow window)
        {
            var fieldManager = voiceActivatedWindow.GetFieldManagerGeneric(recordingControl, dictationResultManager);

            var voiceCommands = voiceActivatedWindow.VoiceCommands;

            voiceCommands.ForEach(c => fieldManager.Add(c));

            window.DidBecomeKey += (s, a) =>
            {
                _log.Info("Fluency Field Manager - Window Focused");
                // Clearing first keeps commands from being registered twice when focus returns to
                // a window that still holds them.
                fieldManager.RemoveAll(true);
                voiceCommands.ForEach(c => fieldManager.Add(c));
            };

            window.DidResignKey += (s, a) =>
            {
                _log.Info("Fluency Field Manager - Window Unfocused");
                fieldManager.RemoveAll(false);
            };

            page.Disappearing += (s, a) =>
            {
                _log.Info("Fluency Field Manager - Window Disappearing");
                fieldManager.Dispose();
            };
        }
    }
}
