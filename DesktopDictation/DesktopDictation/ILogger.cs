/*
 * Declares a single method that writes one line at an integer level.
 */
namespace DesktopDictation
{
    public interface ILogger
    {
        void writeLine(string line, int level);
    }
}
