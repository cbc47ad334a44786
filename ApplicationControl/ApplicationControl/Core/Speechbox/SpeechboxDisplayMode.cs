/*
 * Ways a speechbox is shown; Topmost and Bottommost are aliases with shared values.
 */
namespace ApplicationControl.Core.Speechbox
{
    public enum SpeechboxDisplayMode
    {
        Modal,
        Floating,
        TopmostFloating,
        BottomMostFloating,
        Topmost = TopmostFloating,
        Bottommost = BottomMostFloating,
    }
}
