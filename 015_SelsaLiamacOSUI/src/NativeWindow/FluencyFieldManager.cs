/*
 * Keeps a window's voice commands registered in a field manager only while that window has
 * keyboard focus. Gaining focus queues a re-add on the UI thread, losing focus removes them, and
 * the page disappearing disposes the manager. All handlers share a captured generation counter and
 * disposed flag so that late or stale callbacks do nothing.
 */
using AppKit;
using ApplicationControl.Core;
using ApplicationControl.Core.Recording;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI;
using log4net;
using System;
using System.Reflection;
using Xamarin.Forms;

namespace SelsaLia.macOS.UI.NativeWindow
{
    public class FluencyFieldManager
    {
        private static ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        

        public static void AutoConfigure(IVoiceActivated voiceActivatedWindow, IRecordingControl recordingControl, DictationResultManager dictationResultManager, ContentPage page, NSWindow window)
        {
            var fieldManager = voiceActivatedWindow.GetFieldManagerGeneric(recordingControl, dictationResultManager);
            var commands = voiceActivatedWindow.VoiceCommands;
            // Each focus change or disappearance bumps this counter, and a queued re-add runs only
            // if the value is unchanged. For example, focus gained (1) then lost (2) before the
            // callback runs means it sees 1 != 2 and skips.
            var activationGeneration = 0;
            var disposed = false;

            Action addCommandsIfKey = delegate
            {
                if (disposed || window == null || !window.IsKeyWindow)
                {
                    return;
                }

                fieldManager.RemoveAll(true, false);
                commands.ForEach(c => fieldManager.Add(c));
            };

            window.DidBecomeKey += (s, a) =>
            {
                _log.Info("Fluency Field Manager - Window Focused");
                int generation = ++activationGeneration;

                UiThreadUtil.BeginInvoke(() =>
                {
                    if (disposed || generation != activationGeneration)
                    {
                        return;
                    }

                    addCommandsIfKey();
                });
            };

            window.DidResignKey += (s, a) =>
            {
                _log.Info("Fluency Field Manager - Window Unfocused");
                ++activationGeneration;

                if (disposed)
                {
                    return;
                }

                fieldManager.RemoveAll(false, true);
            };

            page.Disappearing += (s, a) =>
            {
                _log.Info("Fluency Field Manager - Window Disappearing");
                disposed = true;
                ++activationGeneration;
                fieldManager.Dispose();
            };

            // Covers a window that is already key at setup, since DidBecomeKey will not fire for
            // it then.
            addCommandsIfKey();
        }
    }
}
