namespace ApplicationControl.Core.Recording
{
    /// <summary>
    /// The lower-case names may be used as text outside this code, so keep them as they are.
    /// </summary>
    public enum RecognizerState
    {
        idle,
        processing,
        disconnected,
        acquiringResources,
        acquiringResourcesFailed,
        noSession,
        noRecognizer,
        // The states the engine's recognizerStateChanged reports around an utterance (PronCollectorSpeechCmds).
        Stable,
        Settling,
        Processing = processing,
    }
}
