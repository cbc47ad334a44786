using System.Collections.Generic;
using System.Xml.Serialization;
using SelsaLia.Core.DictationHistory;

namespace ApplicationControl.Core.DictationHistory
{
    /// <summary>
    /// Captures a snapshot of the text of a target app
    /// Note: Ideally this should be a struct; however the desire is that a commit can be used later by platform calls. 
    /// Platform calls do not allow passing structs by reference
    /// </summary>
    public class Commit
    {
        private readonly bool _toSkip;
        private readonly string _skipReason;

        public string Text { get; }

        public Commit(string text)
        {
            // A null text is stored as empty, so Compare and GetHashCode never see null.
            Text = text ?? "";
            _toSkip = false;
        }

        public Commit(string text, string skipReason)
        {
            Text = text ?? "";
            // A skip commit still keeps the text, so later diffs have a baseline to compare
            // against.
            _toSkip = true;
            _skipReason = skipReason;
        }

        /// <summary>
        /// Compares 2 commits to determine their diff
        /// </summary>
        /// <param name="A">Prre - the previous commit</param>
        /// <param name="B">Post - the next commit</param>
        /// <param name="replaceAll">True means that all text prre will be considered replaced rather than being compared directly</param>
        /// <returns></returns>
        public static List<Diff> Compare(Commit A, Commit B, bool replaceAll)
        {
            diff_match_patch diffClass = new diff_match_patch();
            // In replace-all mode, the whole previous text counts as replaced rather than compared
            // part by part. Semantic cleanup then merges small diff pieces into larger ones.
            var diff = replaceAll ? diffClass.diff_replace_all(A.Text, B.Text) : diffClass.diff_main(A.Text, B.Text);
            diffClass.diff_cleanupSemantic(diff);
            return diff;
        }

        public bool IsSkipCommit() => _toSkip;

        public bool IsSkipCommit(out string reason)
        {
            reason = _skipReason;
            return _toSkip;
        }

        public override bool Equals(object obj)
        {
            if(obj == null)
            {
                return false;
            }
            // Equality depends only on the text's hash code. The skip flag and reason are ignored,
            // and two different texts with the same hash compare as equal.
            return obj.GetHashCode() == this.GetHashCode();
        }

        public override int GetHashCode()
        {
            return Text.GetHashCode();
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
