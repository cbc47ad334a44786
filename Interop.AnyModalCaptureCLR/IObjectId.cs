/*
 * An identifier made of root and extension strings, with checks against another root string and
 * for being a group.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("B75BEC8B-85A7-4058-9A70-C723BA3D4B4D")]
    public interface IObjectId : IRefObject, IDisposable
    {
        string extension { get; }
        string root { get; }
        bool isBranchOf(string otherCdsRoot);
        bool isGroup();
    }
}
