using Newtonsoft.Json;
using FDScriptingContract.Models;
using System;

namespace ApplicationInterfaceLib.Core
{
    // All public methods and properties must be ComVisible, or the data array accessible to section scripts
    // will not be accessible in the client macros'
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class AppWindowData : IAppWindowData
    {
        public IntPtr WindowHandle { get; }
        public uint ProcessId { get; }
        public string ProcessName { get; }
        public string RealClassName { get; }
        public string TopWindowTitle { get; }
        public IntPtr TopWindowHandle { get; }

        /// <summary>
        /// Every value is fixed here; the properties have getters only, so an instance never
        /// changes after construction.
        /// </summary>
        public AppWindowData(IntPtr windowHandle, uint processId, string processName, string realClassName,
            string topWindowTitle, IntPtr topWindowHandle)
        {
            WindowHandle = windowHandle;
            ProcessId = processId;
            ProcessName = processName;
            RealClassName = realClassName;
            TopWindowTitle = topWindowTitle;
            TopWindowHandle = topWindowHandle;
        }

        public string ToJsonString()
        {
            // Json.NET writes every public property, so adding a public member here also adds it
            // to this JSON.
            return JsonConvert.SerializeObject(this);
        }
    }
}
