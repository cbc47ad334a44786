/*
 * Provides order-sensitive, null-aware equality checks for lists of strings, macro applications,
 * macro actions and FdKey values. The macro classes use these checks when they compare their
 * filters and action sequences. All four overloads follow the same steps: null handling, a
 * shortcut for the same list instance, a count check, then an element-by-element Equals at
 * matching indices. Because the checks run as extension methods, they also work when the receiving
 * list is null.
 */
using ApplicationInterfaceLib.Core.Macros;
using System.Collections.Generic;

namespace ApplicationInterfaceLib.Core.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Two null lists are equal, and a null list never equals a non-null one, even an empty
        /// one. Order matters, so ["a","b"] and ["b","a"] differ at index 0 and return false.
        /// String elements compare with ordinal, case-sensitive Equals.
        /// </summary>
        public static bool IsEqualTo(this List<string> firstList, List<string> secondList)
        {

            if (firstList == null)
            {
                return secondList == null;
            }

            if (secondList == null)
            {
                return false;
            }

            if (firstList == secondList)
            {
                return true;
            }

            if (firstList.Count != secondList.Count)
            {
                return false;
            }

            for (var i = 0; i < firstList.Count; i++)
            {
                if (!firstList[i].Equals(secondList[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// MacroApplication does not override Equals, so elements match only when both lists hold
        /// the very same instances at the same positions. Separately cloned applications with
        /// identical data compare unequal.
        /// </summary>
        public static bool IsEqualTo(this List<MacroApplication> firstList, List<MacroApplication> secondList)
        {

            if (firstList == null)
            {
                return secondList == null;
            }

            if (secondList == null)
            {
                return false;
            }

            if (firstList == secondList)
            {
                return true;
            }

            if (firstList.Count != secondList.Count)
            {
                return false;
            }

            for (var i = 0; i < firstList.Count; i++)
            {
                if (!firstList[i].Equals(secondList[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Elements compare through the Equals(IMacroAction) overrides of the action types, so each
        /// action type decides for itself which of its properties count.
        /// </summary>
        public static bool IsEqualTo(this List<IMacroAction> firstList, List<IMacroAction> secondList)
        {

            if (firstList == null)
            {
                return secondList == null;
            }

            if (secondList == null)
            {
                return false;
            }

            if (firstList == secondList)
            {
                return true;
            }

            if (firstList.Count != secondList.Count)
            {
                return false;
            }

            for (var i = 0; i < firstList.Count; i++)
            {
                if (!firstList[i].Equals(secondList[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsEqualTo(this List<FdKey> firstList, List<FdKey> secondList)
        {

            if (firstList == null)
            {
                return secondList == null;
            }

            if (secondList == null)
            {
                return false;
            }

            if (firstList == secondList)
            {
                return true;
            }

            if (firstList.Count != secondList.Count)
            {
                return false;
            }

            for (var i = 0; i < firstList.Count; i++)
            {
                if (!firstList[i].Equals(secondList[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
