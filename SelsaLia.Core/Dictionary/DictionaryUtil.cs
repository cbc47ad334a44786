using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ResourceManagement;

namespace SelsaLia.Core.Dictionary
{
    /// <summary>
    /// Checks on a word being added to the dictionary, and the pronunciation made from its text.
    /// </summary>
    public static class DictionaryUtil
    {
        /// <summary>
        /// A word of the Other category is a single word.
        /// </summary>
        public const int MaxWordsForOtherCategory = 1;

        /// <summary>
        /// An entry of a specific category (names, medications, ...) may be a phrase of up to six
        /// words.
        /// </summary>
        public const int MaxWordsForSpecificCategory = 6;

        private const string Vowels = "aeiouy";

        public static bool HasValidNumberOfWordsForOtherCategory(string text)
        {
            return CountWords(text) <= MaxWordsForOtherCategory;
        }

        public static bool HasValidNumberOfWordsForSpecificCategory(string text)
        {
            return CountWords(text) <= MaxWordsForSpecificCategory;
        }

        /// <summary>
        /// True for text made of digits (and whitespace) only.
        /// </summary>
        public static bool AreOnlyNumbers(string text)
        {
            return !string.IsNullOrWhiteSpace(text) && text.All(c => char.IsDigit(c) || char.IsWhiteSpace(c));
        }

        /// <summary>
        /// The message to show when another dictionary word already has this text (compared without
        /// case); null when it is free or is the word's own original text.
        /// </summary>
        public static string IsWordTextADuplicate(string wordText, string originalWordText, Dictionary<string, DDUserWord> wordsInDictionary)
        {
            if (originalWordText != null && string.Equals(wordText, originalWordText.Trim(), StringComparison.InvariantCultureIgnoreCase))
            {
                return null;
            }
            if (wordsInDictionary != null && wordsInDictionary.ContainsKey(wordText.ToLowerInvariant()))
            {
                return Localization.Get("Dictionary.Edit.Error.Duplicate");
            }
            return null;
        }

        /// <summary>
        /// A pronunciation made from the text alone: its words in lower case, split into syllables
        /// (a syllable ends after its vowels, taking one of the consonants that follow when more
        /// than one follows), syllables joined by "-" and words by a space, e.g. "Hello world"
        /// gives "hel-lo world". PronPrettyPrinter reads this form.
        /// </summary>
        public static string GenerateAutoPron(string text)
        {
            var words = Words(text)
                .Select(w => new string(w.ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray()))
                .Where(w => w.Length > 0);
            return string.Join(" ", words.Select(w => string.Join("-", Syllables(w))));
        }

        private static int CountWords(string text)
        {
            return Words(text).Length;
        }

        private static string[] Words(string text)
        {
            return (text ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        }

        private static IEnumerable<string> Syllables(string word)
        {
            var syllable = new StringBuilder();
            int i = 0;
            while (i < word.Length)
            {
                // Leading consonants, then the vowel group.
                while (i < word.Length && !IsVowel(word[i]))
                {
                    syllable.Append(word[i++]);
                }
                while (i < word.Length && IsVowel(word[i]))
                {
                    syllable.Append(word[i++]);
                }

                int consonants = 0;
                while (i + consonants < word.Length && !IsVowel(word[i + consonants]))
                {
                    consonants++;
                }
                // At the end of the word the remaining consonants close this syllable; between
                // vowels, all but the last one do.
                int keep = i + consonants == word.Length ? consonants : Math.Max(consonants - 1, 0);
                syllable.Append(word, i, keep);
                i += keep;

                yield return syllable.ToString();
                syllable.Clear();
            }
        }

        private static bool IsVowel(char c)
        {
            return Vowels.IndexOf(c) >= 0;
        }
    }
}
