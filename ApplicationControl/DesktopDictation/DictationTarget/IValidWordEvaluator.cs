/*
 * Checks words for validity singly or as an array, Try-style with out results.
 */
namespace DesktopDictation.DictationTarget
{
    public interface IValidWordEvaluator
    {
        bool TryEvaluate(string word, out bool isWordValid);

        bool TryEvaulateArray(string[] words, out bool[] areWordsValid);
    }
}
