using System;
using System.Collections.Generic;
using System.Linq;
using SelsaLia.Core.Dictionary;
using Interop.AnyModalCaptureCLR;

namespace SelsaLia.Core.Correction
{
    /// <summary>
    /// After a correction, the words of the corrected text worth adding to the dictionary: those
    /// neither the dictionary nor the recognizer's vocabulary knows.
    /// </summary>
    public static class SuggestNewWords
    {
        /// <summary>
        /// How many vocabulary words starting with a word the recognizer is asked for, to find the
        /// word itself among them.
        /// </summary>
        private const int VocabularyLookupCount = 10;

        /// <summary>
        /// The words in text order, each once (compared without case), with surrounding
        /// punctuation taken off; numbers are left out. Without a recognizer only the dictionary is
        /// checked.
        /// </summary>
        public static IEnumerable<string> Suggest(string correctedText, IAsyncRecognizer recognizer, List<DDUserWord> dictionaryWords)
        {
            var known = new HashSet<string>((dictionaryWords ?? new List<DDUserWord>()).Select(w => w.WrittenForm).Where(w => w != null), StringComparer.InvariantCultureIgnoreCase);
            var seen = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

            foreach (string token in (correctedText ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                string word = token.Trim(token.Where(c => !char.IsLetterOrDigit(c)).Distinct().ToArray());
                if (word.Length == 0 || DictionaryUtil.AreOnlyNumbers(word) || known.Contains(word) || !seen.Add(word))
                {
                    continue;
                }
                if (recognizer != null && IsInVocabulary(recognizer, word))
                {
                    continue;
                }
                yield return word;
            }
        }

        private static bool IsInVocabulary(IAsyncRecognizer recognizer, string word)
        {
            IUserWord[] words = recognizer.getWordsByPrefix(word, VocabularyLookupCount) ?? new IUserWord[0];
            return words.Any(w => string.Equals(w.writtenForm, word, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
