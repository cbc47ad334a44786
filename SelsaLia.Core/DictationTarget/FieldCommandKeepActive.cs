using System;

namespace SelsaLia.Core.DictationTarget
{
    /// <summary>
    /// A voice command that stays registered when its window loses focus (RemoveAll with
    /// removeNonGenericCommands false keeps it), e.g. "transfer text" of the speech box, which
    /// must still work while the target application has focus.
    /// </summary>
    public class FieldCommandKeepActive : FieldCommand
    {
        public FieldCommandKeepActive(string pattern, Action<object> action, Func<object, bool> canExecute)
            : base(pattern, action, canExecute)
        {
        }
    }
}
