namespace Echo.Contract.Messages
{
    /// <summary>
    /// How an alert removal matches the alerts it removes. The value arrives as an int from the
    /// remote helper (RemoveCapdAlert) and is cast to this type; the helper defines the values.
    /// </summary>
    public enum MessageRemovalType
    {
    }
}
