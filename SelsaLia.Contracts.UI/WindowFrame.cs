namespace SelsaLia.Contracts.UI
{
    /// <summary>
    /// Geometry of a window or screen as its builder gives it.
    /// </summary>
    public class WindowFrame : IFrame
    {
        public double Top { get; set; }
        public double Left { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }
}
