using System;
using System.Collections.Generic;
using System.Linq;
using ApplicationControl.Core;

namespace SelsaLia.Core.DictationTarget
{
    /// <summary>
    /// A voice command: a JSGF grammar registered with the recognizer as a field under Id, and the
    /// action run with the finalized result when the field is recognized.
    /// </summary>
    public class FieldCommand
    {
        private const string FieldIdPrefix = "SelsaLia.Core.FieldCommand";

        /// <summary>
        /// The recognizer priority of the fields a FieldManagerGeneric registers.
        /// </summary>
        public enum Priority
        {
            Normal,
            High,
        }

        public FieldCommand(string grammar, string id, Action<object> action)
        {
            Grammar = grammar;
            Id = id;
            Action = action;
        }

        /// <summary>
        /// The pattern is the body of the command's public rule, e.g. "(cancel | close window)".
        /// </summary>
        public FieldCommand(string pattern, Action<object> action)
            : this(new[] { pattern }, action)
        {
        }

        /// <summary>
        /// The action runs only while canExecute allows it; otherwise saying the pattern does nothing.
        /// </summary>
        public FieldCommand(string pattern, Action<object> action, Func<object, bool> canExecute)
            : this(pattern, o =>
            {
                if (canExecute(o))
                {
                    action(o);
                }
            })
        {
        }

        /// <summary>
        /// Saying any one of the patterns runs the action. The field id is made unique per command.
        /// </summary>
        public FieldCommand(IEnumerable<string> patterns, Action<object> action)
            : this(BuildGrammar(patterns), FieldIdPrefix + Util.GetNextUniqueFieldId(), action)
        {
        }

        public string Grammar { get; }

        public string Id { get; }

        public Action<object> Action { get; }

        private static string BuildGrammar(IEnumerable<string> patterns)
        {
            return "#JSGF V1.0 ASCII en;grammar FDTemporaryGrammarID;\npublic <command> = "
                   + string.Join(" | ", patterns.Select(p => "(" + p + ")")) + ";";
        }
    }
}
