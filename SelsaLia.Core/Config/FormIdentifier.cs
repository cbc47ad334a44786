namespace SelsaLia.Core.Config
{
    /// <summary>
    /// The window an admin console request asks to open after the impersonated login. WAC logs in
    /// without opening a window; MicWAC asks for the microphone settings.
    /// </summary>
    public enum FormIdentifier
    {
        WAC,
        Options,
        Commands,
        Hotkeys,
        Dictionary,
        Share,
        MicWAC
    }
}
