/*
 * Builds a native conversation request from an array of device requests and an encoding format,
 * and reads both back. construct copies each device request's native pointer into an unmanaged
 * array and describes that array with an IncomingArrayStruct placed in its own unmanaged buffer.
 * It passes the struct's address to native code and frees both buffers after the call. The
 * deviceRequests getter works the other way through an OutgoingArrayStruct, wrapping each returned
 * pointer in a new ConversationDeviceRequest.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("9235AFD6-072B-4390-B3BA-CB96D078AC61")]
    public class ConversationRequest : RefObject, IConversationRequest
    {
        #region DLL IMPORTS

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        static private extern void ConversationRequestCLR_ConstructRequest(IntPtr pDeviceRequests, int encodingFormat, out IntPtr pRequestOut, out IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ConversationRequestCLR_GetEncodingFormat(IntPtr self, out IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ConversationRequestCLR_GetDeviceRequests(IntPtr self, IntPtr pDeviceRequests, out IntPtr pEx);

        #endregion

        public ConversationRequest(IntPtr objP) : base(objP)
        {

        }

        ~ConversationRequest()
        {
            Dispose(false);
        }

        public static ConversationRequest construct(IConversationDeviceRequest[] deviceRequests, ConversationEncodedAudioFormat encodingFormat)
        {
            // An empty array is rejected before anything is allocated; a null array fails even
            // earlier, at the Length access.
            if(deviceRequests.Length == 0)
            {
                throw new Exception("device requests array cannot be empty");
            }

            IntPtr pEx = IntPtr.Zero;

            IncomingArrayStruct pIncomingStruct = new IncomingArrayStruct();
            pIncomingStruct.size = deviceRequests.Length;
            pIncomingStruct.pData = IntPtr.Zero;

            IntPtr pStructPointer = IntPtr.Zero;

            IntPtr[] deviceRequestPointerArray = new IntPtr[deviceRequests.Length];

            ConversationRequest nativeObject = null;
            IntPtr pObject = IntPtr.Zero;

            try
            {
                for (int i = 0; i < deviceRequests.Length; i++)
                {
                    // GetObjectPtr turns a null element into IntPtr.Zero, so it is passed on as a
                    // zero pointer rather than rejected here.
                    deviceRequestPointerArray[i] = GetObjectPtr(deviceRequests[i]);
                }

                // Each element is the size of an IntPtr, so three requests in a 64-bit process
                // need 8 * 3 = 24 bytes. Reading element 0 relies on the empty-array check above.
                pIncomingStruct.pData = Marshal.AllocHGlobal(Marshal.SizeOf(deviceRequestPointerArray[0]) * deviceRequestPointerArray.Length);
                pStructPointer = Marshal.AllocHGlobal(Marshal.SizeOf(pIncomingStruct));

                Marshal.Copy(deviceRequestPointerArray, 0, pIncomingStruct.pData, deviceRequests.Length);
                // false is passed because pStructPointer was just allocated and holds no earlier
                // structure that would need freeing.
                Marshal.StructureToPtr(pIncomingStruct, pStructPointer, false);

                ConversationRequestCLR_ConstructRequest(pStructPointer, (int)encodingFormat, out pObject, out pEx);
                AmccException.CheckAndThrow(pEx);

                if (pObject != IntPtr.Zero)
                {
                    nativeObject = new ConversationRequest(pObject);
                }
            }
            finally
            {
                // The finally frees whichever buffers were allocated, even if the second
                // allocation, the native call or CheckAndThrow throws.
                if (pStructPointer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pStructPointer);
                }

                if(pIncomingStruct.pData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pIncomingStruct.pData);
                }
            }

            return nativeObject;
        }

        public ConversationEncodedAudioFormat encodingFormat
        {
            get
            {
                IntPtr pEx = IntPtr.Zero;
                // The catch-all swallows any failure, including one raised by CheckAndThrow, so a
                // caller gets ENCODEDAUDIOFORMAT_INVALID rather than an exception.
                ConversationEncodedAudioFormat returnValue = ConversationEncodedAudioFormat.ENCODEDAUDIOFORMAT_INVALID;
                try
                {
                    int value = ConversationRequestCLR_GetEncodingFormat(GetObjectPtr(), out pEx);
                    AmccException.CheckAndThrow(pEx);
                    returnValue = (ConversationEncodedAudioFormat)value;
                }
                catch  { }

                return returnValue;
            }
        }

        public IConversationDeviceRequest[] deviceRequests
        {
            get
            {
                IntPtr pEx = IntPtr.Zero;

                IConversationDeviceRequest[] pDeviceRequests = new IConversationDeviceRequest[0];

                IntPtr pReturnValueStruct = IntPtr.Zero;

                OutgoingArrayStruct returnValueStruct = new OutgoingArrayStruct();
                returnValueStruct.size = 0;
                returnValueStruct.pData = IntPtr.Zero;

                try
                {
                    pReturnValueStruct = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(OutgoingArrayStruct)));

                    ConversationRequestCLR_GetDeviceRequests(GetObjectPtr(), pReturnValueStruct, out pEx);
                    AmccException.CheckAndThrow(pEx);
                    returnValueStruct = (OutgoingArrayStruct)Marshal.PtrToStructure(pReturnValueStruct, typeof(OutgoingArrayStruct));

                    // With size 0 the getter returns the empty array it started with. With size 2,
                    // two pointers are copied out of pData and each becomes its own
                    // ConversationDeviceRequest, which adds a native reference.
                    if (returnValueStruct.size > 0)
                    {
                        IntPtr[] data = new IntPtr[returnValueStruct.size];

                        Marshal.Copy(returnValueStruct.pData, data, 0, returnValueStruct.size);

                        pDeviceRequests = new IConversationDeviceRequest[returnValueStruct.size];

                        for (int i = 0; i < returnValueStruct.size; i++)
                        {
                            pDeviceRequests[i] = new ConversationDeviceRequest(data[i]);
                        }
                    }

                    // pRefObject is wrapped whatever the size, and only after the element pointers
                    // have been copied and wrapped; the wrapper is not stored.
                    new GenericRefObject(returnValueStruct.pRefObject);
                }
                finally
                {
                    if (pReturnValueStruct != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(pReturnValueStruct);
                    }
                }

                return pDeviceRequests;
            }
        }
    }
}
