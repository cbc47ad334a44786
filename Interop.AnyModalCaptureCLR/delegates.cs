/*
 * Defines the callback signatures for events raised by the recognizer, audio producer and
 * consumer, action and server connection interfaces. Every delegate returns void and takes the
 * raising object as its first argument, followed by its payload. For most producer and consumer
 * events, that payload is a single JSON string. ComVisible(false) keeps these delegate types out
 * of what COM clients see.
 */
namespace Interop.AnyModalCaptureCLR
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Differs from SpeechDetectedEventHandler only by the extra stream start time argument.
    /// </summary>
    [ComVisible(false), Serializable()]
    public delegate void SpeechDetected2EventHandler(IAsyncRecognizer source, long streamStartTime);

    [ComVisible(false), Serializable()]
    public delegate void SpeechDetectedEventHandler(IAsyncRecognizer source);

    [ComVisible(false), Serializable()]
    public delegate void StartRecordingRequestNotificationEventHandler(IAudioProducer source, String json);

    [ComVisible(false), Serializable()]
    public delegate void StateChangedEventHandler(IAction source);

    [ComVisible(false), Serializable()]
    public delegate void StopRecordingRequestNotificationEventHandler(IAudioProducer source, String json);

    [ComVisible(false), Serializable()]
    public delegate void TagAudioAsForegroundSpeechRequestNotificationEventHandler(IAudioProducer source, String json);

    [ComVisible(false), Serializable()]
    public delegate void UaaTokensUpdatedEventHandler(IServerConnection source, String accessToken, String refreshToken);

    [ComVisible(false), Serializable()]
    public delegate void UnregisterAudioConsumerEventHandler(IAudioProducer source, String json);

    [ComVisible(false), Serializable()]
    public delegate void UnregisterAudioProducerEventHandler(IAudioConsumer source, String json);

    [ComVisible(false), Serializable()]
    public delegate void UpdateRecognizerInfoEventHandler(IAudioProducer source, String json);

    /// <summary>
    /// The new state comes before the old one, so handlers must not swap them.
    /// </summary>
    [ComVisible(false), Serializable()]
    public delegate void VadLoadStateChangedEventHandler(IAsyncRecognizer source, System.Int32 newState, System.Int32 oldState);

    [ComVisible(false), Serializable()]
    public delegate void WakeWordVadLoadErrorEventHandler(IAudioProducer source, String json);

    /// <summary>
    /// Unlike WakeWordVadLoadErrorEventHandler, this is raised by a consumer and passes a message
    /// rather than JSON.
    /// </summary>
    [ComVisible(false), Serializable()]
    public delegate void WakeWordVadLoadErrorHandler(IAudioConsumer source, String message);

    [ComVisible(false), Serializable()]
    public delegate void ZeroSpeedVsAccuracyEventHandler(IAsyncRecognizer source, bool isZero);
}
