/*
 * Creates a native conversation factory and uses it to turn a conversation request into a
 * conversation. construct must run first to obtain the factory pointer. createConversation then
 * passes that pointer together with the request's native pointer and wraps the returned pointer in
 * a new Conversation.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("77A98D31-3DF5-4B98-9352-158B7284D7B1")]
    public class ConversationFactory : RefObject, IConversationFactory
    {
        #region DLL IMPORTS

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        static private extern void ConversationFactoryCLR_Construct(out IntPtr pFactory, out IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ConversationFactoryCLR_CreateConversation(IntPtr self, IntPtr pRequest, out IntPtr pConversation, out IntPtr pEx);

        #endregion

        public ConversationFactory(IntPtr objP) : base(objP)
        {

        }

        ~ConversationFactory()
        {
            Dispose(false);
        }

        public static ConversationFactory construct()
        {
            IntPtr pEx = IntPtr.Zero;
            ConversationFactory nativeObject = null;
            IntPtr pObject = IntPtr.Zero;
            // A zero pointer with no error in pEx makes construct return null instead of a
            // factory.
            ConversationFactoryCLR_Construct(out pObject, out pEx);
            AmccException.CheckAndThrow(pEx);

            if (pObject != IntPtr.Zero)
            {
                nativeObject = new ConversationFactory(pObject);
            }

            return nativeObject;
        }

        public IConversation createConversation(IConversationRequest request)
        {
            IntPtr pEx = IntPtr.Zero;
            IntPtr pConversationObject = IntPtr.Zero;
            IConversation nativeConversation = null;

            // GetObjectPtr sends a null request to native code as IntPtr.Zero. A zero result
            // pointer makes this method return null rather than a Conversation.
            ConversationFactoryCLR_CreateConversation(GetObjectPtr(), GetObjectPtr(request), out pConversationObject, out pEx);
            AmccException.CheckAndThrow(pEx);

            if (pConversationObject != IntPtr.Zero)
            {
                nativeConversation = new Conversation(pConversationObject);
            }

            return nativeConversation;
        }
    }
}
