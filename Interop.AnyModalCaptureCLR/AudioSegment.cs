namespace Interop.AnyModalCaptureCLR
{
    /// <summary>
    /// Audio handed to the recognizer in one piece.
    /// </summary>
    public static class AudioSegment
    {
        /// <summary>
        /// Encodings submitEncodedAudio accepts; the values are those of ConversationEncodedAudioFormat.
        /// </summary>
        public enum EncodedAudioFormat
        {
            ENCODEDAUDIOFORMAT_INVALID = -1,
            ENCODEDAUDIOFORMAT_OGG_OPUS = 2,
        }
    }
}
