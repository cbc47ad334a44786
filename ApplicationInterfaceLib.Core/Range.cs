namespace ApplicationInterfaceLib.Core
{
    public class Range
    {
        public int Start { get; }
        public int End { get; }
        public int Length => End - Start;

        /// <summary>
        /// Arguments may come in either order. They are swapped so Length is never negative, so (7,
        /// 3) gives Start 3, End 7, Length 4.
        /// </summary>
        public Range(int start, int end)
        {
            Start = start;
            End = end;

            if (Length >= 0)
                return;

            //instead of exception, ensure normal ordering where the smaller param is assigned to Start and the larger to End
            End = start;
            Start = end;
        }

        public override bool Equals(object obj)
        {
            var other = (Range) obj;
            return other?.Start == Start && other?.End == End;
        }

        public override int GetHashCode()
        {
            return (Start.GetHashCode()*End.GetHashCode());
        }
    }
}
