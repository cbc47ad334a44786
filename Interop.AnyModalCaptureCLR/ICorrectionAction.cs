/*
 * Pairs a read-write int code with a read-write IUserWord.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("493752F5-163F-43D2-9B27-F5BDA09846BC")]
    public interface ICorrectionAction : IRefObject, IDisposable
    {
        int code { get; set; }
        IUserWord word { get; set; }
    }
}
