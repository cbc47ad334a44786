using System;
using System.Runtime.InteropServices;

namespace FDScriptingContract.Models
{
    /// <summary>
    /// IAppWindowData interface representing various window data as Type javascript objects
    /// </summary>
    [ComVisible(true)]
    public interface IAppWindowData
    {
        /// <summary>
        /// Get the window process id
        /// </summary>
        uint ProcessId { get; }

        /// <summary>
        /// Get the window exe name
        /// </summary>
        string ProcessName { get; }

        /// <summary>
        /// Get the window class name
        /// </summary>
        string RealClassName { get; }

        /// <summary>
        /// Get top-level window handle
        /// </summary>
        IntPtr TopWindowHandle { get; }

        /// <summary>
        /// Get top-level window title name
        /// </summary>
        string TopWindowTitle { get; }

        /// <summary>
        /// Get top/embedded window handle
        /// </summary>
        IntPtr WindowHandle { get; }

        /// <summary>
        /// Return a JSON string containing the data
        /// </summary>
        /// <returns></returns>
        string ToJsonString();
    }
}
