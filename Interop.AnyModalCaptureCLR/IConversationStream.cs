/*
 * Extends IInputStream with an encoding format, a uint frame rate and a long start time that
 * describe the bytes being read.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("5EBB2733-C144-4D3D-AB9B-78CE3ABBEB4C")]
    public interface IConversationStream : IInputStream, IRefObject, IDisposable
    {
        ConversationEncodedAudioFormat audioEncodingFormat { get; }
        uint audioFrameRate { get; }
        long startTime { get; }
    }
}
