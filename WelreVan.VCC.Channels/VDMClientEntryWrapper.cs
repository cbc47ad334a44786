using System.Runtime.InteropServices;

namespace WelreVan.VCC.Channels
{
    /// <summary>
    /// This file contains all VdmClientEntry wrapper uses.
    /// </summary>
    internal static class VdmClientEntryWrapper
    {

        /// <summary>
        /// Cdecl to match the native exports. The delegate instance must stay referenced for as
        /// long as native code may call it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void LogCallback(int level, string message);




        /// <summary>
        /// Passed as plain ints to every native call, so these values must match the library's
        /// numbering.
        /// </summary>
        internal enum ChannelEnum
        {
            ClientWelreVanVirtualChannel = 1,
            SsoWelreVanVirtualChannel = 2,
            AudioWelreVanVirtualChannel = 3
        }

        internal enum LogLevel
        {
            Debug = 0,
            Info = 1,
            Warn = 2,
            Error = 3
        }


        [DllImport("vdmClientEntry", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void VdmSetLogCallback( [MarshalAs(UnmanagedType.FunctionPtr)] LogCallback callback);

        [DllImport("vdmClientEntry", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int VdmIsChannelReady(int channelEnum, uint procId);


        /// <summary>
        /// The bool comes back as one byte. length is the buffer capacity on input and the byte
        /// count on output.
        /// </summary>
        [DllImport("vdmClientEntry", CallingConvention =CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool VdmReadFromChannel(int channelEnum, uint procId, [Out] byte[] lpBuffer, ref ushort length);

        [DllImport("vdmClientEntry", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int VdmWriteToChannel(int channelEnum, uint procId, byte[] lpBuffer, ushort length);

        [DllImport("vdmClientEntry", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void VdmClientDisconnect(int channelEnum);
    }
}
