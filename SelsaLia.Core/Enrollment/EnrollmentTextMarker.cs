using System;
using System.Text.RegularExpressions;

namespace SelsaLia.Core.Enrollment
{
    /// <summary>
    /// Tracks which characters of an enrollment (training) text the recognizer has heard read:
    /// final results mark their character range for good; partial results are only located in the
    /// text after the last final one.
    /// </summary>
    public class EnrollmentTextMarker
    {
        private readonly string _text;
        private readonly bool[] _marked;
        private int _lastFinalEnd;

        public EnrollmentTextMarker(string text)
        {
            _text = text ?? string.Empty;
            _marked = new bool[_text.Length];
        }

        public string getText()
        {
            return _text;
        }

        /// <summary>
        /// Marks the characters from rangeStart up to rangeEnd (exclusive) and gives the stretch from
        /// the first to the last character that was not marked before; null when the range is
        /// empty, outside the text, or was all marked already.
        /// </summary>
        public MarkedTextRange markTextRangeForFinalResult(int rangeStart, int rangeEnd)
        {
            int start = Math.Max(rangeStart, 0);
            int end = Math.Min(rangeEnd, _text.Length);
            if (rangeStart < 0 || end <= start)
            {
                return null;
            }
            _lastFinalEnd = Math.Max(_lastFinalEnd, end);

            int first = start;
            while (first < end && _marked[first])
            {
                first++;
            }
            int last = end;
            while (last > first && _marked[last - 1])
            {
                last--;
            }
            if (first == last)
            {
                return null;
            }

            for (int i = first; i < last; i++)
            {
                _marked[i] = true;
            }
            return new MarkedTextRange(first, last - first);
        }

        /// <summary>
        /// Where the partial text is found (ignoring case) after the last finally marked range;
        /// null when it is not there. Nothing is marked.
        /// </summary>
        public MarkedTextRange markTextSubstringForPartialResult(string text)
        {
            string partial = text?.Trim();
            if (string.IsNullOrEmpty(partial))
            {
                return null;
            }
            int index = _text.IndexOf(partial, _lastFinalEnd, StringComparison.OrdinalIgnoreCase);
            return index < 0 ? null : new MarkedTextRange(index, partial.Length);
        }

        /// <summary>
        /// The most words in a row, in text order, whose characters are all marked.
        /// </summary>
        public int GetLongestConsecutiveRecognizedWordN()
        {
            int longest = 0;
            int run = 0;
            foreach (Match word in Regex.Matches(_text, @"\S+"))
            {
                bool recognized = true;
                for (int i = word.Index; i < word.Index + word.Length && recognized; i++)
                {
                    recognized = _marked[i];
                }
                run = recognized ? run + 1 : 0;
                longest = Math.Max(longest, run);
            }
            return longest;
        }
    }
}
