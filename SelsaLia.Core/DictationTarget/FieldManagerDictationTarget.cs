using DesktopDictation.DictationTarget;

namespace SelsaLia.Core.DictationTarget
{
    /// <summary>
    /// The dictation target the user chose. A null window means dictation follows the focused
    /// window again.
    /// </summary>
    public class FieldManagerDictationTarget
    {
        public delegate void TargetSetHandler(IAppWindow targetWindow);

        /// <summary>
        /// Raised with each new target; listeners point the text field monitor at it.
        /// </summary>
        public event TargetSetHandler TargetSet;

        public void SetTarget(IAppWindow targetWindow)
        {
            TargetSet?.Invoke(targetWindow);
        }
    }
}
