/*
 * Declares a conversation over several IConversationDevice objects. It is started and ended,
 * recording is started and stopped, and two events report changes in connection and recording
 * state, which isRecording and conversationConnectionState also expose.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("FB295A86-FB6D-4168-9C93-C57E1C404121")]
    public interface IConversation : IRefObject, IDisposable
    {
        IConversationDevice[] conversationDevices { get; }
        string instanceName { get; }
        bool isRecording { get; }
        ConversationConnectionState conversationConnectionState { get; }
        event ConversationConnectionStateChangedEventHandler connectionStateChanged;
        event ConversationRecordingStateChangedEventHandler recordingStateChanged;
        void startConversation();
        void endConversation();
        void startRecording();
        void stopRecording();
    }
}
