/*
 * Five states with no explicit values, numbered 0 (NOTREGISTERED) to 4 (CONVERSATION).
 */
namespace Interop.AnyModalCaptureCLR
{
    public enum RecordingState
    {
        NOTREGISTERED,
        SUSPENDED,
        AMBIENT,
        ACTIVE,
        CONVERSATION
    }
}
