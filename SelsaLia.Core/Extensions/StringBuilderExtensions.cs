using System.Text;

namespace SelsaLia.Core.Extensions
{
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Trims only space characters, not tabs or newlines, and changes the builder in place; it
        /// returns the same instance.
        /// </summary>
        public static StringBuilder Trim(StringBuilder sb)
        {
            if (sb.Length == 0) return sb;

            int indexA = 0;
            int indexB = sb.Length;
            while (indexA < indexB && sb[indexA] == ' ') indexA++; //trim from start
            if (indexA > 0)
            {
                sb.Remove(0, indexA); //delete from start
                // After removing the leading spaces the length is read again, so the end scan uses
                // the new bounds.
                indexB = sb.Length; //reset index instead of recalculating
            }

            // For "  ab " the start pass leaves "ab " with length 3; the end scan stops at index 1
            // and removes one character.
            indexA = indexB - 1;
            while (indexA > -1 && sb[indexA] == ' ') indexA--; //trim from end
            if (indexA < indexB - 1)
            {
                sb.Remove(indexA + 1, indexB - indexA - 1); //delete extra chars
            }

            return sb;
        }
    }
}
