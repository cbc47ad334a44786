/*
 * Delegates, source and device enums, and requestor interfaces for asking that a macro or a single
 * macro action be run; a requestor raises ExecuteMacro or ExecuteAction and its subscriber does
 * the work.
 */
using ApplicationControl.Core.Speechbox;
using ApplicationInterfaceLib.Core;
using ApplicationInterfaceLib.Core.DataSets;
using ApplicationInterfaceLib.Core.Macros;
using DesktopDictation.DictationTarget;
using FDScriptingContract.Interactions;
using System.Collections.Generic;
using System.Runtime;

namespace ApplicationControl.Core.Macros
{
    /// <summary>
    /// With several ExecuteMacro subscribers, the raiser gets only the last handler's bool.
    /// </summary>
    public delegate bool ExecuteMacroHandler(MacroExecutionDetails macroExecutionDetails, Dictionary<string, string> variables);
    public delegate void ExecuteActionHandler(IMacroAction macroAction, Dictionary<string, string> variables, List<DataSet> dataSets);

    public delegate void ShowMouseGridArgs(MouseGridState state, int gridState);
    public delegate void ShowSpeechBoxArgs(SpeechboxDisplayMode mode);
    public delegate void ShowCorrectionDialogArgs(IApplicationTextField activeApp, IAppWindow targetAppWin);

    /// <summary>
    /// ExecuteOnRemote equals RemoteApp, so both compare equal and cannot be separate case labels
    /// in one switch.
    /// </summary>
    public enum MacroExecutionSource
    {
        ActionBuiltIn,
        AssistantNote,
        ButtonMapping,
        CAPD,
        CommandSearch,
        FluencyAssistant,
        RemoteApp,
        RemotePress,
        Script,
        VoiceCommand,
        Voice,
        UiMacroList,
        // A command sent from the remote session's side.
        ExecuteOnRemote = RemoteApp
    }

    /// <summary>
    /// MmhPhone equals Mobile; the other members take positional values, so inserting one mid-list
    /// renumbers those after it.
    /// </summary>
    public enum MacroDeviceType
    {
        Unknown,
        Microphone,
        FootPedal,
        HandControl,
        Mobile,
        Ambient,
        Keyboard,
        Voice,
        Programmatic, //Command triggered programmatically - not user/device triggered event.  
                     // For example:  applying custom or user-specific auto-format commands after a recognition result. 
        LostFocusMacro,
        // The mobile microphone (phone) of a remote session.
        MmhPhone = Mobile
    }

    public interface IMacroExecutionRequestor
    {
        event ExecuteMacroHandler ExecuteMacro;
    }

    public interface IActionExecutionRequestor
    {
        event ExecuteActionHandler ExecuteAction;
    }
}
