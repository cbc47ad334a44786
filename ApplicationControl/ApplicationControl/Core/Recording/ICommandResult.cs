namespace ApplicationControl.Core.Recording
{
    /// <summary>
    /// The Parameterized and Embedded kinds overlap with IsParameterized and IsEmbedded; keep them
    /// consistent.
    /// </summary>
    public enum CommandType
    {
        None,
        BuiltIn,
        Custom,
        Embedded,
        CustomParameterized,
        EmbeddedParameterized,
        Undefined,
        Builtin = BuiltIn
    }

    /// <summary>
    /// CommandId is a resource id for built-in commands and a command id for custom ones.
    /// </summary>
    public interface ICommandResult
    {
        CommandType CommandType { get; }
        bool IsParameterized { get; }
        bool IsEmbedded { get; } //Is this an embedded command
        string CommandId { get; } //resource id for built in command, command id for custom commands
        int MacroId { get; } //id of macro in macro group
    }
}
