/*
 * Clicks and moves the mouse, returning int results; speed defaults to -1.
 */
namespace DesktopDictation.DictationTarget
{
    public interface IMouse
    {
        int Click(string button="LEFT", int x=-2147483647, int y=-2147483647, int numClicks=1, int speed=-1);

        int Move(int x, int y, int speed=-1);
    }
}
