namespace Echo.Contract.Messages
{
    /// <summary>
    /// The signed-in user's settings changed; carries the new ones.
    /// </summary>
    public class UserSettingsChangedMessage
    {
        public UserSettingsChangedMessage(EchoUserSettings settings)
        {
            Settings = settings;
        }

        public EchoUserSettings Settings { get; }
    }
}
