/*
 * Input to createConversation: a single ConversationEncodedAudioFormat and an array of
 * IConversationDeviceRequest.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("E4BE6A18-302E-4157-A8FB-4EF1133E360C")]
    public interface IConversationRequest : IRefObject, IDisposable
    {
        ConversationEncodedAudioFormat encodingFormat { get; }
        IConversationDeviceRequest[] deviceRequests { get; }
    }
}
