// Stand-in for the speech engine's read-along recognition, which the tree does not hold: the text of
// a read-along field (Recognizer.cs, addReadAlongField) as its words, each with its place in the
// text, and how far it has been read. Words are compared without case and without the punctuation
// around them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Interop.AnyModalCaptureCLR
{
    internal sealed class ReadAlongText
    {
        private readonly List<(string Word, int Start, int End)> _words;
        // The first word not yet read.
        private int _next;

        internal ReadAlongText(string text)
        {
            Text = text ?? string.Empty;
            _words = Regex.Matches(Text, @"\S+")
                .Select(m => (Normalize(m.Value), m.Index, m.Index + m.Length))
                .Where(w => w.Item1.Length > 0)
                .ToList();
        }

        internal string Text { get; }

        /// <summary>
        /// The word, or words, lower case and without the punctuation and spaces around them.
        /// </summary>
        internal static string Normalize(string text)
        {
            return (text ?? string.Empty).Trim().Trim(PunctuationAround).Trim().ToLowerInvariant();
        }

        private static readonly char[] PunctuationAround = ".,;:!?\"'()[]{}".ToCharArray();

        /// <summary>
        /// Where the spoken words stand in the text as words in a row: looked for from the first
        /// word not yet read to the end, then from the start. Start and end are character offsets
        /// (end exclusive).
        /// </summary>
        internal bool Find(string[] spoken, out int start, out int end)
        {
            start = end = -1;
            string[] said = spoken.Select(Normalize).Where(w => w.Length > 0).ToArray();
            if (said.Length == 0)
            {
                return false;
            }
            IEnumerable<int> from = Enumerable.Range(_next, Math.Max(0, _words.Count - _next)).Concat(Enumerable.Range(0, Math.Min(_next, _words.Count)));
            foreach (int first in from)
            {
                if (first + said.Length <= _words.Count && said.Select((w, i) => _words[first + i].Word == w).All(same => same))
                {
                    start = _words[first].Start;
                    end = _words[first + said.Length - 1].End;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The text up to this character offset counts as read.
        /// </summary>
        internal void MarkRead(int end)
        {
            _next = _words.FindIndex(w => w.Start >= end);
            if (_next < 0)
            {
                _next = _words.Count;
            }
        }
    }
}
