using System;
using ApplicationControl.Core.Recording;
using FDScriptingContract.Interactions;

namespace SelsaLia.Core.DictationTarget
{
    /// <summary>
    /// The grammar fields that application-handler scripts and browser pages register. A final
    /// result for one of them is passed on through ScriptResultRecognized.
    /// </summary>
    public class FieldManagerScript : GrammarFieldManager, IFieldManagerScript
    {
        public event EventHandler<ResultFinalizedEventArgs> ScriptResultRecognized;

        public FieldManagerScript(DictationResultManager dictationResultManager)
            : base(dictationResultManager)
        {
        }

        public void AddGrammarField(string fieldId, string grammar)
        {
            Add(new FieldCommand(grammar, fieldId, result => ScriptResultRecognized?.Invoke(this, (ResultFinalizedEventArgs)result)));
        }

        public void RemoveField(string fieldId)
        {
            Remove(fieldId);
        }
    }
}
