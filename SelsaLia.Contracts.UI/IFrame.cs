/*
 * Read-only rectangle geometry: four edges, width, height and an X/Y position, all doubles.
 */
namespace SelsaLia.Contracts.UI
{
    public interface IFrame
    {
        double Top { get; }
        double Left { get; }
        double Width { get; }
        double Height { get; }
        double Right { get; }
        double Bottom { get; }
        double X { get; }
        double Y { get; }
    }
}
