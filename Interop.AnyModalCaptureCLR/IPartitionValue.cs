/*
 * Groups an alias, an external id, an IEntityName, an IObjectId and an ICdsProperty content array,
 * all read-write.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("78E8255B-3E25-4C20-8889-0C7E086078A3")]
    public interface IPartitionValue : IRefObject, IDisposable
    {
        string alias { get; set; }
        ICdsProperty[] content { get; set; }
        string externalId { get; set; }
        IEntityName name { get; set; }
        IObjectId objectId { get; set; }
    }
}
