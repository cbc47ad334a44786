// Stand-in for Xamarin.Mac (macOS host): the accessibility of this program's own windows and views,
// as AppKit serves it to the system, and what this program hears when another application comes to
// the front. The system-library stand-in (stubs/MacSystemLibraries) asks here about the elements of
// this process: the application (token 0), its windows and views (their handles). The application is
// the focused one while it is active and one of its windows is key.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    internal static class SelfAccessibility
    {
        const int None = -1, Element = 0, Text = 1, Number = 2;

        /// <summary>Registered with the system-library stand-in as it is loaded.</summary>
        internal static unsafe void Register(IntPtr library)
        {
            if (NativeLibrary.TryGetExport(library, "MacStandIn_SetSelfHandlers", out var set))
                ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, void>)set)(
                    (IntPtr)(delegate* unmanaged[Cdecl]<long, IntPtr, IntPtr, int, long*, int>)&Read,
                    (IntPtr)(delegate* unmanaged[Cdecl]<int, IntPtr, void>)&Activated);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        static unsafe int Read(long token, IntPtr attribute, IntPtr buf, int buflen, long* value)
        {
            try
            {
                var element = token == 0 ? NSApplication.SharedApplication : HandleTable.Lookup((IntPtr)token);
                switch (Answer(element, Marshal.PtrToStringUTF8(attribute)))
                {
                    case NSApplication _:
                        *value = 0;
                        return Element;
                    case NSObject o:
                        *value = (long)o.Handle;
                        return Element;
                    case string s:
                        var bytes = System.Text.Encoding.UTF8.GetBytes(s);
                        *value = bytes.Length;
                        if (bytes.Length < buflen)
                        {
                            Marshal.Copy(bytes, 0, buf, bytes.Length);
                            Marshal.WriteByte(buf, bytes.Length, 0);
                        }
                        return Text;
                    case bool b:
                        *value = b ? 1 : 0;
                        return Number;
                }
            }
            catch (Exception) { }
            return None;
        }

        static object Answer(object element, string attribute)
        {
            var app = NSApplication.SharedApplication;
            switch (element)
            {
                case NSApplication _:
                    switch (attribute)
                    {
                        case "AXRole": return "AXApplication";
                        case "AXTitle": return NSRunningApplication.CurrentApplication.LocalizedName ?? System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                        case "AXFrontmost": return app.Active && app.KeyWindow != null;
                        case "AXFocusedWindow":
                        case "AXMainWindow": return app.KeyWindow;
                        case "AXFocusedUIElement": return app.KeyWindow?.FirstResponder as NSView ?? (object)app.KeyWindow;
                    }
                    break;
                case NSWindow window:
                    switch (attribute)
                    {
                        case "AXRole": return "AXWindow";
                        case "AXTitle": return window.Title;
                        case "AXIdentifier": return window.Identifier;
                        case "AXParent": return app;
                        case "AXWindow":
                        case "AXTopLevelUIElement": return window;
                    }
                    break;
                case NSView view:
                    switch (attribute)
                    {
                        case "AXRole":
                            return view is NSTextView ? "AXTextArea" : view is NSTextField field ? (field.Editable ? "AXTextField" : "AXStaticText")
                                : view is NSButton ? "AXButton" : "AXGroup";
                        case "AXIdentifier": return view.AccessibilityIdentifier;
                        case "AXValue": return view is NSTextView text ? text.Value : (view as NSTextField)?.StringValue;
                        case "AXParent": return (object)view.Superview ?? view.Window;
                        case "AXWindow":
                        case "AXTopLevelUIElement": return view.Window;
                    }
                    break;
            }
            return null;
        }

        /// <summary>Another application came to the front: this one is no longer active.</summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        static void Activated(int pid, IntPtr name)
        {
            try
            {
                if (pid != Environment.ProcessId)
                {
                    NSApplication.SharedApplication.Deactivate();
                    NSRunningApplication.ForProcess(pid, Marshal.PtrToStringUTF8(name)).PostActivated();
                }
            }
            catch (Exception) { }
        }
    }
}
