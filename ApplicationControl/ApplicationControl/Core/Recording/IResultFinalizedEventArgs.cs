/*
 * Read-only details of a finalized recognition result: recognizer, raw result, tokens, text,
 * target field, command, audio timing, confidence, and partial, endpoint or wake-word flags.
 */
using Interop.AnyModalCaptureCLR;
using ApplicationControl.Core.DictationTarget;
using System;

namespace ApplicationControl.Core.Recording
{
    public interface IResultFinalizedEventArgs
    {
        IAsyncRecognizer Recognizer { get; }
        RecordingGroup RecordingGroup { get; }
        /// <summary>
        /// global:: qualification keeps this from clashing with System.IAsyncResult, also in scope
        /// via using System.
        /// </summary>
        global::Interop.AnyModalCaptureCLR.IAsyncResult Result { get; }
        IAsyncResultAlternative PrimaryAlternative { get; }
        AsyncResultToken[] Tokens { get; }
        int ResultId { get; }
        bool IsPartialResult { get; }
        string DictationText { get; }
        string FieldId { get; }
        string FieldType { get; }
        ICommandResult Command { get; }
        string JsonDetail { get; }
        int AudioLength { get; }
        float Confidence { get; }
        int AudioId { get; }
        DateTime AudioStartTime { get; }
        long LastTokenEndTimeSinceEpoch { get; }
        bool IsEndpointDetected { get; }
        bool IsWakeWordDetected { get; }
    }
}
