namespace SelsaLia.Core.ButtonMapping
{
    /// <summary>
    /// A button of the mobile app used as a microphone. The names match the HidButton the app's
    /// presses arrive as.
    /// </summary>
    public enum MobileButton
    {
        None,
        Record
    }
}
