/*
 * Wraps a native conversation device request, built by one of three static construct overloads:
 * from a device name and channel, from an audio consumer and channel, or from a test device. Its
 * getters read the request's fields back. Each native call returns an error pointer in pEx, which
 * goes to AmccException.CheckAndThrow before any result is used. Object pointers returned by
 * native code are wrapped in new managed objects. Strings come back through a SingleStringStruct
 * buffer that the getter allocates and frees itself.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("2180C88B-F4E0-438C-8590-41FC97B8519B")]
    public class ConversationDeviceRequest : RefObject, IConversationDeviceRequest
    {
        #region DLL IMPORTS

        /// <summary>
        /// Each of the three constructor entry points writes the new native object to pRequest and
        /// any error to pEx. A zero pRequest with no error makes the matching construct overload
        /// return null.
        /// </summary>
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        static private extern void ConversationDeviceRequestCLR_ConstructLocalRecordingDeviceRequest(IntPtr deviceName, IntPtr channel, out IntPtr pRequest, out IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        static private extern void ConversationDeviceRequestCLR_ConstructAudioConsumerDeviceRequest(IntPtr audioConsumer, IntPtr channel, out IntPtr pRequest, out IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        static private extern void ConversationDeviceRequestCLR_ConstructTestDeviceRequest(IntPtr testDevice, out IntPtr pRequest, out IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ConversationDeviceRequestCLR_GetDeviceType(IntPtr self, out IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ConversationDeviceRequestCLR_GetDeviceLocation(IntPtr self, out IntPtr pEx);

        /// <summary>
        /// The caller owns deviceNameOut, a buffer sized for one SingleStringStruct that native
        /// code fills in; GetChannel below uses the same layout.
        /// </summary>
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ConversationDeviceRequestCLR_GetDeviceName(IntPtr self, IntPtr deviceNameOut, out IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ConversationDeviceRequestCLR_GetChannel(IntPtr self, IntPtr channelOut, out IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ConversationDeviceRequestCLR_GetAudioConsumer(IntPtr self, out IntPtr pAudioConsumer, out IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ConversationDeviceRequestCLR_GetTestConversationDevice(IntPtr self, out IntPtr pTestDevice, out IntPtr pEx);

        #endregion

        /// <summary>
        /// Passing objP through the RefObject constructor adds one native reference, so every
        /// ConversationDeviceRequest wrapper holds its own reference until Dispose or finalization
        /// releases it.
        /// </summary>
        public ConversationDeviceRequest(IntPtr objP) : base(objP)
        {

        }

        ~ConversationDeviceRequest()
        {
            // RefObject's own finalizer runs after this one and calls Dispose(false) again. The
            // first call sets the stored pointer to zero, so the native reference is released only
            // once.
            Dispose(false);
        }

        public static ConversationDeviceRequest construct(string deviceName, string channel)
        {
            IntPtr pEx = IntPtr.Zero;
            IntPtr pNativeDeviceName = IntPtr.Zero;
            IntPtr pNativeChannel = IntPtr.Zero;
            IntPtr pObject = IntPtr.Zero;
            ConversationDeviceRequest nativeObject = null;

            try
            {
                // Both strings become native UTF-8 before the call. The finally block frees
                // whichever of them was allocated, so neither buffer outlives this method even
                // when the native call or CheckAndThrow throws.
                pNativeDeviceName = NativeStringHelper.NativeUtf8FromString(deviceName);
                pNativeChannel = NativeStringHelper.NativeUtf8FromString(channel);

                ConversationDeviceRequestCLR_ConstructLocalRecordingDeviceRequest(pNativeDeviceName, pNativeChannel, out pObject, out pEx);
                AmccException.CheckAndThrow(pEx);

                // A zero pointer with no reported error is not treated as a failure here; the
                // method just returns null, so callers must check the result.
                if (pObject != IntPtr.Zero)
                {
                    nativeObject = new ConversationDeviceRequest(pObject);
                }
            }
            finally
            {
                if (pNativeDeviceName != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pNativeDeviceName);
                }

                if(pNativeChannel != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pNativeChannel);
                }
            }

            return nativeObject;
        }

        public static ConversationDeviceRequest construct(IAudioConsumer consumer, string channel)
        {
            IntPtr pEx = IntPtr.Zero;
            ConversationDeviceRequest nativeObject = null;
            IntPtr pObject = IntPtr.Zero;
            IntPtr pNativeChannel = IntPtr.Zero;

            try
            {
                pNativeChannel = NativeStringHelper.NativeUtf8FromString(channel);

                // GetObjectPtr maps a null consumer to IntPtr.Zero, so null reaches native code as
                // a zero pointer instead of failing here.
                ConversationDeviceRequestCLR_ConstructAudioConsumerDeviceRequest(GetObjectPtr(consumer), pNativeChannel, out pObject, out pEx);
                AmccException.CheckAndThrow(pEx);

                if (pObject != IntPtr.Zero)
                {
                    nativeObject = new ConversationDeviceRequest(pObject);
                }
            }
            finally
            {
                if (pNativeChannel != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pNativeChannel);
                }
            }

            return nativeObject;
        }

        /// <summary>
        /// Needs no try/finally because nothing is allocated on the managed side; only the test
        /// device's existing native pointer is passed, with null becoming IntPtr.Zero.
        /// </summary>
        public static ConversationDeviceRequest construct(TestConversationDevice testDevice)
        {
            IntPtr pEx = IntPtr.Zero;
            ConversationDeviceRequest nativeObject = null;
            IntPtr pObject = IntPtr.Zero;

            ConversationDeviceRequestCLR_ConstructTestDeviceRequest(GetObjectPtr(testDevice), out pObject, out pEx);
            AmccException.CheckAndThrow(pEx);

            if (pObject != IntPtr.Zero)
            {
                nativeObject = new ConversationDeviceRequest(pObject);
            }

            return nativeObject;
        }

        public ConversationDeviceType deviceType
        {
            get
            {
                IntPtr pEx = IntPtr.Zero;
                var returnValue = ConversationDeviceRequestCLR_GetDeviceType(GetObjectPtr(), out pEx);
                AmccException.CheckAndThrow(pEx);
                // The int is cast straight to the enum with no range check, so a value the enum
                // does not define passes through unchanged; deviceLocation below does the same.
                return (ConversationDeviceType)returnValue;
            }
        }

        public ConversationDeviceLocation deviceLocation
        {
            get
            {
                IntPtr pEx = IntPtr.Zero;
                var returnValue = ConversationDeviceRequestCLR_GetDeviceLocation(GetObjectPtr(), out pEx);
                AmccException.CheckAndThrow(pEx);
                return (ConversationDeviceLocation)returnValue;
            }
        }

        public String deviceName
        {
            get
            {
                IntPtr pEx = IntPtr.Zero;
                String pValue = "";
                IntPtr pSingleString = IntPtr.Zero;

                try
                {
                    // Native code fills this unmanaged SingleStringStruct and PtrToStructure
                    // copies it out. The buffer is freed in finally, but the text itself lives at
                    // pData, outside this buffer.
                    pSingleString = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));

                    ConversationDeviceRequestCLR_GetDeviceName(GetObjectPtr(), pSingleString, out pEx);
                    AmccException.CheckAndThrow(pEx);

                    var pStringStruct = (SingleStringStruct)Marshal.PtrToStructure(pSingleString, typeof(SingleStringStruct));

                    // A zero pRefObject is taken to mean there is no string, and pValue keeps its
                    // initial value.
                    if (pStringStruct.pRefObject != IntPtr.Zero)
                    {
                        // The text at pData is read into a managed string before the
                        // GenericRefObject is made from pRefObject. That wrapper is not stored
                        // anywhere.
                        pValue = NativeStringHelper.StringFromNativeUtf8(pStringStruct.pData);
                        new GenericRefObject(pStringStruct.pRefObject);
                    }
                }
                finally
                {
                    if (pSingleString != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(pSingleString);
                    }
                }

                return pValue;
            }
        }

        public String channel
        {
            get
            {
                IntPtr pEx = IntPtr.Zero;
                String pValue = "";
                IntPtr pSingleString = IntPtr.Zero;

                try
                {
                    pSingleString = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));

                    // Same sequence as deviceName: allocate the struct buffer, let native code
                    // fill it, copy it out, read pData, wrap pRefObject, free the buffer.
                    ConversationDeviceRequestCLR_GetChannel(GetObjectPtr(), pSingleString, out pEx);
                    AmccException.CheckAndThrow(pEx);

                    var pStringStruct = (SingleStringStruct)Marshal.PtrToStructure(pSingleString, typeof(SingleStringStruct));

                    if (pStringStruct.pRefObject != IntPtr.Zero)
                    {
                        pValue = NativeStringHelper.StringFromNativeUtf8(pStringStruct.pData);
                        new GenericRefObject(pStringStruct.pRefObject);
                    }
                }
                finally
                {
                    if (pSingleString != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(pSingleString);
                    }
                }

                return pValue;
            }
        }

        public IAudioConsumer audioConsumer
        {
            get
            {
                IntPtr pEx = IntPtr.Zero;
                AudioConsumer nativeObject = null;
                IntPtr pObject = IntPtr.Zero;

                // A zero pointer yields null. Otherwise each read constructs a new AudioConsumer,
                // so two reads return two separate managed objects.
                ConversationDeviceRequestCLR_GetAudioConsumer(GetObjectPtr(), out pObject, out pEx);
                AmccException.CheckAndThrow(pEx);

                if (pObject != IntPtr.Zero)
                {
                    nativeObject = new AudioConsumer(pObject);
                }

                return nativeObject;
            }
        }

        public TestConversationDevice testDevice
        {
            get
            {
                IntPtr pEx = IntPtr.Zero;
                TestConversationDevice nativeObject = null;
                IntPtr pObject = IntPtr.Zero;

                // Same pattern as audioConsumer, but the pointer is wrapped as a
                // TestConversationDevice.
                ConversationDeviceRequestCLR_GetTestConversationDevice(GetObjectPtr(), out pObject, out pEx);
                AmccException.CheckAndThrow(pEx);

                if (pObject != IntPtr.Zero)
                {
                    nativeObject = new TestConversationDevice(pObject);
                }

                return nativeObject;
            }
        }
    }
}
