using System.Collections.Generic;
using System.Linq;

namespace SelsaLia.Core.DictationHistory
{
    /// <summary>
    /// One step of a text diff.
    /// </summary>
    public class Diff
    {
        public Operation operation;
        public string text;

        public Diff(Operation operation, string text)
        {
            this.operation = operation;
            this.text = text;
        }
    }

    /// <summary>
    /// Text diffs for the dictation history, computed by the DiffMatchPatch package.
    /// </summary>
    public class diff_match_patch
    {
        private readonly DiffMatchPatch.diff_match_patch _dmp = new DiffMatchPatch.diff_match_patch();

        public List<Diff> diff_main(string text1, string text2)
        {
            return FromPackage(_dmp.diff_main(text1, text2));
        }

        /// <summary>
        /// The whole of text1 is deleted and the whole of text2 inserted.
        /// </summary>
        public List<Diff> diff_replace_all(string text1, string text2)
        {
            var diffs = new List<Diff>();
            if (!string.IsNullOrEmpty(text1))
            {
                diffs.Add(new Diff(Operation.DELETE, text1));
            }
            if (!string.IsNullOrEmpty(text2))
            {
                diffs.Add(new Diff(Operation.INSERT, text2));
            }
            return diffs;
        }

        public void diff_cleanupSemantic(List<Diff> diffs)
        {
            var packageDiffs = diffs.Select(d => new DiffMatchPatch.Diff((DiffMatchPatch.Operation)d.operation, d.text)).ToList();
            _dmp.diff_cleanupSemantic(packageDiffs);
            diffs.Clear();
            diffs.AddRange(FromPackage(packageDiffs));
        }

        private static List<Diff> FromPackage(List<DiffMatchPatch.Diff> diffs)
        {
            return diffs.Select(d => new Diff((Operation)d.operation, d.text)).ToList();
        }
    }
}
