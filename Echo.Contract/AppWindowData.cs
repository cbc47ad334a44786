/*
 * Holds an immutable description of one window of a running process: process id and name, the
 * top-level and own window handles, title, class name, text and a listen flag. The constructor
 * rejects a missing process id or name and turns a null class name, title or text into an empty
 * string. Equality uses only process id, text, window handle and title, so values that differ only
 * in process name, class name, top handle or the flag still count as equal.
 */
using System;

namespace Echo.Contract
{
    public struct AppWindowData : IEquatable<AppWindowData>
    {
        public AppWindowData(
            string processId,
            string processName,
            IntPtr topWindowHandle,
            IntPtr windowHandle,
            string windowTitle,
            string realClassName,
            string text,
            bool listenToThisHostAppWindow)
        {
            // Process id and name are the only required strings, and an empty string fails just as
            // null does.
            if (string.IsNullOrEmpty(processId))
            {
                throw new ArgumentException("processId is null or empty.", nameof(processId));
            }

            if (string.IsNullOrEmpty(processName))
            {
                throw new ArgumentException("processName is null or empty.", nameof(processName));
            }

            // Values built through this constructor therefore never hold null in these three
            // strings.
            if (realClassName == null)
            {
                realClassName = string.Empty;
            }

            if (windowTitle == null)
            {
                windowTitle = string.Empty;
            }

            if (text == null)
            {
                text = string.Empty;
            }

            RealClassName = realClassName;
            ProcessName = processName;
            WindowTitle = windowTitle;
            Text = text;
            ProcessId = processId;
            TopWindowHandle = topWindowHandle;
            WindowHandle = windowHandle;
            ListenToThisHostAppWindow = listenToThisHostAppWindow;
        }

        public string RealClassName { get; }

        public string ProcessName { get; }

        public string WindowTitle { get; }

        public string Text { get; }

        public string ProcessId { get; }

        public IntPtr TopWindowHandle { get; }

        public IntPtr WindowHandle { get; }

        public bool ListenToThisHostAppWindow { get; }

        public bool Equals(AppWindowData other)
        {
            // Strings compare by value with ==, and the handles compare by their pointer value.
            return ProcessId == other.ProcessId &&
                   Text == other.Text &&
                   WindowHandle == other.WindowHandle &&
                   WindowTitle == other.WindowTitle;
        }

        public override bool Equals(object obj)
        {
            return obj is AppWindowData && Equals((AppWindowData)obj);
        }

        public static bool operator ==(AppWindowData windowData1,
            AppWindowData windowData2)
        {
            return windowData1.Equals(windowData2);
        }

        public static bool operator !=(AppWindowData windowData1,
            AppWindowData windowData2)
        {
            return !windowData1.Equals(windowData2);
        }

        public override int GetHashCode()
        {
            // Hashing only Text stays consistent with Equals: equal values share Text and so share
            // a hash, while values with the same text but different ids merely collide.
            return Text.GetHashCode();
        }
    }
}
