using System;
using System.Collections.Generic;

namespace SelsaLia.Core.Dictionary
{
    /// <summary>
    /// Splits a pronunciation as DictionaryUtil.GenerateAutoPron writes it (syllables joined by "-",
    /// words by spaces) into the parts to show: the syllables in order, with "‰" between words.
    /// </summary>
    public static class PronPrettyPrinter
    {
        public const string WordBoundary = "‰";

        /// <summary>
        /// "hel-lo world" gives ["hel", "lo", "‰", "world"]; empty text gives [""].
        /// </summary>
        public static string[] PrettyPrint(string pron)
        {
            var parts = new List<string>();
            foreach (string word in (pron ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                if (parts.Count > 0)
                {
                    parts.Add(WordBoundary);
                }
                foreach (string syllable in word.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    parts.Add(syllable);
                }
            }
            if (parts.Count == 0)
            {
                parts.Add(string.Empty);
            }
            return parts.ToArray();
        }
    }
}
