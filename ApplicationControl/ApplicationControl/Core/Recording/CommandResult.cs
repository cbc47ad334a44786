/*
 * Classifies a recognized command and extracts its macro number. GetCommandType looks at the field
 * id prefix and falls back to built-in when only a command id is present. The constructor then
 * takes the id either from the JSON detail tags or from the field id text after the prefix.
 * Built-in commands get MacroId -1, a missing or non-numeric id throws, and the None type is
 * rejected.
 */
namespace ApplicationControl.Core.Recording
{
    using ApplicationControl.Core.Extensions;
    using System;

    public class CommandResult : ICommandResult
    {
        /// <summary>
        /// Field ids starting with these prefixes mark custom, embedded and parameterized macros.
        /// The four prefixes differ before any could be a prefix of another, so the test order in
        /// GetCommandType does not change the outcome.
        /// </summary>
        public const string FieldNamePrefix = "DD.macros";
        public const string EmbeddedFieldNamePrefix = "DD.embeddedMacros";
        public const string ParameterizedCommandFieldIdPrefix = "DD.parameterizedMacros";
        public const string EmbeddedParameterizedCommandFieldIdPrefix = "DD.embeddedParameterizedMacros";
        
        public CommandType CommandType { get; }
        public bool IsParameterized => CommandType == CommandType.CustomParameterized || CommandType == CommandType.EmbeddedParameterized;
        /// <summary>
        /// Whether a custom macro that is run inside another macro
        /// </summary>
        public bool IsEmbedded => CommandType == CommandType.Embedded || CommandType == CommandType.EmbeddedParameterized;
        public string CommandId { get; }
        public int MacroId { get; }

        /// <summary>
        /// Throws NotSupportedException for CommandType.None or any unlisted type, and lets parse
        /// errors escape; ResultFinalizedEventArgs catches these and treats the result as having no
        /// command.
        /// </summary>
        internal CommandResult(CommandType commandType, string fieldId, string jsonDetail, string commandId) {
            CommandType = commandType;
            CommandId = commandId;

            switch (commandType) {
                case CommandType.BuiltIn:
                    MacroId = -1;
                    break;
                case CommandType.Custom:
                    MacroId = GetNormalId(jsonDetail);
                    break;
                case CommandType.Embedded:
                    MacroId = GetEmbeddedId(jsonDetail);
                    break;
                case CommandType.CustomParameterized:
                    MacroId = GetNormalParameterizedId(fieldId);
                    break;
                case CommandType.EmbeddedParameterized:
                    MacroId = GetEmbeddedParameterizedId(fieldId);
                    break;
                default:
                    throw new NotSupportedException("the supplied command type is not supported");
            }
        }

        private int GetNormalId(string jsonDetail) {
            var macroIdStr = jsonDetail.GetMacroIdFromJsonDetailTags();
            if (macroIdStr == null) {
                throw new Exception("Could not find macro id");
            }

            return int.Parse(macroIdStr);
        }

        private int GetNormalParameterizedId(string fieldId) {
            // The text after the prefix must parse as an integer: "DD.parameterizedMacros42"
            // yields 42 because the prefix is 22 characters long. A field id of just the prefix
            // leaves an empty string, and int.Parse throws FormatException.
            var macroIdStr = fieldId.Substring(ParameterizedCommandFieldIdPrefix.Length);
            if (macroIdStr == null) {
                throw new Exception("Could not find parameterized macro id");
            }

            return int.Parse(macroIdStr);
        }

        private int GetEmbeddedId(string jsonDetail) {
            string embeddedMacroIdStr = jsonDetail.GetEmbeddedMacroIdFromJsonDetailTags();

            if (embeddedMacroIdStr == null) {
                throw new Exception("Could not find embedded macro id");
            }

            return int.Parse(embeddedMacroIdStr);
        }

        private int GetEmbeddedParameterizedId(string fieldId) {
            // The same rule applies with the 30-character embedded prefix.
            var macroIdStr = fieldId.Substring(EmbeddedParameterizedCommandFieldIdPrefix.Length);
            if (macroIdStr == null) {
                throw new Exception("Could not find embedded parameterized macro id");
            }

            return int.Parse(macroIdStr);
        }

        internal static CommandType GetCommandType(string fieldId, string commandId) {
            CommandType commandType;

            // With no field id, a command id alone makes the command built-in.
            if (fieldId == null) {
                commandType = commandId != null ? CommandType.BuiltIn : CommandType.None;
            } else if (fieldId.StartsWith(FieldNamePrefix)) {
                commandType = CommandType.Custom;
            } else if (fieldId.StartsWith(ParameterizedCommandFieldIdPrefix)) {
                commandType = CommandType.CustomParameterized;
            } else if (fieldId.StartsWith(EmbeddedFieldNamePrefix)) {
                commandType = CommandType.Embedded;
            } else if (fieldId.StartsWith(EmbeddedParameterizedCommandFieldIdPrefix)) {
                commandType = CommandType.EmbeddedParameterized;
            } else if (commandId != null) {
                commandType = CommandType.BuiltIn;
            } else {
                commandType = CommandType.None;
            }

            return commandType;
        }
    }
}
