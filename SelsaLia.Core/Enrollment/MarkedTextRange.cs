namespace SelsaLia.Core.Enrollment
{
    /// <summary>
    /// A stretch of the enrollment text: where it starts and how many characters it has.
    /// </summary>
    public class MarkedTextRange
    {
        public MarkedTextRange(int startIndex, int length)
        {
            this.startIndex = startIndex;
            this.length = length;
        }

        public int startIndex { get; }

        public int length { get; }
    }
}
