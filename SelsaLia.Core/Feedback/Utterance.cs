using Interop.AnyModalCaptureCLR;

namespace SelsaLia.Core.Feedback
{
    /// <summary>
    /// One recognized utterance offered for feedback: the text that was written and the audio it
    /// was recognized from.
    /// </summary>
    public class Utterance
    {
        private readonly ISampleStream _audio;

        public Utterance(string text, ISampleStream audio)
        {
            Text = text;
            _audio = audio;
        }

        public string Text { get; }

        /// <summary>
        /// Plays the utterance's audio through audioEventSource; with no source or no audio nothing
        /// is played.
        /// </summary>
        public void PlaybackAudio(IAudioEventSource audioEventSource)
        {
            if (audioEventSource == null || _audio == null)
            {
                return;
            }

            audioEventSource.stopPlayback();
            audioEventSource.startPlayback(_audio);
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
