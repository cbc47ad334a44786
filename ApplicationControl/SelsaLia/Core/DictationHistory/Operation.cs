/*
 * Three tags for dictation history entries: DELETE, INSERT or EQUAL.
 */
namespace SelsaLia.Core.DictationHistory
{
    public enum Operation
    {
        DELETE,
        INSERT,
        EQUAL
    }
}
