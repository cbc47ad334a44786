/*
 * Declares a disposable record of four read-write strings that ICloudFactory builds and
 * ICloudRecognizerConfiguration holds as clientDetails.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("944D5E0E-4A87-443A-B307-3B3A0A46541C")]
    public interface IClientDetails : IRefObject, IDisposable
    {
        string account { get; set; }
        string fdUsername { get; set; }
        string fdVersion { get; set; }
        string machineName { get; set; }
    }
}
