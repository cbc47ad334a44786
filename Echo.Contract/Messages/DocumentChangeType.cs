namespace Echo.Contract.Messages
{
    /// <summary>
    /// Why a DocumentChangedMessage was sent: focus moved to another field, or the text changed.
    /// </summary>
    public enum DocumentChangeType
    {
        FocusChanged,
        TextChanged,
    }
}
