using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    /// <summary>
    /// Base wrapper for a reference-counted native object: construction adds one native reference
    /// and Dispose or the finalizer releases it once.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class RefObject : IRefObject
    {
        /***
         * In your child class, ensure sure to add these:
         * ~ChildClassName()
         * {
         *    Dispose(false);
         * }
         * 
         * */
        #region DLL IMPORTS

        // increase ref count of native object to keep it from being deleted (called in constructor)
        [DllImport(CLRPlugin.cResourceLocation, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void RefObjectCLR_IncrementRef(IntPtr self);

        // decrease ref count of native object (called in destructor / finalizer and Dispose method)
        [DllImport(CLRPlugin.cResourceLocation, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void RefObjectCLR_DecrementRef(IntPtr self);

        #endregion

        private IntPtr pObject;

        /// <summary>
        /// Lets a null wrapper be passed to native code as a null pointer instead of throwing.
        /// </summary>
        public static IntPtr GetObjectPtr(IRefObject obj)
        {
            if(obj == null)
            {
                return IntPtr.Zero;
            }

            return obj.GetObjectPtr();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        internal RefObject(IntPtr objP)
        {
            pObject = objP;
            // The wrapper holds its own reference, so the native object outlives whatever
            // reference the caller received until this wrapper is disposed.
            RefObjectCLR_IncrementRef(objP);
        }

        ~RefObject()
        {
            Dispose(false);
        }

        /// <summary>
        /// Safe to call more than once because the pointer is zeroed after the first release, so
        /// the native count drops only once per wrapper.
        /// </summary>
        protected virtual void Dispose(bool notFinalized)
        {
            if (pObject != IntPtr.Zero)
            {
                RefObjectCLR_DecrementRef(pObject);
            }

            pObject = IntPtr.Zero;

            // Only an explicit Dispose suppresses the finalizer; when run from the finalizer the
            // object is already being collected.
            if (notFinalized)
            {
                GC.SuppressFinalize(this);
            }
        }

        public IntPtr GetObjectPtr()
        {
            return pObject;
        }
    }
}
