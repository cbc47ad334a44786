/*
 * Runs a macro action via Play, supports Cancel and Completed, and flags whether it needs the main
 * thread.
 */
using DesktopDictation.DictationTarget;
using System;

namespace ApplicationControl.Core.Macros
{
    public interface IMacroActionExecutor
    {
        event EventHandler Completed;
        string DictatedText { get; set; }
        bool MustRunOnMainThread { get; }

        void Play(IApplicationTextFieldMonitor applicationTextFieldMonitor);
        void Cancel();
    }
}
