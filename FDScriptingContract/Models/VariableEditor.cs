/*
 * Lets script code list, read and write entries of a string dictionary it receives. The dictionary
 * is held by reference, so SetValue changes are seen by its owner.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace FDScriptingContract.Models
{
    [ComVisible(true)]
    public class VariableEditor
    {
        private readonly Dictionary<string, string> _variables;

        public VariableEditor(Dictionary<string, string> variables)
        {
            _variables = variables;
        }

        /// <summary>
        /// The keys are copied into a new array, so later additions do not change the returned
        /// ScriptingArray.
        /// </summary>
        public ScriptingArray Keys()
        {
            var keys = _variables.Keys.ToArray();
            return new ScriptingArray(keys);
        }

        public bool HasKey(string key)
        {
            return _variables.ContainsKey(key);
        }

        public string GetValue(string key)
        {
            if (!HasKey(key))
            {
                return null;
            }

            return _variables[key];
        }


        public void SetValue(string key, string value)
        {
            _variables[key] = value;
        }
    }
}
