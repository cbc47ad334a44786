/*
 * Run receives a string-to-string variables dictionary and the script utilities, passed in as fd.
 */
using System.Collections.Generic;
using FDScriptingContract.Interactions;

namespace FDScriptingContract.ScriptInterfaces
{
    public interface ICommandActionScript
    {
        void Run(Dictionary<string, string> variables, IScriptUtils fd);
    }
}
