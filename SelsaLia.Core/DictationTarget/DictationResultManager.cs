using System;
using ApplicationControl.Core.Recording;

namespace SelsaLia.Core.DictationTarget
{
    /// <summary>
    /// Hands each finalized recognition result to whoever acts on it (field managers, spelling,
    /// audio trackers). The recording control, which knows the recording group in force when the
    /// audio began, builds the event args and passes them in.
    /// </summary>
    public class DictationResultManager
    {
        public event EventHandler<ResultFinalizedEventArgs> ResultFinalized;

        public void FireResultFinalized(ResultFinalizedEventArgs args)
        {
            ResultFinalized?.Invoke(this, args);
        }
    }
}
