/*
 * One entry of IEntityName.entityNamePart, made of read-write partType and text strings.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("089C94B5-F063-4C5A-94B3-C8A216E53582")]
    public interface IEntityNamePart : IRefObject, IDisposable
    {
        string partType { get; set; }
        string text { get; set; }
    }
}
