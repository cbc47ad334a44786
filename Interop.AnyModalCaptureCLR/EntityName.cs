/*
 * Managed wrapper over a native name made of typed parts. The entityNamePart getter asks native
 * code for an array of part pointers, wraps each in an EntityNamePart and releases the array's
 * owner; the setter sends the parts' native pointers back in a temporary array. firstName,
 * middleName and lastName are derived on the managed side by filtering those parts on partType, so
 * each read fetches the whole array again and makes one native call per part.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
namespace Interop.AnyModalCaptureCLR;

[ComVisible(true)]
[Guid("8EBD5C96-C2A8-4541-96E0-1793691C7CB7")]
[ClassInterface(ClassInterfaceType.None)]
public class EntityName : RefObject, IEntityName
{
    [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
    private static extern void EntityName_GetEntityNamePart(nint self, nint pValueInfo, ref nint pEx);
    [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
    private static extern void EntityName_SetEntityNamePart(nint self, nint value, ref nint pEx);

    public EntityName(nint objP)
        : base(objP)
    {
    }
    ~EntityName() { Dispose(false); }
    /// <summary>
    /// Part-type codes compared with EntityNamePart.partType; the string comparison is exact and
    /// case-sensitive.
    /// </summary>
    private const string GIV = "GIV";
    private const string FAM = "FAM";
    public string firstName
    {
        get
        {
            IEntityNamePart[] parts = this.entityNamePart;
            if (parts == null)
            { return null; }
            return parts.Where(p => p.partType == GIV).FirstOrDefault()?.text;
        }
    }
    /// <summary>
    /// Second GIV part, or null when fewer than two exist; for parts GIV Ana, GIV Maria, FAM Lopez,
    /// firstName is Ana, middleName Maria and lastName Lopez.
    /// </summary>
    public string middleName
    {
        get
        {
            IEntityNamePart[] parts = this.entityNamePart.Where(p => p.partType == GIV).ToArray();
            if (parts.Length <= 1)
            { return null; }
            return parts[1].text;
        }
    }
    public string lastName
    {
        get
        {
            IEntityNamePart[] parts = this.entityNamePart;
            if (parts == null)
            { return null; }
            return parts.Where(p => p.partType == FAM).FirstOrDefault()?.text;

        }
    }
    public IEntityNamePart[] entityNamePart {
        get {

            nint exceptionPtr = IntPtr.Zero;
            EntityNamePart[] retValue = new EntityNamePart[0];
            nint nativePstr = IntPtr.Zero;
            OutgoingArrayStruct outStruct = new OutgoingArrayStruct();
            outStruct.size = 0;
            outStruct.pData = IntPtr.Zero;
            try {
                nativePstr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(OutgoingArrayStruct)));
                EntityName_GetEntityNamePart(GetObjectPtr(), nativePstr, ref exceptionPtr);
                AmccException.CheckAndThrow(exceptionPtr);
                outStruct = (OutgoingArrayStruct)Marshal.PtrToStructure(nativePstr, typeof(OutgoingArrayStruct));
                // A size of zero leaves the empty array; otherwise the pointer table is copied out
                // and each pointer becomes its own EntityNamePart.
                if (outStruct.size > 0) {
                    IntPtr[] refObjects = new IntPtr[outStruct.size];
                    Marshal.Copy(outStruct.pData, refObjects, 0, outStruct.size);
                    retValue = new EntityNamePart[outStruct.size];
                    for (int i = 0; i < outStruct.size; i++)
                    {
                        retValue[i] = new EntityNamePart(refObjects[i]);
                    }
                }
                new GenericRefObject(outStruct.pRefObject);  //Transfer ownership of the object to GC. It should already be 1 for any incoming struct. Doing this to cleanup the reference count.
            }
            finally {
                if (nativePstr != IntPtr.Zero) Marshal.FreeHGlobal(nativePstr);
            }
            return retValue;
        }
        // A null value fails at value.Length before any native memory is allocated.
        set {
            nint exceptionPtr = IntPtr.Zero;
            IncomingArrayStruct inStruct = new IncomingArrayStruct();
            inStruct.size = value.Length;
            inStruct.pData = IntPtr.Zero;
            nint nativePstr = IntPtr.Zero;
            IntPtr[] refObjects = new IntPtr[value.Length];
            for(int i=0; i<value.Length;i++) {
                refObjects[i] = RefObject.GetObjectPtr(value[i]);
            }
            try {
                inStruct.pData = Marshal.AllocHGlobal(Marshal.SizeOf<IntPtr>() * refObjects.Length);
                nativePstr = Marshal.AllocHGlobal(Marshal.SizeOf<IncomingArrayStruct>(inStruct)); //shortcut for sizeof if we don't need unique sizes
                Marshal.Copy(refObjects, 0, inStruct.pData, refObjects.Length);
                // fDeleteOld is false because the target buffer is freshly allocated and holds no
                // earlier structure to release.
                Marshal.StructureToPtr(inStruct, nativePstr, false);
                EntityName_SetEntityNamePart(GetObjectPtr(), nativePstr, ref exceptionPtr);
                AmccException.CheckAndThrow(exceptionPtr);
            }
            finally {
                // Both the struct and the pointer table are freed once the call returns, so native
                // code must copy the pointers if it keeps them.
                if (nativePstr != IntPtr.Zero) Marshal.FreeHGlobal(nativePstr);
                if (inStruct.pData != IntPtr.Zero) Marshal.FreeHGlobal(inStruct.pData);
            }
        }
    }
    /// <summary>
    /// Null parts become empty text, so a missing middle name yields two spaces, as in Ana  Lopez.
    /// </summary>
    public override string ToString()
    {
        return firstName + " " + middleName + " " + lastName;
    }
}
