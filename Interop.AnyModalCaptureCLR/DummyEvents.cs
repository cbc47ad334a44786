/*
 * Defines a callback that receives a recognizer and its conversation sample stream.
 */
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    /// <summary>
    /// Hidden from COM clients.
    /// </summary>
    [ComVisible(false)]
    public delegate void ConversationSourceSetEventHandler(IAsyncRecognizer source, ISampleStream conversationStream);
}
