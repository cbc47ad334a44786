/*
 * Describes one conversation device through read-only type, location, name, instance name, channel
 * and connection state.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("1A5AEEEF-685B-46B3-9939-96C1E9358B6C")]
    public interface IConversationDevice : IRefObject, IDisposable
    {
        ConversationDeviceType deviceType { get; }
        ConversationDeviceLocation deviceLocation { get; }
        string deviceName { get; }
        string instanceName { get; }
        ConversationConnectionState connectionState { get; }
        string channel { get; }
        /// <summary>
        /// The device has no methods, so these five events are its only way to push connection
        /// changes, available streams, alerts, recording changes and audio levels to callers.
        /// </summary>
        event ConversationDeviceConnectionStateChangedEventHandler connectionStateChanged;
        event ConversationDeviceConversationStreamAvailableEventHandler conversationStreamAvailable;
        event ConversationDeviceAudioAlertEventHandler audioAlert;
        event ConversationDeviceRecordingStateChangedEventHandler recordingStateChanged;
        event ConversationDeviceAudioLevelEventHandler audioLevel;
    }
}
