namespace ApplicationControl.Core.Recording
{
    /// <summary>
    /// All means no restriction. The order sets each value's number, so add new values only at the
    /// end.
    /// </summary>
    public enum RecordingGroup
    {
        All, // Allow recording into all groups (including no recording restriction at all)
        DictationOnly,// forces results to dictation, not command; doesn't match the naming conventions of other Recording Groups values but it's probably to late to rename
        CommandOnly,
        Ambient,
        Assistant,
        Sleep,
        Enrollment,
        Spelling,
        PronCollection,
        SendToTranscription,
        None,
        SecureField,
        CommandAndControl = CommandOnly,
        Dictation = DictationOnly,
        Spellmode = Spelling,
    }
}
