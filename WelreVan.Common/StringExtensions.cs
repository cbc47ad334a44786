/*
 * Searches backward for a character strictly before the given index, returning -1 for a null or
 * empty string, an index of zero or less, or no match. Example: "a,b,c".PreviousIndex(',', 3)
 * gives 1.
 */
namespace WelreVan.Common
{
    public static class StringExtensions
    {

        public static int PreviousIndex(this string str, char c, int index)
        {
            if (string.IsNullOrEmpty(str))
            {
                return -1;
            }

            if (index <= 0)
            {
                return -1;
            }

            for (var i = index - 1; i >= 0; i--)
            {
                if (str[i] == c)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
