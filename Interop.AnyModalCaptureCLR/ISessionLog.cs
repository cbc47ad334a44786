/*
 * A session log hidden from COM: read-write session name and speaker id, audio length, first and
 * last audio ids, hasFirstAudioId and finalizeAudio.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(false)]
    public interface ISessionLog : IRefObject, IDisposable
    {
        string sessionName { get; set; }
        float audioLength { get; }
        int firstAudioId { get; }
        int lastAudioId { get; }
        string speakerId { get; set; }
        string toString();
        bool hasFirstAudioId();
        void finalizeAudio();
    }
}
