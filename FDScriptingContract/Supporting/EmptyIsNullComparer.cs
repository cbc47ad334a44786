/*
 * Compares strings ordinally but treats null and empty as equal: null against "" gives true, and
 * "" against "a" gives false.
 */
namespace FDScriptingContract.Supporting
{
    public static class EmptyIsNullComparer
    {
        public static bool AreEquivalent(string a, string b)
        {
            if (string.IsNullOrEmpty(a))
            {
                return string.IsNullOrEmpty(b);
            }

            return a == b;
        }
    }
}
