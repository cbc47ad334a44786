/*
 * Six statuses with no explicit values, so they run from 0 (NTP_UNKNOWN) to 5 (NTP_ERROR).
 */
namespace Interop.AnyModalCaptureCLR
{
    public enum NtpStatus
    {
        NTP_UNKNOWN,
        NTP_NO_AUDIO_CONSUMER,
        NTP_NOT_SUPPORTED,
        NTP_INITIALIZING,
        NTP_AVAILABLE,
        NTP_ERROR
    }
}
