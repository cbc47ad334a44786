/*
 * Declares a document that returns its content as an XML string through cdaXml and hands out an
 * IInputStream for a given string argument.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("B9EBC3C0-2E74-4E23-8883-2569C2077E3F")]
    public interface ICiaeDocument : IRefObject, IDisposable
    {
        string cdaXml { get; }
        IInputStream getAudioStream(string arg1);
    }
}
