/*
 * Minimal RefObject wrapper that takes over native owner pointers returned inside result structs.
 */
using System;
using System.Runtime.InteropServices;
namespace Interop.AnyModalCaptureCLR;

[ComVisible(false)]
public class GenericRefObject : RefObject
{

    public GenericRefObject(nint objP)
        : base(objP)
    {
    }
    ~GenericRefObject() { Dispose(false); }
}
