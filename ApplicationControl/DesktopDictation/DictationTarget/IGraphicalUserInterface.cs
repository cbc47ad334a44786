/*
 * A single Wait call with no arguments and no result.
 */
namespace DesktopDictation.DictationTarget
{
    public interface IGraphicalUserInterface
    {
        void Wait();
    }
}
