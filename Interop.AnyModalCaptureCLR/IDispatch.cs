/*
 * Declares the standard COM IDispatch interface under its well-known IID, with an IUnknown-based
 * layout. The four methods map, in order, onto the IDispatch vtable slots that follow IUnknown's,
 * so reordering them would call the wrong native method. It is internal.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00020400-0000-0000-C000-000000000046")]
    internal interface IDispatch
    {
         int GetTypeInfoCount(out int Count);
         
         int GetTypeInfo([MarshalAs(UnmanagedType.U4)] int iTInfo, [MarshalAs(UnmanagedType.U4)] int lcid, out System.Runtime.InteropServices.ComTypes.ITypeInfo typeInfo);
         
         /// <summary>
         /// rgsNames is marshalled as an array of wide-string pointers, and rgDispId receives one
         /// DISPID per name, so it needs at least cNames elements.
         /// </summary>
         int GetIDsOfNames(ref Guid riid, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] rgsNames, int cNames, int lcid, [MarshalAs(UnmanagedType.LPArray)] int[] rgDispId);
         
         /// <summary>
         /// lcid is a uint here but an int in the other methods; both marshal as 32-bit values.
         /// </summary>
         int Invoke(int dispIdMember, ref Guid riid, uint lcid, ushort wFlags, ref System.Runtime.InteropServices.ComTypes.DISPPARAMS pDispParams, out object pVarResult, ref System.Runtime.InteropServices.ComTypes.EXCEPINFO pExcepInfo, out uint pArgErr);
    }
}
