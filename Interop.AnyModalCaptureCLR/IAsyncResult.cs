/*
 * Declares one recognition result: audio and result ids, session id, start time, its audio stream
 * and an array of IAsyncResultAlternative entries, with getBestResultAlternative returning a
 * single alternative.
 */
namespace Interop.AnyModalCaptureCLR;

[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.Guid("FEC3AE9A-D7C6-4460-927E-E25128B2D02D")]
public interface IAsyncResult : IRefObject, System.IDisposable
{
    int audioId { get; }
    int configurationId { get; set; }
    Interop.AnyModalCaptureCLR.IAsyncResultAlternative[] resultAlternatives { get; }
    Interop.AnyModalCaptureCLR.ISampleStream resultAudio { get; }
    int resultAudioLength { get; set; }
    int resultId { get; set; }
    string sessionId { get; set; }
    long startTime { get; set; }
    bool isPartialResult();
    Interop.AnyModalCaptureCLR.IAsyncResultAlternative getBestResultAlternative();
    Interop.AnyModalCaptureCLR.IAsyncResult scrubResult();
    Interop.AnyModalCaptureCLR.IAsyncResult shallowCopy();
    /// <summary>
    /// toString is lowercase, so in C# it is a separate interface member and not an override of
    /// Object.ToString.
    /// </summary>
    string toString();
}
