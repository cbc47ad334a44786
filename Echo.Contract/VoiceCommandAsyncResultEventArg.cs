using System;

namespace Echo.Contract
{
    /// <summary>
    /// Carries the result of a voice command that matched one of the registered grammars.
    /// </summary>
    public class VoiceCommandAsyncResultEventArg : EventArgs
    {
        public VoiceCommandAsyncResultEventArg(VoiceCommandAsyncResult result)
        {
            Result = result;
        }

        public VoiceCommandAsyncResult Result { get; }
    }
}
