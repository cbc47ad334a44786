/*
 * String helpers: a test for words of letters or digits separated by single spaces, and
 * capitalizing the first character.
 */
using System;
using System.Linq;

namespace ApplicationControl.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Digits are accepted alongside letters: "abc 12" is true, while "a  b", " a", "a-b", null
        /// and whitespace-only strings are false.
        /// </summary>
        public static bool LettersAndSpacesOnly(this string str)
        {
            if (str == null || str.Trim().Equals(String.Empty)) return false;
            
            if (str.StartsWith(" ") || str.EndsWith(" ")) return false; //no leading or trailing spaces

            if (str.Contains("  ")) return false; //no consecutive spaces

            foreach (char ch in str.ToCharArray())
            {
                if (!char.IsLetterOrDigit(ch) && !ch.Equals(' '))
                {
                    return false;
                }
            }
            return true;
        }

        public static string FirstCharToUpper(this string str)
        {
            if (string.IsNullOrEmpty(str))
                return str;
            // ToUpper uses the current culture.
            return str.Length > 1 ? char.ToUpper(str[0]) + str.Substring(1) : str.ToUpper();
        }
    }
}
