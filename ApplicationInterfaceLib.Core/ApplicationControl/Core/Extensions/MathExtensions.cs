/*
 * Tolerance comparisons for doubles and floats, where the sign of the tolerance is ignored.
 */
using System;

namespace ApplicationControl.Core.Extensions
{
    /// <summary>
    /// helper extension methods to improve code readability
    /// </summary>
    public static class MathExtensions
    {
        /// <summary>
        /// True only when leftSide exceeds rightSide by more than |delta|; for example 5.0 against
        /// 4.9 with delta 0.05 gives 0.1 &gt; 0.05, so true.
        /// </summary>
        public static bool AboutGreaterThan(this double leftSide, double rightSide, double delta)
        {
            return ((leftSide - rightSide) > Math.Abs(delta));
        }

        public static bool IsAboutEqualTo(this float leftSide, float rightSide, float delta)
        {
            return Math.Abs(leftSide - rightSide) <= Math.Abs(delta);
        }
    }
}
