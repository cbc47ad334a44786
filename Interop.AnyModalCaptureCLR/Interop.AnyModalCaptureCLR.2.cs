/*
 * Exposes a native speech and audio capture library to .NET and COM callers through P/Invoke
 * wrappers. UserWord holds a native object pointer and turns each property access into one Cdecl
 * call into the AnyModalCaptureCLR library. Strings cross the boundary as UTF-8 buffers, and
 * arrays cross as structures that carry a size and a data pointer. Every native call gets an
 * exception slot that is checked before any output is read, and unmanaged memory allocated for a
 * call is released in a finally block. The file also declares a factory for encryption utilities,
 * event handler delegate types hidden from COM, several enums, and an action interface.
 */
namespace Interop.AnyModalCaptureCLR {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// With ClassInterfaceType.None, COM generates no class interface, so COM clients reach this
    /// object only through the interfaces it implements, such as IUserWord.
    /// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("AE9948EB-F1D0-4406-B4D4-5B97D828FCEE")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    public class UserWord : RefObject, IUserWord {
        /// <summary>
        /// Every UserWord entry point takes the native object pointer first and a by-reference
        /// exception slot last. Getters that return strings or arrays write into a caller-allocated
        /// structure whose address is passed as pValue or pValueInfo.
        /// </summary>
        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UserWord_GetInternalForm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void UserWord_GetInternalForm(IntPtr self, IntPtr pValue, ref IntPtr pEx);

        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UserWord_GetWrittenForm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void UserWord_GetWrittenForm(IntPtr self, IntPtr pValue, ref IntPtr pEx);

        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UserWord_SetWrittenForm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void UserWord_SetWrittenForm(IntPtr self, IntPtr value, ref IntPtr pEx);

        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UserWord_GetPronunciations", CallingConvention=CallingConvention.Cdecl)]
        private static extern void UserWord_GetPronunciations(IntPtr self, IntPtr pValueInfo, ref IntPtr pEx);

        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UserWord_SetPronunciations", CallingConvention=CallingConvention.Cdecl)]
        private static extern void UserWord_SetPronunciations(IntPtr self, IntPtr value, ref IntPtr pEx);

        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UserWord_GetSpokenForm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void UserWord_GetSpokenForm(IntPtr self, IntPtr pValue, ref IntPtr pEx);

        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UserWord_SetSpokenForm", CallingConvention=CallingConvention.Cdecl)]
        private static extern void UserWord_SetSpokenForm(IntPtr self, IntPtr value, ref IntPtr pEx);

        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UserWord_GetCosts", CallingConvention=CallingConvention.Cdecl)]
        private static extern void UserWord_GetCosts(IntPtr self, IntPtr pValueInfo, ref IntPtr pEx);

        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UserWord_GetWordClass", CallingConvention=CallingConvention.Cdecl)]
        private static extern void UserWord_GetWordClass(IntPtr self, IntPtr pValue, ref IntPtr pEx);

        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UserWord_SetWordClass", CallingConvention=CallingConvention.Cdecl)]
        private static extern void UserWord_SetWordClass(IntPtr self, IntPtr value, ref IntPtr pEx);

        /// <summary>
        /// Unlike the string getters, the word cost comes back as a plain float return value, so no
        /// output buffer is allocated for it.
        /// </summary>
        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UserWord_GetWordCost", CallingConvention=CallingConvention.Cdecl)]
        private static extern float UserWord_GetWordCost(IntPtr self, ref IntPtr pEx);

        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UserWord_SetWordCost", CallingConvention=CallingConvention.Cdecl)]
        private static extern void UserWord_SetWordCost(IntPtr self, float value, ref IntPtr pEx);

        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UserWord_GetNote", CallingConvention=CallingConvention.Cdecl)]
        private static extern void UserWord_GetNote(IntPtr self, IntPtr pValue, ref IntPtr pEx);

        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UserWord_SetNote", CallingConvention=CallingConvention.Cdecl)]
        private static extern void UserWord_SetNote(IntPtr self, IntPtr value, ref IntPtr pEx);

        /// <summary>
        /// Boolean flags cross the boundary as int, and the managed wrappers convert them with
        /// Convert.ToBoolean and Convert.ToInt32.
        /// </summary>
        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UserWord_GetHidden", CallingConvention=CallingConvention.Cdecl)]
        private static extern int UserWord_GetHidden(IntPtr self, ref IntPtr pEx);

        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UserWord_SetHidden", CallingConvention=CallingConvention.Cdecl)]
        private static extern void UserWord_SetHidden(IntPtr self, int value, ref IntPtr pEx);

        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UserWord_SetActiveForDictation", CallingConvention=CallingConvention.Cdecl)]
        private static extern void UserWord_SetActiveForDictation(IntPtr self, int value, ref IntPtr pEx);

        /// <summary>
        /// Takes a UTF-8 string pointer for the pronunciation and a float alongside it in a single
        /// call.
        /// </summary>
        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UserWord_AddPronunciation", CallingConvention=CallingConvention.Cdecl)]
        private static extern void UserWord_AddPronunciation(IntPtr self, IntPtr arg1, float arg2, ref IntPtr pEx);

        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UserWord_IsActiveForDictation", CallingConvention=CallingConvention.Cdecl)]
        private static extern int UserWord_IsActiveForDictation(IntPtr self, ref IntPtr pEx);

        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UserWord_GetExcludeMultipleCasings", CallingConvention=CallingConvention.Cdecl)]
        private static extern int UserWord_GetExcludeMultipleCasings(IntPtr self, ref IntPtr pEx);

        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UserWord_SetExcludeMultipleCasings", CallingConvention=CallingConvention.Cdecl)]
        private static extern void UserWord_SetExcludeMultipleCasings(IntPtr self, int value, ref IntPtr pEx);

        /// <summary>
        /// Wraps an existing native pointer; every member below passes that pointer back through
        /// GetObjectPtr() as the self argument.
        /// </summary>
        public UserWord(IntPtr objP) : 
                base(objP) {
        }

        /// <summary>
        /// Passes false, which in the dispose pattern marks a call that comes from the finalizer
        /// rather than from user code.
        /// </summary>
        ~UserWord() {
            Dispose(false);
        }

        /// <summary>
        /// A read-only string property. The getter allocates an unmanaged SingleStringStruct, has
        /// the native side fill it, copies the UTF-8 text into a managed string, and then frees the
        /// buffer. The writable string properties below use this same getter pattern.
        /// </summary>
        public string internalForm {
            get {
                // ex starts at IntPtr.Zero and is passed by reference. Whatever the native call
                // leaves there is handed to AmccException.CheckAndThrow before any output is used.
                IntPtr ex = IntPtr.Zero;
                string value_qualified = "";
                IntPtr pValue_native = IntPtr.Zero;
                try {
                    // The buffer is sized with Marshal.SizeOf of the structure type, so the native
                    // side writes into exactly one SingleStringStruct.
                    pValue_native = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
                    UserWord_GetInternalForm(GetObjectPtr(), pValue_native, ref ex);
                    // This check runs before PtrToStructure. If an error is reported, the
                    // half-filled buffer is never read, and the finally block still frees it.
                    AmccException.CheckAndThrow(ex);
                    SingleStringStruct value_native = ((SingleStringStruct)(Marshal.PtrToStructure(pValue_native, typeof(SingleStringStruct))));
                    // A zero pRefObject means the native side returned no string object. In that
                    // case pData is not read, and the property returns the empty string it was
                    // initialized to.
                    if ((value_native.pRefObject != IntPtr.Zero)) {
                        value_qualified = NativeStringHelper.StringFromNativeUtf8(value_native.pData);
                        // The text has already been copied into managed memory at this point. The
                        // native reference object that came with it is then handed to a
                        // GenericRefObject wrapper.
                        GenericRefObject return_value_refObj = new GenericRefObject(value_native.pRefObject);
                    }
                }
                finally {
                    // The guard covers a failure in AllocHGlobal itself, where the pointer is
                    // still zero and there is nothing to free.
                    if ((pValue_native != IntPtr.Zero)) {
                        Marshal.FreeHGlobal(pValue_native);
                    }
                }
                return value_qualified;
            }
        }

        /// <summary>
        /// Reads through the same SingleStringStruct path as internalForm, and also has a setter.
        /// </summary>
        public string writtenForm {
            get {
                IntPtr ex = IntPtr.Zero;
                string value_qualified = "";
                IntPtr pValue_native = IntPtr.Zero;
                try {
                    pValue_native = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
                    UserWord_GetWrittenForm(GetObjectPtr(), pValue_native, ref ex);
                    AmccException.CheckAndThrow(ex);
                    SingleStringStruct value_native = ((SingleStringStruct)(Marshal.PtrToStructure(pValue_native, typeof(SingleStringStruct))));
                    if ((value_native.pRefObject != IntPtr.Zero)) {
                        value_qualified = NativeStringHelper.StringFromNativeUtf8(value_native.pData);
                        GenericRefObject return_value_refObj = new GenericRefObject(value_native.pRefObject);
                    }
                }
                finally {
                    if ((pValue_native != IntPtr.Zero)) {
                        Marshal.FreeHGlobal(pValue_native);
                    }
                }
                return value_qualified;
            }
            // Converts the managed string to a native UTF-8 buffer and passes that pointer to the
            // native setter. The buffer belongs to this method and is freed whether or not the
            // call succeeds.
            set {
                IntPtr ex = IntPtr.Zero;
                IntPtr value_native = IntPtr.Zero;
                try {
                    value_native = NativeStringHelper.NativeUtf8FromString(value);
                    UserWord_SetWrittenForm(GetObjectPtr(), value_native, ref ex);
                    AmccException.CheckAndThrow(ex);
                }
                finally {
                    // If NativeUtf8FromString throws before it returns, value_native is still zero
                    // and nothing is freed.
                    if ((value_native != IntPtr.Zero)) {
                        Marshal.FreeHGlobal(value_native);
                    }
                }
            }
        }

        /// <summary>
        /// String array property. The getter reads an OutgoingArrayStruct whose pData points to
        /// size consecutive pointers, and each of those pointers leads to one UTF-8 string.
        /// </summary>
        public string[] pronunciations {
            get {
                IntPtr ex = IntPtr.Zero;
                string[] valueInfo_qualified = new string[0];
                IntPtr pValueInfo_native = IntPtr.Zero;
                OutgoingArrayStruct valueInfo_native;
                valueInfo_native.size = 0;
                valueInfo_native.pData = IntPtr.Zero;
                try {
                    pValueInfo_native = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(OutgoingArrayStruct)));
                    UserWord_GetPronunciations(GetObjectPtr(), pValueInfo_native, ref ex);
                    AmccException.CheckAndThrow(ex);
                    valueInfo_native = ((OutgoingArrayStruct)(Marshal.PtrToStructure(pValueInfo_native, typeof(OutgoingArrayStruct))));
                    // A size of 0 or less leaves the result as the empty array created above, and
                    // the call never returns null.
                    if ((valueInfo_native.size > 0)) {
                        IntPtr[] temp = new IntPtr[valueInfo_native.size];
                        // First copies the pointer table into a managed IntPtr array, then decodes
                        // each entry. For example, a size of 2 copies two pointers and produces
                        // two strings.
                        Marshal.Copy(valueInfo_native.pData, temp, 0, valueInfo_native.size);
                        valueInfo_qualified = new string[valueInfo_native.size];
                        for (int i = 0; (i < valueInfo_native.size); i++) {
                            valueInfo_qualified[i] = NativeStringHelper.StringFromNativeUtf8(temp[i]);
                        }
                    }
                    // The reference object is wrapped even when the array is empty, because this
                    // line sits outside the size check.
                    GenericRefObject valueInfo_refObj = new GenericRefObject(valueInfo_native.pRefObject);
                }
                finally {
                    if ((pValueInfo_native != IntPtr.Zero)) {
                        Marshal.FreeHGlobal(pValueInfo_native);
                    }
                }
                return valueInfo_qualified;
            }
            // Builds an IncomingArrayStruct from managed memory that this method owns: one UTF-8
            // buffer per string, a table of their pointers, and the structure itself. All three
            // are freed in the finally block.
            set {
                IntPtr ex = IntPtr.Zero;
                IncomingArrayStruct value_native;
                // A null value throws NullReferenceException here, before any unmanaged memory is
                // allocated.
                value_native.size = value.Length;
                value_native.pData = IntPtr.Zero;
                IntPtr value_native_out = IntPtr.Zero;
                IntPtr[] temp_native = new IntPtr[value.Length];
                try {
                    // If a conversion throws partway through, the entries not yet filled stay
                    // IntPtr.Zero, so the cleanup loop skips them.
                    for (int i = 0; (i < value.Length); i++) {
                        temp_native[i] = NativeStringHelper.NativeUtf8FromString(value[i]);
                    }
                    // Allocates the block that receives the structure. Its address, not the
                    // structure itself, is what the native setter receives.
                    value_native_out = Marshal.AllocHGlobal(Marshal.SizeOf(value_native));
                    if ((temp_native.Length > 0)) {
                        // The pointer table is sized as the pointer size times the count. For
                        // example, three strings in a 64-bit process need 8 * 3 = 24 bytes. An
                        // empty array skips this allocation and leaves pData as IntPtr.Zero with
                        // size 0.
                        value_native.pData = Marshal.AllocHGlobal((Marshal.SizeOf(temp_native[0]) * temp_native.Length));
                        Marshal.Copy(temp_native, 0, value_native.pData, temp_native.Length);
                    }
                    // fDeleteOld is false because the target was just allocated and holds no
                    // earlier structure to release.
                    Marshal.StructureToPtr(value_native, value_native_out, false);
                    UserWord_SetPronunciations(GetObjectPtr(), value_native_out, ref ex);
                    AmccException.CheckAndThrow(ex);
                }
                finally {
                    // Cleanup frees the structure block, then the pointer table, then every string
                    // buffer. Each step is guarded by a zero check, so a failure at any stage
                    // frees only what was actually allocated.
                    if ((value_native_out != IntPtr.Zero)) {
                        Marshal.FreeHGlobal(value_native_out);
                    }
                    if ((value_native.pData != IntPtr.Zero)) {
                        Marshal.FreeHGlobal(value_native.pData);
                    }
                    for (int i = 0; (i < temp_native.Length); i++) {
                        if ((temp_native[i] != IntPtr.Zero)) {
                            Marshal.FreeHGlobal(temp_native[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same string getter and setter pattern as writtenForm, routed to the spoken form entry
        /// points.
        /// </summary>
        public string spokenForm {
            get {
                IntPtr ex = IntPtr.Zero;
                string value_qualified = "";
                IntPtr pValue_native = IntPtr.Zero;
                try {
                    pValue_native = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
                    UserWord_GetSpokenForm(GetObjectPtr(), pValue_native, ref ex);
                    AmccException.CheckAndThrow(ex);
                    SingleStringStruct value_native = ((SingleStringStruct)(Marshal.PtrToStructure(pValue_native, typeof(SingleStringStruct))));
                    if ((value_native.pRefObject != IntPtr.Zero)) {
                        value_qualified = NativeStringHelper.StringFromNativeUtf8(value_native.pData);
                        GenericRefObject return_value_refObj = new GenericRefObject(value_native.pRefObject);
                    }
                }
                finally {
                    if ((pValue_native != IntPtr.Zero)) {
                        Marshal.FreeHGlobal(pValue_native);
                    }
                }
                return value_qualified;
            }
            set {
                IntPtr ex = IntPtr.Zero;
                IntPtr value_native = IntPtr.Zero;
                try {
                    value_native = NativeStringHelper.NativeUtf8FromString(value);
                    UserWord_SetSpokenForm(GetObjectPtr(), value_native, ref ex);
                    AmccException.CheckAndThrow(ex);
                }
                finally {
                    if ((value_native != IntPtr.Zero)) {
                        Marshal.FreeHGlobal(value_native);
                    }
                }
            }
        }

        /// <summary>
        /// Read-only float array. pData is read as size contiguous 32-bit floats rather than as a
        /// table of pointers.
        /// </summary>
        public float[] costs {
            get {
                IntPtr ex = IntPtr.Zero;
                float[] valueInfo_qualified = new float[0];
                IntPtr pValueInfo_native = IntPtr.Zero;
                OutgoingArrayStruct valueInfo_native;
                valueInfo_native.size = 0;
                valueInfo_native.pData = IntPtr.Zero;
                try {
                    pValueInfo_native = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(OutgoingArrayStruct)));
                    UserWord_GetCosts(GetObjectPtr(), pValueInfo_native, ref ex);
                    AmccException.CheckAndThrow(ex);
                    valueInfo_native = ((OutgoingArrayStruct)(Marshal.PtrToStructure(pValueInfo_native, typeof(OutgoingArrayStruct))));
                    if ((valueInfo_native.size > 0)) {
                        valueInfo_qualified = new float[valueInfo_native.size];
                        // Marshal.Copy fills the float array directly from native memory, so no
                        // per-element conversion is needed. For example, a size of 3 copies 12
                        // bytes.
                        Marshal.Copy(valueInfo_native.pData, valueInfo_qualified, 0, valueInfo_native.size);
                    }
                    GenericRefObject valueInfo_refObj = new GenericRefObject(valueInfo_native.pRefObject);
                }
                finally {
                    if ((pValueInfo_native != IntPtr.Zero)) {
                        Marshal.FreeHGlobal(pValueInfo_native);
                    }
                }
                return valueInfo_qualified;
            }
        }

        /// <summary>
        /// Same string getter and setter pattern as writtenForm, routed to the word class entry
        /// points.
        /// </summary>
        public string wordClass {
            get {
                IntPtr ex = IntPtr.Zero;
                string value_qualified = "";
                IntPtr pValue_native = IntPtr.Zero;
                try {
                    pValue_native = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
                    UserWord_GetWordClass(GetObjectPtr(), pValue_native, ref ex);
                    AmccException.CheckAndThrow(ex);
                    SingleStringStruct value_native = ((SingleStringStruct)(Marshal.PtrToStructure(pValue_native, typeof(SingleStringStruct))));
                    if ((value_native.pRefObject != IntPtr.Zero)) {
                        value_qualified = NativeStringHelper.StringFromNativeUtf8(value_native.pData);
                        GenericRefObject return_value_refObj = new GenericRefObject(value_native.pRefObject);
                    }
                }
                finally {
                    if ((pValue_native != IntPtr.Zero)) {
                        Marshal.FreeHGlobal(pValue_native);
                    }
                }
                return value_qualified;
            }
            set {
                IntPtr ex = IntPtr.Zero;
                IntPtr value_native = IntPtr.Zero;
                try {
                    value_native = NativeStringHelper.NativeUtf8FromString(value);
                    UserWord_SetWordClass(GetObjectPtr(), value_native, ref ex);
                    AmccException.CheckAndThrow(ex);
                }
                finally {
                    if ((value_native != IntPtr.Zero)) {
                        Marshal.FreeHGlobal(value_native);
                    }
                }
            }
        }

        /// <summary>
        /// The getter reads the float before the exception check, but returns it only if the check
        /// does not throw.
        /// </summary>
        public float wordCost {
            get {
                IntPtr ex = IntPtr.Zero;
                float returnValue = UserWord_GetWordCost(GetObjectPtr(), ref ex);
                AmccException.CheckAndThrow(ex);
                return returnValue;
            }
            set {
                IntPtr ex = IntPtr.Zero;
                UserWord_SetWordCost(GetObjectPtr(), value, ref ex);
                AmccException.CheckAndThrow(ex);
            }
        }

        /// <summary>
        /// Same string getter and setter pattern as writtenForm, routed to the note entry points.
        /// </summary>
        public string note {
            get {
                IntPtr ex = IntPtr.Zero;
                string value_qualified = "";
                IntPtr pValue_native = IntPtr.Zero;
                try {
                    pValue_native = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
                    UserWord_GetNote(GetObjectPtr(), pValue_native, ref ex);
                    AmccException.CheckAndThrow(ex);
                    SingleStringStruct value_native = ((SingleStringStruct)(Marshal.PtrToStructure(pValue_native, typeof(SingleStringStruct))));
                    if ((value_native.pRefObject != IntPtr.Zero)) {
                        value_qualified = NativeStringHelper.StringFromNativeUtf8(value_native.pData);
                        GenericRefObject return_value_refObj = new GenericRefObject(value_native.pRefObject);
                    }
                }
                finally {
                    if ((pValue_native != IntPtr.Zero)) {
                        Marshal.FreeHGlobal(pValue_native);
                    }
                }
                return value_qualified;
            }
            set {
                IntPtr ex = IntPtr.Zero;
                IntPtr value_native = IntPtr.Zero;
                try {
                    value_native = NativeStringHelper.NativeUtf8FromString(value);
                    UserWord_SetNote(GetObjectPtr(), value_native, ref ex);
                    AmccException.CheckAndThrow(ex);
                }
                finally {
                    if ((value_native != IntPtr.Zero)) {
                        Marshal.FreeHGlobal(value_native);
                    }
                }
            }
        }

        /// <summary>
        /// Backed by an int on the native side.
        /// </summary>
        public bool hidden {
            get {
                IntPtr ex = IntPtr.Zero;
                // Convert.ToBoolean maps 0 to false and any other value to true.
                bool returnValue = Convert.ToBoolean(UserWord_GetHidden(GetObjectPtr(), ref ex));
                AmccException.CheckAndThrow(ex);
                return returnValue;
            }
            set {
                IntPtr ex = IntPtr.Zero;
                // Convert.ToInt32 sends true as 1 and false as 0.
                UserWord_SetHidden(GetObjectPtr(), Convert.ToInt32(value), ref ex);
                AmccException.CheckAndThrow(ex);
            }
        }

        /// <summary>
        /// The getter delegates to isActiveForDictation(), so reading the property and calling the
        /// method use the same native call. The setter uses its own entry point.
        /// </summary>
        public bool activeForDictation {
            get {
                return isActiveForDictation();
            }
            set {
                IntPtr ex = IntPtr.Zero;
                UserWord_SetActiveForDictation(GetObjectPtr(), Convert.ToInt32(value), ref ex);
                AmccException.CheckAndThrow(ex);
            }
        }

        /// <summary>
        /// The string is converted to a temporary UTF-8 buffer that lives only for the duration of
        /// the call. The float is passed by value alongside it.
        /// </summary>
        public void addPronunciation(string arg1, float arg2) {
            IntPtr ex = IntPtr.Zero;
            IntPtr arg1_native = IntPtr.Zero;
            try {
                arg1_native = NativeStringHelper.NativeUtf8FromString(arg1);
                UserWord_AddPronunciation(GetObjectPtr(), arg1_native, arg2, ref ex);
                AmccException.CheckAndThrow(ex);
            }
            finally {
                if ((arg1_native != IntPtr.Zero)) {
                    Marshal.FreeHGlobal(arg1_native);
                }
            }
        }

        public bool isActiveForDictation() {
            IntPtr ex = IntPtr.Zero;
            bool returnValue = Convert.ToBoolean(UserWord_IsActiveForDictation(GetObjectPtr(), ref ex));
            AmccException.CheckAndThrow(ex);
            return returnValue;
        }

        /// <summary>
        /// Uses the same int-backed boolean pattern as hidden.
        /// </summary>
        public bool excludeMultipleCasings {
            get {
                IntPtr ex = IntPtr.Zero;
                bool returnValue = Convert.ToBoolean(UserWord_GetExcludeMultipleCasings(GetObjectPtr(), ref ex));
                AmccException.CheckAndThrow(ex);
                return returnValue;
            }
            set {
                IntPtr ex = IntPtr.Zero;
                UserWord_SetExcludeMultipleCasings(GetObjectPtr(), Convert.ToInt32(value), ref ex);
                AmccException.CheckAndThrow(ex);
            }
        }
    }

    /// <summary>
    /// A factory with no native pointer of its own. Its single method asks the native library to
    /// create an object and then wraps the handle it gets back.
    /// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("746AAA0A-AAC5-422D-87C9-DAA84813470C")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    public class UtilityFactory {
        [DllImportAttribute("AnyModalCaptureCLR", EntryPoint="UtilityFactory_ConstructEncryptionUtility", CallingConvention=CallingConvention.Cdecl)]
        private static extern void UtilityFactory_ConstructEncryptionUtility(ref IntPtr utility, ref IntPtr ex);

        public EncryptionUtility constructEncryptionUtility() {
            IntPtr ex = IntPtr.Zero;
            EncryptionUtility returnValue = null;
            IntPtr utility_native = IntPtr.Zero;
            // The native side writes the new object's handle into utility_native, which starts at
            // zero.
            UtilityFactory_ConstructEncryptionUtility(ref utility_native, ref ex);
            AmccException.CheckAndThrow(ex);
            // If the native side leaves the handle at zero without reporting an error, the method
            // returns null instead of a wrapper.
            if ((utility_native != IntPtr.Zero)) {
                returnValue = new EncryptionUtility(utility_native);
            }
            return returnValue;
        }
    }

    /// <summary>
    /// The delegate types below are marked ComVisible(false), which keeps them out of the COM type
    /// library. Many of them take the raising interface as the first argument and a JSON string as
    /// the second.
    /// </summary>
    [ComVisible(false)]
    public delegate void AmeSpeechControlConnectionStateChangedEventHandler(IAmeSpeechControl source, bool isConnected);

    [ComVisible(false)]
    public delegate void ApplicationModeChangedEventHandler(IAudioProducer source, string json);

    [ComVisible(false)]
    public delegate void ApplicationModeChangedHandler(IAudioConsumer source, string message);

    [ComVisible(false)]
    public delegate void AudioAlertAddDiagnosticAudioStreamEventHandler(IAudioProducer source, string json);

    [ComVisible(false)]
    public delegate void AudioAlertAudioAlertEventHandler(IAudioProducer source, string json);

    [ComVisible(false)]
    public delegate void AudioAlertAudioAvailableFromUnselectedMicrophoneEventHandler(IAudioProducer source, string json);

    [ComVisible(false)]
    public delegate void AudioAlertAudioDeviceChannelChangeEventHandler(IAudioProducer source, string json);

    [ComVisible(false)]
    public delegate void AudioAlertAudioLevelEventHandler(IAudioProducer source, string json);

    [ComVisible(false)]
    public delegate void AudioAlertDeviceStateChangedEventHandler(IAudioProducer source, string json);

    /// <summary>
    /// Carries the alert as an int rather than as a JSON string, and takes an IAudioEventSource
    /// rather than an IAudioProducer.
    /// </summary>
    [ComVisible(false)]
    public delegate void AudioAlertEventHandler(IAudioEventSource source, int alert);

    [ComVisible(false)]
    public delegate void AudioAlertSilenceDetectedEventHandler(IAudioProducer source, string json);

    [ComVisible(false)]
    public delegate void AudioAlertSpeechDetectedEventHandler(IAudioProducer source, string json);

    [ComVisible(false)]
    public delegate void AudioAlertSpeechEndedEventHandler(IAudioProducer source, string json);

    [ComVisible(false)]
    public delegate void AudioAvailableEventHandler(IRecorderEventData data);

    [ComVisible(false)]
    public delegate void AudioAvailableFromUnselectedDeviceEventHandler(IAudioConsumer source);

    [ComVisible(false)]
    public delegate void AudioAvailableFromUnselectedMicrophoneEventHandler(IAudioEventSource source, string unselectedMicrophoneDeviceName);

    /// <summary>
    /// One of the few handlers here with no source argument. It receives only an int and a string.
    /// </summary>
    [ComVisible(false)]
    public delegate void AudioCanceledEventHandler(int arg1, string arg2);

    [ComVisible(false)]
    public delegate void AudioDeviceChannelChangeEventHandler(IAudioEventSource source, string deviceName, string newDeviceChannelName);

    [ComVisible(false)]
    public delegate void AudioFinalizedEventHandler(IRecorderEventData data);

    /// <summary>
    /// Takes no arguments at all.
    /// </summary>
    [ComVisible(false)]
    public delegate void AudioInitializedEventHandler();

    [ComVisible(false)]
    public delegate void AudioLevelEventHandler(IAudioEventSource source, float value);

    [ComVisible(false)]
    public delegate void AudioMarkerReachedEventHandler(IAsyncRecognizer source, string markerId);

    [ComVisible(false)]
    public delegate void AudioResumedEventHandler(IRecorderEventData data);

    [ComVisible(false)]
    public delegate void AudioSourceSetEventHandler(IAsyncRecognizer source, ISampleStream uncutStream);

    [ComVisible(false)]
    public delegate void CancelAudioProcessingEventHandler(IAudioProducer source, string json);

    /// <summary>
    /// The only enum in this file marked COM-visible with a fixed GUID. Its values run from 0 to 4
    /// without gaps.
    /// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("F3412317-A845-4912-B71A-1386DE09FAF9")]
    public enum CdsPropertyTypes {

        STRING = 0,

        INT = 1,

        FLOAT = 2,

        BOOLEAN = 3,

        OBJECT = 4,
    }

    [ComVisible(false)]
    public delegate void CommandExecutedEventHandler(IAmeSpeechControl source, IAsyncResult result);

    [ComVisible(false)]
    public delegate void CommandFailedEventHandler(IAmeSpeechControl source, IAsyncResult result, string errorMessage);

    [ComVisible(false)]
    public delegate void ConfigurationRequestEventHandler(IAudioConsumer source, string json);

    [ComVisible(false)]
    public delegate void ConnectedDeviceListRequestEventHandler(IAudioProducer source, string json);

    [ComVisible(false)]
    public delegate void ConnectedDeviceVuDataRequestEventHandler(IAudioProducer source, string json);

    [ComVisible(false)]
    public delegate void ConnectionStateChangedEventHandler(IAsyncRecognizer source);

    /// <summary>
    /// Values are numbered explicitly, from 0 to 5.
    /// </summary>
    public enum ConversationConnectionState {

        UNKNOWN = 0,

        DISCONNECTED = 1,

        CONNECTING = 2,

        CONNECTED = 3,

        DISCONNECTING = 4,

        STATE_ERROR = 5,
    }

    [ComVisible(false)]
    public delegate void ConversationConnectionStateChangedEventHandler(IConversation source, ConversationConnectionStateChangedEventArgs args);

    [ComVisible(false)]
    public delegate void ConversationDeviceAudioAlertEventHandler(IConversationDevice source, ConversationDeviceAudioAlertEventArgs args);

    [ComVisible(false)]
    public delegate void ConversationDeviceAudioLevelEventHandler(IConversationDevice source, ConversationDeviceAudioLevelEventArgs args);

    [ComVisible(false)]
    public delegate void ConversationDeviceConnectionStateChangedEventHandler(IConversationDevice source, ConversationDeviceConnectionStateChangedEventArgs args);

    [ComVisible(false)]
    public delegate void ConversationDeviceConversationStreamAvailableEventHandler(IConversationDevice source, ConversationDeviceConversationStreamAvailableEventArgs args);

    public enum ConversationDeviceLocation {

        INVALID = 0,

        LOCAL_DEVICE = 1,

        AUDIO_CONSUMER = 2,

        TEST_DEVICE = 3,
    }

    [ComVisible(false)]
    public delegate void ConversationDeviceRecordingStateChangedEventHandler(IConversationDevice source, ConversationDeviceRecordingStateChangedEventArgs args);

    public enum ConversationDeviceType {

        INVALID = 0,

        RECORDING = 1,

        PLAYBACK = 2,
    }

    /// <summary>
    /// The two values here are not consecutive: the invalid marker is -1, and the only named format
    /// is 2.
    /// </summary>
    public enum ConversationEncodedAudioFormat {

        ENCODEDAUDIOFORMAT_INVALID = -1,

        ENCODEDAUDIOFORMAT_OGG_OPUS = 2,
    }

    public enum ConversationErrorType {

        NO_ERROR_OCCURRED = 0,

        AUDIO_DEVICE_ERROR = 1,

        CONFIG_ERROR = 2,

        AUDIO_RELAY_ERROR = 3,

        CONVERSATION_DEVICE_ERROR = 4,
    }

    [ComVisible(false)]
    public delegate void ConversationRecordingStateChangedEventHandler(IConversation source, ConversationRecordingStateChangedEventArgs args);

    [ComVisible(false)]
    public delegate void CustomConsumerMessageReceivedEventHandler(IAudioConsumer source, string message);

    [ComVisible(false)]
    public delegate void CustomProducerMessageReceivedEventHandler(IAudioProducer source, string json);

    [ComVisible(false)]
    public delegate void DeviceButtonPressedEventHandler(IAudioConsumer source, string json);

    [ComVisible(false)]
    public delegate void DeviceConnectedEventHandler(IAudioConsumer source, string json);

    [ComVisible(false)]
    public delegate void DeviceDisconnectedEventHandler(IAudioConsumer source, string json);

    [ComVisible(false)]
    public delegate void DeviceStateChangedEventHandler(IAudioEventSource source, int value);

    /// <summary>
    /// A read-only view of an action. Its identifiers, times and failure reason are exposed as
    /// strings, and its type, state and retry count as ints. It inherits IRefObject and
    /// IDisposable, so implementers also carry a native reference and can be disposed.
    /// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("087DB35D-D898-49C6-9944-C5DD39A44E9B")]
    public interface IAction : IRefObject, System.IDisposable {

        string actionId {
            get;
        }

        int actionType {
            get;
        }

        string audioCreateTime {
            get;
        }

        string displayName {
            get;
        }

        string failureReason {
            get;
        }

        string finalizedTime {
            get;
        }

        string jobId {
            get;
        }

        int retryCount {
            get;
        }

        int state {
            get;
        }

        /// <summary>
        /// Lets callers subscribe to changes of the int state exposed above.
        /// </summary>
        event StateChangedEventHandler stateChanged;

        /// <summary>
        /// The only member of the interface that acts on the action rather than reading it.
        /// </summary>
        void abandon();
    }
}
