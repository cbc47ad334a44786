/*
 * Holds a name as a settable array of IEntityNamePart, alongside read-only first, middle and last
 * name strings.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("2B011B8F-A9C1-420F-9E08-3C9D80FE46F4")]
    public interface IEntityName : IRefObject, IDisposable
    {
        IEntityNamePart[] entityNamePart { get; set; }
        string firstName { get; }
        string lastName { get; }
        string middleName { get; }
    }
}
