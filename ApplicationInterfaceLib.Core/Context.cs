/*
 * Describes the text around the caret: the text left and right of it, the selection, and
 * optionally the whole text. Setters store null as empty, and HasChanged compares this context
 * against an older one.
 */
namespace ApplicationInterfaceLib.Core
{
    public class Context
    {
        private string _left = string.Empty;
        private string _right = string.Empty;
        /// <summary>
        /// Starts null, and the setter turns null into empty, so any assignment makes
        /// IsAllTextSupported true.
        /// </summary>
        private string _allText; //null if all text is not supported
        private string _selected = string.Empty;
        private string _selectable = string.Empty;

        public string Left
        {
            get { return _left; }
            set { _left = value ?? string.Empty; }
        }

        public string Right
        {
            get { return _right; }
            set { _right = value ?? string.Empty; }
        }

        public string Selected
        {
            get { return _selected; }
            set { _selected = value ?? string.Empty; }
        }

        public string Selectable
        {
            get { return _selectable; }
            set { _selectable = value ?? string.Empty; }
        }

        public string AllText
        {
            get { return _allText; }
            set { _allText = value ?? string.Empty; }
        }

        public bool IsAllTextSupported
        {
            get { return _allText != null; }
        }

        public bool HasChanged(Context oldContext, bool requireExactMatch = false)
        {
            // A null old context counts as changed; Left and Right of a Context are never null
            // because their setters replace null with empty.
            return (oldContext == null) || HasChanged(oldContext.Left, oldContext.Right, requireExactMatch) ||
                   Selected != oldContext.Selected;
        }

        public bool HasChanged(string oldLeft, string oldRight, bool requireExactMatch)
        {
            if (requireExactMatch)
            {
                if (oldLeft != Left || oldRight != Right) return true;
            }

            // Needed because EndsWith("") and StartsWith("") are always true, so text appearing
            // where there was none would otherwise pass the checks below.
            if (oldLeft == string.Empty && Left != string.Empty) return true;
            if (oldRight == string.Empty && Right != string.Empty) return true;

            // Left may grow at its start and Right at its end without counting as a change: old
            // Left "ab" with new Left "xab" passes, but new Left "b" does not.
            if (!Left.EndsWith(oldLeft)) return true;
            if (!Right.StartsWith(oldRight)) return true;
            return false;
        }

        public override string ToString()
        {
            return "Left='" + TextUtil.EscapeCRLF(Left) +
                   "' Selected='" + TextUtil.EscapeCRLF(Selected) +
                   "' Right='" + TextUtil.EscapeCRLF(Right) +
                   "' Selectable='" + TextUtil.EscapeCRLF(Selectable) + "'";
        }
    }
}
