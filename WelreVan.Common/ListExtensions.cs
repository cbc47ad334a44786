/*
 * Treats a null sequence and a sequence with no elements alike as empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace WelreVan.Common
{
    public static class ListExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
        {
            return enumerable == null || !enumerable.Any();
        }
    }
}
