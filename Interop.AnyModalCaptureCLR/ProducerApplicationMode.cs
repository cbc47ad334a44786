/*
 * Three modes with no explicit values, numbered 0 (NOTREGISTERED) to 2.
 */
namespace Interop.AnyModalCaptureCLR
{
    public enum ProducerApplicationMode
    {
        NOTREGISTERED,
        STANDARD_MODE,
        CONVERSATION_MODE
    }
}
