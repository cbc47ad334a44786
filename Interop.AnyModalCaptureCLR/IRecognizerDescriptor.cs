/*
 * Read-only description of a recognizer: id, channel, domain and language strings plus int major
 * and minor versions.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("CB7926BE-C6D3-4300-A85A-DF0956C58A8C")]
    public interface IRecognizerDescriptor : IRefObject, IDisposable
    {
        string channel  {  get; }
        string domain  {  get; }
        string language  {  get; }
        int majorVersion  {  get; }
        int minorVersion  {  get; }
        string recognizerId  {  get; }
    }
}
