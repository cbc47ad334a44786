using System;

namespace ResourceManagement
{
    /// <summary>
    /// The shared resources a subscriber asks for in ICommonResourceSubscriber.DesiredResources.
    /// </summary>
    [Flags]
    public enum CommonResources
    {
        AsyncRecognizer = 1,
        /// <summary>
        /// The bundle holds one recognizer, so this is the same resource as AsyncRecognizer.
        /// </summary>
        Recognizer = AsyncRecognizer,
        UserManager = 2,
        UserSettings = 4,
        Config = 8,
        HidEngine = 16,
        /// <summary>
        /// What EchoHostControl needs: the recognizer, the user manager (and its server
        /// connection) and the user settings.
        /// </summary>
        EchoHostControl = AsyncRecognizer | UserManager | UserSettings,
    }
}
