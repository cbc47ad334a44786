/*
 * Creates an IConversation from an IConversationRequest, which carries the encoding format and the
 * device requests.
 */
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("B4EC79A8-8D39-42F1-A81C-F6950A78848B")]
    public interface IConversationFactory : IRefObject, System.IDisposable
    {
        IConversation createConversation(IConversationRequest request);
    }
}
