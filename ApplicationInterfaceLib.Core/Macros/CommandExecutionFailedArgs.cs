/*
 * Event data that reports the dictated text whose command failed together with the exception that
 * was raised.
 */
using System;

namespace ApplicationInterfaceLib.Core.Macros
{
    public class CommandExecutionFailedArgs : EventArgs
    {
        public string DictatedText;
        public Exception Exception;

        public CommandExecutionFailedArgs(string dictatedtext, Exception exception)
        {
            this.DictatedText = dictatedtext;
            this.Exception = exception;
        }
    }
}
