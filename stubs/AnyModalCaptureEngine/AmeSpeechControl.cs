// Stand-in for the speech engine's speech control for editors that speak its editor protocol (AME),
// which the tree names through Interop.AnyModalCaptureCLR's interface and does not hold. No such editor runs beside
// the stand-in, so none is ever connected: a command sent to the editor is refused as the engine
// refuses it without one. What nothing in the program calls reports that the engine is not available.
using System;

namespace Interop.AnyModalCaptureCLR
{
    public class AmeSpeechControl : IAmeSpeechControl
    {
        public void execCommand(string arg1)
        {
            throw NoEditor(arg1);
        }

        public void execCommand2(string arg1, int arg2)
        {
            throw NoEditor(arg1);
        }

        private static AmccException NoEditor(string command)
        {
            return new AmccException($"No editor is connected to run {command}.");
        }

        public event CommandExecutedEventHandler commandExecuted;
        public event CommandFailedEventHandler commandFailed;
        public event PerformCorrectionEventHandler performCorrection;
        public event AmeSpeechControlConnectionStateChangedEventHandler ameSpeechControlConnectionStateChanged;

        public bool allCapsOnToCapslockKeyState { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public bool audioReplacementEnabled { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public bool caretBrowsingEnabled { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public float commandConfidenceThreshold { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public bool commandsEnabled { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public bool correctionCommandsEnabled { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public bool dictationEnabled { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public bool disableAlternativeMethodForStructureListCreation { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public bool formFillingFieldsEnabled { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public bool formFillingFieldToolTipEnabled { set => throw EngineStandIn.Unavailable(); }
        public int maxAsyncResults { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public bool sqrListItemCreationEnabled { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public object onCommandExecuted { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public object onCommandFailed { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public object onPerformCorrection { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public object onAmeSpeechControlConnectionStateChanged { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public void connect(IAsyncRecognizer arg1, object arg2) => throw EngineStandIn.Unavailable();
        public void connect2(IAsyncRecognizer arg1, int arg2) => throw EngineStandIn.Unavailable();
        public void disconnect() => throw EngineStandIn.Unavailable();
        public void finalizeDocument() => throw EngineStandIn.Unavailable();
        public string getProperty(string arg1) => throw EngineStandIn.Unavailable();
        public void initializeDocument(string arg1) => throw EngineStandIn.Unavailable();
        public void insertDictatedTextWithTimestamps(IAsyncResult arg1, int arg2) => throw EngineStandIn.Unavailable();
        public void insertNormalWithTimestamps(string arg1, IAsyncResult arg2, int arg3) => throw EngineStandIn.Unavailable();
        public void setProperty(string arg1, string arg2) => throw EngineStandIn.Unavailable();
        public void updateCaretPositionAfter(IAsyncResult arg1) => throw EngineStandIn.Unavailable();
        public void saveCaretPositionAtTime(long time) => throw EngineStandIn.Unavailable();

        public IntPtr GetObjectPtr() => IntPtr.Zero;

        public void Dispose()
        {
        }
    }
}
