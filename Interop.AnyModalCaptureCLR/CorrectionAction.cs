/*
 * Wraps a native correction action, whose integer code and user word can be read and written. Each
 * accessor passes the action's native pointer to a matching native function and hands the returned
 * error pointer to AmccException.CheckAndThrow. The word getter wraps the returned pointer in a
 * new UserWord.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("37E86160-27AE-43E9-BD0C-434BE3291282")]
    public class CorrectionAction : RefObject, ICorrectionAction
    {
        #region DLL IMPORTS

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CorrectionAction_GetCode(IntPtr self, out IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CorrectionAction_SetCode(IntPtr self, int value, out IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CorrectionAction_GetWord(IntPtr self, out IntPtr pValue, out IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CorrectionAction_SetWord(IntPtr self, IntPtr value, out IntPtr pEx);

        #endregion

        public CorrectionAction(IntPtr objP) : base(objP)
        {

        }

        ~CorrectionAction()
        {
            Dispose(false);
        }

        public Int32 code
        {
            get
            {
                IntPtr pEx = IntPtr.Zero;
                var returnValue = CorrectionAction_GetCode(GetObjectPtr(), out pEx);
                AmccException.CheckAndThrow(pEx);
                // The int from native code is returned as is, with no check of its range.
                return returnValue;
            }

            set
            {
                IntPtr pEx = IntPtr.Zero;
                CorrectionAction_SetCode(GetObjectPtr(), value, out pEx);
                AmccException.CheckAndThrow(pEx);
            }
        }

        public IUserWord word
        {
            get
            {
                IntPtr pEx = IntPtr.Zero;
                UserWord nativeObject = null;
                IntPtr pObject = IntPtr.Zero;

                CorrectionAction_GetWord(GetObjectPtr(), out pObject, out pEx);
                AmccException.CheckAndThrow(pEx);

                if (pObject != IntPtr.Zero)
                {
                    // Each read constructs a new UserWord, so two reads give two separate managed
                    // objects; a zero pointer gives null.
                    nativeObject = new UserWord(pObject);
                }

                return nativeObject;
            }

            set
            {
                IntPtr pEx = IntPtr.Zero;
                // The static GetObjectPtr maps a null object to a zero pointer, so assigning null
                // sends IntPtr.Zero to native code.
                CorrectionAction_SetWord(GetObjectPtr(), GetObjectPtr(value), out pEx);
                AmccException.CheckAndThrow(pEx);
            }
        }
    }
}
