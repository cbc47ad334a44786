/*
 * Holds four edge lengths as doubles: left, top, right and bottom. One constructor sets all four
 * to a single value and the other sets each one separately. All four stay settable afterward.
 */
namespace ApplicationControl.Core.Scripts
{
    public class CustomThickness
    {
        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }

        public CustomThickness(double uniformLength)
        {
            Left = uniformLength;
            Top = uniformLength;
            Right = uniformLength;
            Bottom = uniformLength;
        }

        public CustomThickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }
}
