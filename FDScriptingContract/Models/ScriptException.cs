using System;
using System.Runtime.InteropServices;

namespace FDScriptingContract.Models
{
    /// <summary>
    /// A runtime error exception that occurs when the processing of a macro encounters an error.
    /// It allows us to capture the line and position within the line where the error occurred.
    /// </summary>
    [ComVisible(true)]
    public class ScriptException : Exception
    {
        /// <summary>
        /// Line and position are stored as passed, so whether they count from zero or one is set by
        /// whoever throws it.
        /// </summary>
        public ScriptException(string message, int line, int position) : base(message)
        {
            Line = line;
            Position = position;
        }

        public int Line
        {
            get;
        }

        public int Position
        {
            get;
        }
    }
}
