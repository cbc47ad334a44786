/*
 * Pairs dictated text with named parameter values for script callers; the dictionary is kept by
 * reference, not copied.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FDScriptingContract.Models
{
    [ComVisible(true)]
    public class ParameterizedCommandResult
    {
        private readonly string _dictatedText;
        private readonly Dictionary<string, string> _variables;        
        
        public ParameterizedCommandResult(string dictatedText, Dictionary<string, string> variables)
        {
            _dictatedText = dictatedText;
            _variables = variables;                
        }

        /// <summary>
        /// Returns null for an unknown name, so a missing parameter and one stored as null look the
        /// same.
        /// </summary>
        public string GetParameter(string parameterName)
        {
            if (!_variables.ContainsKey(parameterName))
            {
                return null;
            }

            return _variables[parameterName];
        }

        public override string ToString()
        {
            return _dictatedText;
        }
    }
}
