/*
 * Immutable event-argument types for connection, recording, stream, alert and audio-level
 * notifications; each constructor stores its arguments in get-only properties, so every handler
 * sees the values exactly as the raiser passed them and none can change them.
 */
namespace Interop.AnyModalCaptureCLR;

public class ConversationConnectionStateChangedEventArgs {
  /// <summary>
  /// Both the previous and the new state are kept so a handler can react to the transition itself,
  /// not just the end state; the message parameter ends up in errorMessage.
  /// </summary>
  public ConversationConnectionStateChangedEventArgs(ConversationConnectionState oldState, ConversationConnectionState newState, ConversationErrorType errorType, string message) {
    this.oldState = oldState;
    this.newState = newState;
    this.errorType = errorType;
    this.errorMessage = message;
  }
  public ConversationConnectionState oldState { get; }
  public ConversationConnectionState newState { get; }
  public ConversationErrorType errorType { get; }
  public string errorMessage { get; }
}
public class ConversationRecordingStateChangedEventArgs {
  public ConversationRecordingStateChangedEventArgs(RecordingState recordingState) {
    this.recordingState = recordingState;
  }
  public RecordingState recordingState { get; }
}

public class ConversationDeviceConnectionStateChangedEventArgs {
  public ConversationDeviceConnectionStateChangedEventArgs(ConversationConnectionState oldState, ConversationConnectionState newState, ConversationErrorType errorType, string errorMessage) {
    this.oldState = oldState;
    this.newState = newState;
    this.errorType = errorType;
    this.errorMessage = errorMessage;
  }
  public ConversationConnectionState oldState { get; }
  public ConversationConnectionState newState { get; }
  public ConversationErrorType errorType { get; }
  public string errorMessage { get; }
}

public class ConversationDeviceConversationStreamAvailableEventArgs {
  /// <summary>
  /// The stream reference is stored as given, with no null check.
  /// </summary>
  public ConversationDeviceConversationStreamAvailableEventArgs(IConversationStream stream) {
    this.conversationStream = stream;
  }
  public IConversationStream conversationStream { get; }
}
public class ConversationDeviceAudioAlertEventArgs {
  /// <summary>
  /// The alert value is kept as a raw int; no range or meaning is enforced here.
  /// </summary>
  public ConversationDeviceAudioAlertEventArgs(int alertValue) {
    this.alertValue = alertValue;
  }
  public int alertValue { get; }
}

public class ConversationDeviceRecordingStateChangedEventArgs {
  public ConversationDeviceRecordingStateChangedEventArgs(RecordingState recordingState) {
    this.recordingState = recordingState;
  }
  public RecordingState recordingState { get; }
}
public class ConversationDeviceAudioLevelEventArgs {
  /// <summary>
  /// The level is stored unchanged, without scaling or clamping.
  /// </summary>
  public ConversationDeviceAudioLevelEventArgs(float audioLevel) {
    this.audioLevel = audioLevel;
  }
  public float audioLevel { get; }
}
