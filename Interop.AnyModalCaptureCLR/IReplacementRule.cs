/*
 * A replacement from sourceText to targetText with a note and a hidden flag; IUserSettings stores
 * and looks these up.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("9A9DDFED-E3DF-4D63-B090-DF74D72C5A0C")]
    public interface IReplacementRule : IRefObject, IDisposable
    {
        bool hidden { get; set; }
        string note { get; set; }
        string sourceText { get; set; }
        string targetText { get; set; }
    }
}
