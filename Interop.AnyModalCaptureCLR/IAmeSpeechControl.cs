/*
 * Declares the COM-visible contract for a speech control that takes an IAsyncRecognizer through
 * connect or connect2 and receives IAsyncResult objects in its insert and caret methods. Its
 * settings are plain properties. Its work on a document runs through string-named calls such as
 * initializeDocument, execCommand and finalizeDocument. It reports back through four events, and
 * each event is paired with an on-prefixed object property that gives a second, object-typed hook
 * beside the delegate event.
 */
namespace Interop.AnyModalCaptureCLR;

/// <summary>
/// The Guid is this interface's COM identifier; changing it stops existing COM clients that request
/// the interface by that id from finding it.
/// </summary>
[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.Guid("AC298738-CB56-481A-9B69-C5E3ECE7AD3F")]
public interface IAmeSpeechControl : IRefObject, System.IDisposable
{
    bool allCapsOnToCapslockKeyState { get; set; }
    bool audioReplacementEnabled { get; set; }
    bool caretBrowsingEnabled { get; set; }
    float commandConfidenceThreshold { get; set; }
    bool commandsEnabled { get; set; }
    bool correctionCommandsEnabled { get; set; }
    bool dictationEnabled { get; set; }
    bool disableAlternativeMethodForStructureListCreation { get; set; }
    bool formFillingFieldsEnabled { get; set; }
    /// <summary>
    /// formFillingFieldToolTipEnabled has only a setter, so a caller that needs the current value
    /// must keep its own copy.
    /// </summary>
    bool formFillingFieldToolTipEnabled { set; }
    int maxAsyncResults { get; set; }
    bool sqrListItemCreationEnabled { get; set; }
    event Interop.AnyModalCaptureCLR.CommandExecutedEventHandler commandExecuted;
    object onCommandExecuted { get; set; }
    event Interop.AnyModalCaptureCLR.CommandFailedEventHandler commandFailed;
    object onCommandFailed { get; set; }
    event Interop.AnyModalCaptureCLR.PerformCorrectionEventHandler performCorrection;
    object onPerformCorrection { get; set; }
    /// <summary>
    /// connect and connect2 both take the recognizer first and differ only in the second argument,
    /// which is an object for connect and an int for connect2.
    /// </summary>
    void connect(Interop.AnyModalCaptureCLR.IAsyncRecognizer arg1, object arg2);
    void connect2(Interop.AnyModalCaptureCLR.IAsyncRecognizer arg1, int arg2);
    void disconnect();
    void execCommand(string arg1);
    void execCommand2(string arg1, int arg2);
    void finalizeDocument();
    string getProperty(string arg1);
    void initializeDocument(string arg1);
    /// <summary>
    /// insertDictatedTextWithTimestamps takes a result and an int, while insertNormalWithTimestamps
    /// takes an extra leading string before the same result-and-int pair.
    /// </summary>
    void insertDictatedTextWithTimestamps(Interop.AnyModalCaptureCLR.IAsyncResult arg1, int arg2);
    void insertNormalWithTimestamps(string arg1, Interop.AnyModalCaptureCLR.IAsyncResult arg2, int arg3);
    void setProperty(string arg1, string arg2);
    void updateCaretPositionAfter(Interop.AnyModalCaptureCLR.IAsyncResult arg1);
    void saveCaretPositionAtTime(long time);
    event Interop.AnyModalCaptureCLR.AmeSpeechControlConnectionStateChangedEventHandler ameSpeechControlConnectionStateChanged;
    object onAmeSpeechControlConnectionStateChanged { get; set; }
}
