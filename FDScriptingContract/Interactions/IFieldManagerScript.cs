/*
 * Lets a script add a field with a grammar string and later remove it by the same id.
 */
namespace FDScriptingContract.Interactions
{
    public interface IFieldManagerScript
    {
        void AddGrammarField(string fieldId, string grammar);
        void RemoveField(string fieldId);
    }
}
