/*
 * Describes one engine endpoint by address and port, plus server id, server name and a JSON
 * attributes string. ICloudFactory builds these.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("D3611172-9AC3-4264-BF9D-AF395C4524A1")]
    public interface IDictationEngineInfo : IRefObject, IDisposable
    {
        string address { get; set; }
        int port { get; set; }
        string serverId { get; set; }
        string serverName { get; set; }
        string attributesJson { get; set; }
    }
}
