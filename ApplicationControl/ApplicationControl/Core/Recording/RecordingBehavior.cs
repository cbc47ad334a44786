/*
 * Lists the talk modes: hold-to-talk, toggle-to-talk or both combined.
 */
namespace ApplicationControl.Core.Recording
{
    public enum RecordingBehavior
    {
        HoldToTalk,
        ToggleToTalk,
        Combined
    }
}
