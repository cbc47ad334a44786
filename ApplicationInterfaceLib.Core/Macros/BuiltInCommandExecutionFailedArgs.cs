/*
 * Event data that reports the name of a failed built-in command together with the exception that
 * caused the failure.
 */
using System;

namespace ApplicationInterfaceLib.Core.Macros
{
    public class BuiltInCommandExecutionFailedArgs : EventArgs
    {
        public string CommandName;
        public Exception Exception;

        public BuiltInCommandExecutionFailedArgs(string commandName, Exception exception)
        {
            this.CommandName = commandName;
            this.Exception = exception;
        }
    }
}
