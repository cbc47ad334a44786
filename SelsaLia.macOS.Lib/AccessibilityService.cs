/*
 * Wraps the macOS Accessibility C API through P/Invoke so the program can read and change the UI
 * of other applications: the focused application and element, selected text and its range, caret
 * bounds, text values, child elements, windows, focus and window state. Most methods pass raw
 * AXUIElement pointers around as IntPtr and turn attribute values into strings, rectangles or
 * ranges. State is shared through a lazily created system-wide element per instance, a static map
 * from process id to observer, and a static flag that keeps the permission alert to one attempt
 * per process. Reads on elements that belong to this same process are re-run on the main UI thread
 * when called from another thread. Callers are expected to pass CheckAccessibility or IsEnabled
 * before relying on other calls, and ObserveFocusedUIElementChanged pairs with
 * UnobserverFocusedUIElementChanged on the same application element.
 */
using AppKit;
using ApplicationControl.Core;
using CoreFoundation;
using CoreGraphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Foundation;
using log4net;
using ObjCRuntime;

namespace SelsaLia.macOS.Lib
{

    public class AccessibilityService
    {

        /// <summary>
        /// Recursion limit checked by GetPageContents and GetTextDescendant: the start element is
        /// depth 0 and a call at depth 100 or more returns nothing, so children are read for at
        /// most 100 levels.
        /// </summary>
        const long MaxDepthOfSearch = 100;
        static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The AX imports return an AXError status as int, and callers treat 0 as success; every
        /// import binds to the framework by the absolute path constants declared further down.
        /// </summary>
        [DllImport(AppServicesLibrary)]
        public static extern bool AXIsProcessTrustedWithOptions(IntPtr options);

        [DllImport(AppServicesLibrary)]
        public static extern IntPtr AXUIElementCreateSystemWide();

        [DllImport(AppServicesLibrary)]
        public static extern void AXUIElementCopyAttributeNames(IntPtr element, ref IntPtr attrNames);

        [DllImport(AppServicesLibrary)]
        public static extern int AXUIElementCopyAttributeValue(IntPtr element, IntPtr attribute, ref IntPtr value);

        [DllImport(AppServicesLibrary)]
        public static extern int AXUIElementCopyAttributeValue(IntPtr element, IntPtr attribute, ref NSString value);

        /// <summary>
        /// Used with the AXBoundsForRange attribute, where rangeValue is an AXValue that wraps a
        /// CFRange and the result is an AXValue that wraps a CGRect.
        /// </summary>
        [DllImport(AppServicesLibrary)]
        public static extern int AXUIElementCopyParameterizedAttributeValue(IntPtr element, IntPtr attribute, IntPtr rangeValue, ref IntPtr stringValue);

        [DllImport(AppServicesLibrary)]
        public static extern int AXUIElementSetAttributeValue(IntPtr element, IntPtr attribute, IntPtr value);

        [DllImport(AppServicesLibrary)]
        public static extern int AXUIElementSetAttributeValue(IntPtr element, IntPtr attribute, bool value);

        [DllImport(AppServicesLibrary)]
        public static extern int AXUIElementPerformAction(IntPtr element, IntPtr action);

        [DllImport(AppServicesLibrary)]
        static extern int AXUIElementSetMessagingTimeout(IntPtr element, float timeout);

        [DllImport(AppServicesLibrary)]
        public static extern int AXUIElementCopyElementAtPosition(IntPtr application, float x, float y, ref IntPtr element);

        /// <summary>
        /// Reads up to MaxValues entries of an array attribute starting at index; GetChildren and
        /// GetWindowsOfApplication pass 0 and 1000, so at most 1000 children or windows are
        /// returned.
        /// </summary>
        [DllImport(AppServicesLibrary)]
        static extern int AXUIElementCopyAttributeValues(IntPtr element, IntPtr attribute, int index, int MaxValues, ref IntPtr windows);

        [DllImport(AppServicesLibrary)]
        public static extern int AXObserverAddNotification(IntPtr observer, IntPtr element, IntPtr notification, IntPtr data);

        [DllImport(AppServicesLibrary)]
        public static extern int AXObserverRemoveNotification(IntPtr observer, IntPtr element, IntPtr notification);

        /// <summary>
        /// The definition of an observer notification handler, called by Core Serives when a subscribed notification is delivered.
        /// </summary>
        /// <param name="observer">A pointer to the AXUIElement object whose notifications are being observed.</param>
        /// <param name="element">A pointer to the AXUIElement object which has received the notification.</param>
        /// <param name="notificationName">The name of the notification that has been delivered.</param>
        /// <param name="data">Additional information related to notifications delivered for AXUIElement objects.</param>
        public delegate void AXObserverCallBack(IntPtr observer, IntPtr element, IntPtr notificationName, IntPtr data);

        /// <summary>
        /// The delegate is marshaled to a native function pointer, so the caller has to keep the
        /// delegate instance referenced for as long as the observer stays registered, or the
        /// garbage collector may reclaim it.
        /// </summary>
        [DllImport(AppServicesLibrary)]
        public static extern int AXObserverCreate(int pid, AXObserverCallBack callBack, ref IntPtr observer);

        [DllImport(AppServicesLibrary)]
        public static extern int AXUIElementGetPid(IntPtr element, ref int pid);

        [DllImport(AppServicesLibrary)]
        public static extern IntPtr AXUIElementCreateApplication(int pid);

        [DllImport(AppServicesLibrary)]
        public static extern IntPtr AXObserverGetRunLoopSource(IntPtr observer);

        /// <summary>
        /// In this class the type code always matches the struct it fills: 1 for CGPoint, 2 for
        /// CGSize, 3 for CGRect and 4 for a range.
        /// </summary>
        [DllImport(AppServicesLibrary)]
        public static extern bool AXValueGetValue(IntPtr value, int typeEnum, ref IntPtr refValue);

        [DllImport(AppServicesLibrary)]
        public static extern bool AXValueGetValue(IntPtr value, int typeEnum, ref NSRange refValue);

        [DllImport(AppServicesLibrary)]
        public static extern bool AXValueGetValue(IntPtr value, int typeEnum, ref CGRect refValue);

        [DllImport(AppServicesLibrary)]
        public static extern bool AXValueGetValue(IntPtr value, int typeEnum, ref CGPoint refValue);

        [DllImport(AppServicesLibrary)]
        public static extern bool AXValueGetValue(IntPtr value, int typeEnum, ref CGSize refValue);

        [DllImport(AppServicesLibrary)]
        public static extern bool AXValueGetValue(IntPtr value, int typeEnum, ref NSArray refValue);

        /// <summary>
        /// Takes a pointer to the struct to pack; callers pass the address of a local CFRange with
        /// type code 4.
        /// </summary>
        [DllImport(AppServicesLibrary)]
        public static extern IntPtr AXValueCreate(int typeEnum, IntPtr value);

        [DllImport(AppServicesLibrary)]
        public static extern IntPtr AXValueCreate(int typeEnum, NSRange value);

        [DllImport(AppServicesLibrary)]
        public static extern IntPtr AXValueCreate(int typeEnum, CFRange value);

        [DllImport(CoreFoundationLibrary)]
        static extern int CFDataGetLength(IntPtr handle);

        [DllImport(CoreFoundationLibrary)]
        static extern int CFDataGetBytes(IntPtr handle, CFRange range, IntPtr buffer);

        /// <summary>
        /// Absolute framework paths, so DllImport loads the system framework binaries directly
        /// rather than searching library paths.
        /// </summary>
        public const string AppServicesLibrary = "/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices";
        public const string CoreGraphicsLibrary = "/System/Library/Frameworks/CoreGraphics.Framework/CoreGraphics";
        public const string CoreFoundationLibrary = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";

        /// <summary>
        /// Static, so the permission alert in CheckAccessibility is attempted at most once per
        /// process, no matter how many instances exist.
        /// </summary>
        static bool _enableAttempted;

        public bool IsEnabled(bool forcePrompt = false)
        {
            // The options dictionary holds one entry whose key is the trusted-check prompt option
            // and whose value is the boxed forcePrompt flag; with true the system may show its own
            // prompt when the process is not yet trusted.
            NSObject[] keys = { NSObject.FromObject("AXTrustedCheckOptionPrompt") };
            return AXIsProcessTrustedWithOptions(NSDictionary.FromObjectsAndKeys(new[] { NSObject.FromObject(forcePrompt) }, keys).Handle);
        }

        /// <summary>
        /// Cached system-wide element for this instance, created on first read of SystemUIElement
        /// and reused afterwards.
        /// </summary>
        IntPtr _systemUIElement = IntPtr.Zero;

        public IntPtr SystemUIElement
        {
            get
            {
                if (_systemUIElement == IntPtr.Zero)
                {
                    // Created once, and the messaging timeout is then set with zero on that
                    // element; the status is only written to the console.
                    _systemUIElement = AXUIElementCreateSystemWide();
                    int status = AXUIElementSetMessagingTimeout(_systemUIElement, 0);
                    Console.WriteLine("Setting messsage timeout status" + status);
                }
                return _systemUIElement;
            }
        }

        /// <summary>
        /// Unlike SystemUIElement, creates a fresh system-wide element on every call and does not
        /// touch the messaging timeout.
        /// </summary>
        public IntPtr GetSystemUIElement()
        {
            return AXUIElementCreateSystemWide();
        }

        public IntPtr GetApplication(int processIdentifier)
        {
            return AXUIElementCreateApplication(processIdentifier);
        }

        public IntPtr GetFocusedApplication()
        {
            var focusedApp = IntPtr.Zero;
            // The status is ignored, so the result is whatever the call left in focusedApp, which
            // stays IntPtr.Zero if nothing was written.
            AXUIElementCopyAttributeValue(SystemUIElement, new CFString("AXFocusedApplication").Handle, ref focusedApp);

            return focusedApp;
        }

        public IntPtr GetFocusedUIElement(IntPtr focusedApp)
        {
            var element = IntPtr.Zero;
            // Returns IntPtr.Zero for a zero application or any non-zero status, so
            // GetFocusedUIElement(GetFocusedApplication()) can be chained without a separate
            // check.
            if (focusedApp != IntPtr.Zero && AXUIElementCopyAttributeValue(focusedApp, new CFString("AXFocusedUIElement").Handle, ref element) == 0)
            {
                return element;
            }

            return IntPtr.Zero;
        }

        public CGRect GetFocusedUIElementFrame(IntPtr focusedElement)
        {
            IntPtr handlePoint = IntPtr.Zero;
            // Position and size are read as two separate AXValue attributes, unpacked with type
            // codes 1 and 2; statuses are not checked and the coordinates are returned as the AX
            // API reports them, without the conversion GetClientCaretRect applies.
            AXUIElementCopyAttributeValue(focusedElement, new CFString("AXPosition").Handle, ref handlePoint);
            var point = CGPoint.Empty;
            AXValueGetValue(handlePoint, 1, ref point);
            IntPtr handleSize = IntPtr.Zero;
            AXUIElementCopyAttributeValue(focusedElement, new CFString("AXSize").Handle, ref handleSize);
            var size = CGSize.Empty;
            AXValueGetValue(handleSize, 2, ref size);
            return new CGRect(point, size);
        }

        public int ObserveFocusedUIElementChanged(IntPtr appElement, AXObserverCallBack callback)
        {
            // Steps run in a fixed order: get the process id, create the observer for that pid,
            // store it, attach its run loop source to the main run loop, then subscribe; the first
            // non-zero status from the pid or create step is returned, and the AddNotification
            // status is not.
            int pid = -1;
            int ret = AXUIElementGetPid(appElement, ref pid);
            if (ret == 0)
            {
                IntPtr observer = IntPtr.Zero;
                ret = AXObserverCreate(pid, callback, ref observer);
                if (ret == 0)
                {
                    // Stored before the source is attached so that
                    // UnobserverFocusedUIElementChanged can later find the same observer by pid;
                    // observing the same pid twice replaces the entry, so only the latest observer
                    // can be removed.
                    _observers[pid] = observer;
                    // The source is added to the main run loop in default mode, so callbacks fire
                    // on the thread that runs that loop, and only while it runs in that mode.
                    CFRunLoop.Main.AddSource(new CFRunLoopSource(AXObserverGetRunLoopSource(observer)), CFRunLoop.ModeDefault);
                    AXObserverAddNotification(observer, appElement, new CFString("AXFocusedUIElementChanged").Handle, IntPtr.Zero);
                    return 0;
                }
                else
                {
                    return ret;
                }
            }
            else
            {
                return ret;
            }
        }

        public int UnobserverFocusedUIElementChanged(IntPtr appElement)
        {
            // Looks the observer up by the element's pid and undoes the registration: removes the
            // run loop source, removes the notification and drops the map entry.
            int pid = -1;
            int ret = AXUIElementGetPid(appElement, ref pid);
            if (ret == 0 && _observers.ContainsKey(pid))
            {
                var observer = _observers[pid];
                CFRunLoop.Main.RemoveSource(new CFRunLoopSource(AXObserverGetRunLoopSource(observer)), CFRunLoop.ModeDefault);
                AXObserverRemoveNotification(observer, appElement, new CFString("AXFocusedUIElementChanged").Handle);
                _observers.Remove(pid);
                return 0;
            }
            else
            {
                // Reached both when the pid lookup fails, returning its status, and when the pid
                // has no stored observer, in which case ret is 0 and the call also reports 0.
                return ret;
            }
        }

        bool ShouldMarshalAxToMainThread(IntPtr appElement)
        {
            // Marshaling is requested only when the element is non-zero, a main UI thread has been
            // recorded, and the current thread is not that thread.
            if (appElement == IntPtr.Zero || !UiThreadUtil.IsMainUiThreadSet() || UiThreadUtil.IsMainUiThread())
            {
                return false;
            }
            // Only elements owned by this same process are redirected; GetProcessId returns -1 on
            // failure, which never equals a real process id, so such elements are read on the
            // current thread.
            return GetProcessId(appElement) == NSProcessInfo.ProcessInfo.ProcessIdentifier;
        }

        public NSString GetSelectedText(IntPtr appElement)
        {
            // Re-invokes itself through the UI thread; there ShouldMarshalAxToMainThread is false,
            // so the nested call takes the direct path and the recursion stops after one level.
            if (ShouldMarshalAxToMainThread(appElement))
            {
                // The value is read right after InvokeIfRequired returns, so this relies on the
                // delegate having run by then; otherwise the empty default is returned.
                var marshaledResult = new NSString();
                UiThreadUtil.InvokeIfRequired(() => marshaledResult = GetSelectedText(appElement));
                return marshaledResult;
            }

            var selectedText = IntPtr.Zero;
            AXUIElementCopyAttributeValue(appElement, new CFString("AXSelectedText").Handle, ref selectedText);
            if (selectedText != IntPtr.Zero)
            {
                // The copied attribute object is turned into text through its ToString and wrapped
                // in a new NSString; no selection gives an empty NSString, never null.
                return new NSString(new NSObject(selectedText).ToString());
            }
            return new NSString();
        }

        public void CutSelectedText(IntPtr appElement)
        {
            // The selection is read first; with no selected text nothing is changed, including the
            // pasteboard.
            NSString selectedText = GetSelectedText(appElement);
            if (selectedText == null || selectedText.Length == 0)
            {
                return;
            }

            UiThreadUtil.InvokeIfRequired(() =>
            {
                // The pasteboard is cleared before writing so the cut text becomes its only
                // content.
                NSPasteboard.GeneralPasteboard.ClearContents();
                NSPasteboard.GeneralPasteboard.WriteObjects(new NSString[] { selectedText });

                // The range is read before SetText so it still describes the text the selection
                // came from; for example, text "hello world" with range {6,5} becomes "hello " and
                // the caret is placed at 6 with length 0.
                NSRange selectedRange = GetSelectedTextRange(appElement);
                NSString updatedText = GetText(appElement).Replace(selectedRange, new NSString(""));
                SetText(appElement, updatedText);
                SetSelectedTextRange(appElement, new NSRange(selectedRange.Location, 0));
            });
        }

        public void CopySelectedText(IntPtr appElement)
        {
            // Same pasteboard step as CutSelectedText, but the element's text and selection stay
            // as they are.
            NSString selectedText = GetSelectedText(appElement);
            if (selectedText == null || selectedText.Length == 0)
            {
                return;
            }

            UiThreadUtil.InvokeIfRequired(() =>
            {
                NSPasteboard.GeneralPasteboard.ClearContents();
                NSPasteboard.GeneralPasteboard.WriteObjects(new NSString[] { selectedText });
            });
        }

        /// <summary>
        /// unsafe is needed to take the address of the local CFRange passed to AXValueCreate; the
        /// result is the screen rectangle of the selected range, or of the caret when the range has
        /// length 0.
        /// </summary>
        public unsafe Rectangle GetClientCaretRect(IntPtr appElement)
        {
            if (ShouldMarshalAxToMainThread(appElement))
            {
                var marshaledResult = Rectangle.Empty;
                UiThreadUtil.InvokeIfRequired(() => marshaledResult = GetClientCaretRect(appElement));
                return marshaledResult;
            }

            //Location
            var range = IntPtr.Zero;
            // Used only as a presence check: an element without a selected text range has no
            // caret, and the method returns Rectangle.Empty.
            AXUIElementCopyAttributeValue(appElement, new CFString("AXSelectedTextRange").Handle, ref range);

            if (range != IntPtr.Zero)
            {

                // The range is decoded again through GetSelectedTextRange and repacked as a
                // CFRange inside an AXValue of type 4 so it can be passed as the AXBoundsForRange
                // parameter.
                var selectedRange = GetSelectedTextRange(appElement);
                var axRange = new CFRange(selectedRange.Location, selectedRange.Length);
                IntPtr rangeValue = AXValueCreate(4, new IntPtr(&axRange));
                if (rangeValue != IntPtr.Zero)
                {
                    var textBoundsRef = IntPtr.Zero;
                    int errorCode = AXUIElementCopyParameterizedAttributeValue(appElement, new CFString("AXBoundsForRange").Handle, rangeValue, ref textBoundsRef);

                    CGRect rectScreen = CGRect.Empty;
                    // Fails, and falls through to Rectangle.Empty, when no bounds were returned or
                    // they are not a CGRect value.
                    if (AXValueGetValue(textBoundsRef, 3, ref rectScreen))
                    {
                        // Bounds from the AX API use a top-left screen origin and are converted to
                        // Cocoa coordinates before being truncated to int, so x 100.7 becomes 100.
                        var rect = UI.ScreenHelper.CocoaPointFromCarbonPoint(rectScreen);
                        return new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
                    }
                }
            }

            return Rectangle.Empty;
        }

        public NSRange GetSelectedTextRange(IntPtr appElement)
        {
            // The success flag is dropped, so a failed read returns a zero NSRange (location 0,
            // length 0), the same value as an empty selection at the start of the text.
            TryGetSelectedTextRange(appElement, out NSRange range);
            return range;
        }

        public bool TryGetSelectedTextRange(IntPtr appElement, out NSRange range)
        {
            // Assigned first so every return path, including the failure ones, leaves a defined
            // zero range in the out parameter.
            range = new NSRange();

            if (ShouldMarshalAxToMainThread(appElement))
            {
                var marshaled = new NSRange();
                bool ok = false;
                // A local stands in for the out parameter because a lambda cannot assign an out
                // parameter of the enclosing method; both the flag and the range are copied back
                // after the call.
                UiThreadUtil.InvokeIfRequired(() => ok = TryGetSelectedTextRange(appElement, out marshaled));
                range = marshaled;
                return ok;
            }

            var handleRange = IntPtr.Zero;
            // Both a non-zero status and a null value count as failure, since either leaves
            // nothing to decode.
            if (AXUIElementCopyAttributeValue(appElement, new CFString("AXSelectedTextRange").Handle, ref handleRange) != 0 || handleRange == IntPtr.Zero)
            {
                return false;
            }

            var foundRange = new NSRange();
            // Type code 4 decodes the AXValue into the range struct; a value of another type makes
            // this return false.
            if (!AXValueGetValue(handleRange, 4, ref foundRange))
            {
                return false;
            }
            range = foundRange;
            return true;
        }

        public unsafe void SetSelectedTextRange(IntPtr appElement, NSRange range)
        {
            // The write always runs through the UI thread helper, whichever element it targets;
            // the status of the set call is ignored.
            UiThreadUtil.InvokeIfRequired(() =>
            {
                var cfRange = new CFRange(range.Location, range.Length);
                // The range is converted to a CFRange and packed as an AXValue of type 4, the form
                // the AXSelectedTextRange attribute is written with.
                IntPtr handleRange = AXValueCreate(4, new IntPtr(&cfRange));
                AXUIElementSetAttributeValue(appElement, new CFString("AXSelectedTextRange").Handle, handleRange);
            });

        }

        public NSString GetText(IntPtr appElement)
        {
            if (ShouldMarshalAxToMainThread(appElement))
            {
                var marshaledResult = new NSString();
                UiThreadUtil.InvokeIfRequired(() => marshaledResult = GetText(appElement));
                return marshaledResult;
            }

            var value = IntPtr.Zero;
            AXUIElementCopyAttributeValue(appElement, new CFString("AXValue").Handle, ref value);

            // A missing AXValue leaves value as zero, which gives an empty string.
            if (value == IntPtr.Zero)
            {
                return new NSString();
            }
            // Any AXValue object is turned into text through its ToString, so non-string values
            // come back as their string form.
            return new NSString(new NSObject(value).ToString());
        }

        public IntPtr GetChildren(IntPtr appElement)
        {
            // The initial empty array handle is only a starting value for the ref parameter; on
            // success it is replaced by the array the call returns.
            var childrenOut = ((NSArray)new NSArray()).Handle;
            var strVal = new CoreFoundation.CFString("AXChildren");
            var code = AXUIElementCopyAttributeValues(appElement, strVal.Handle, 0, 1000, ref childrenOut);
            if (code != 0)
            {
                if (code != -25201)   //No value - Indicates no value or children for current node, so don't log this.
                {
                    _log.Debug(String.Format("unexpected result for getting children {0}", code));
                }

                // Every non-zero status returns IntPtr.Zero; only the logging depends on which
                // code it was.
                return IntPtr.Zero;
            }
            return childrenOut;
        }

        public List<IntPtr> GetChildrenAsList(IntPtr appElement)
        {
            var ret = new List<IntPtr>();
            // Copies the child element pointers out of the array into a list, giving an empty list
            // when the element has no children or the read fails.
            var children = GetChildren(appElement);
            if (children == IntPtr.Zero)
            {
                return ret;
            }
            var i = CFArrayGetCount(children);
            for (int index = 0; index < i; index++)
            {
                var child = CFArrayGetValueAtIndex(children, index);
                ret.Add(child);
            }
            return ret;
        }

        [DllImport(CoreGraphicsLibrary)]
        static extern IntPtr CFArrayGetValueAtIndex(IntPtr element, int index);

        /// <summary>
        /// Gets MS Office main Window
        /// </summary>
        /// <param name="handle">App element.</param>
        public IntPtr GetMSOfficeLayoutParent(IntPtr handle)
        {
            // Walks the AXParent chain upward and returns the first ancestor whose role is
            // AXWindow; the starting element itself is never tested, there is no depth limit, and
            // a failed parent lookup ends the walk with IntPtr.Zero.
            var headerParent = IntPtr.Zero;

            while (true)
            {
                // Reset on each pass so the previous parent is not handed back into the ref
                // parameter.
                headerParent = new IntPtr();
                var code = AXUIElementCopyAttributeValue(handle, new CFString("AXParent").Handle, ref headerParent);
                if (code != 0)
                {
                    if (code != -25201)   //No value - Indicates no value or children for current node, so don't log this.
                    {
                        _log.Debug(String.Format("unexpected result for getting children {0}", code));
                    }

                    return IntPtr.Zero;
                }
                var name = GetRole(headerParent);
                if (name == "AXWindow")
                {
                    return headerParent;
                }
                // The parent becomes the next element to climb from, so each pass moves one level
                // up.
                handle = headerParent;
            }
        }

        /// <summary>
        /// Depth-first search collecting text fields and text areas whose AXDescription,
        /// lowercased, starts with "page" and ends with "content"; for example "Page 1 Content"
        /// matches while a text field labelled "Search" does not and is searched below instead.
        /// </summary>
        public IntPtr[] GetPageContents(IntPtr appElement, int depth = 0)
        {
            var children = GetChildren(appElement);
            if (children == IntPtr.Zero || depth >= MaxDepthOfSearch)
            {
                return new IntPtr[] { };
            }
            var i = CFArrayGetCount(children);
            var ret = new List<IntPtr>();
            for (int index = 0; index < i; index++)
            {
                var child = CFArrayGetValueAtIndex(children, index);
                var role = GetRole(child);
                var label = GetAttributeStringValue(child, "AXDescription");
                // A matched element is added and not descended into; every other child, including
                // text elements with other labels, is searched one level deeper, so results come
                // back in tree order.
                if (!String.IsNullOrEmpty(role) && ((role == "AXTextField" || role == "AXTextArea") && label.ToLower().StartsWith("page") && label.ToLower().EndsWith("content")))
                {
                    ret.Add(child);
                }
                else
                {
                    var childTextObjects = GetPageContents(child, depth + 1);
                    ret.AddRange(childTextObjects);
                }
            }
            return ret.ToArray();
        }


        /// <summary>
        /// Collects every text field and text area below appElement in tree order, with no depth
        /// limit, printing each child's level and label to the console.
        /// </summary>
        public IntPtr[] GetTextDescendants(IntPtr appElement, int level = 0, string parentLabel = "")
        {
            var children = GetChildren(appElement);
            if (children == IntPtr.Zero)
            {
                return new IntPtr[] { };
            }
            var i = CFArrayGetCount(children);
            var ret = new List<IntPtr>();
            for (int index = 0; index < i; index++)
            {
                var child = CFArrayGetValueAtIndex(children, index);
                var role = GetRole(child);
                var label = GetAttributeStringValue(child, "AXDescription");
                Console.WriteLine($"Level: {level} Label: {label}, ParentLabel: {parentLabel}");
                if (!String.IsNullOrEmpty(role) && (role == "AXTextField" || role == "AXTextArea"))
                {
                    ret.Add(child);
                }
                else
                {
                    // level is shared by the whole loop and raised before each recursive call, so
                    // with a start of 0 the first non-text child is searched at level 1 and the
                    // next one at level 2.
                    level++;
                    var childTextObjects = GetTextDescendants(child, level, label);
                    ret.AddRange(childTextObjects);
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Returns the first text field or text area found in a depth-first, pre-order walk, or
        /// IntPtr.Zero if none lies within MaxDepthOfSearch levels.
        /// </summary>
        public IntPtr GetTextDescendant(IntPtr appElement, int depth = 0)
        {
            var children = GetChildren(appElement);
            if (children == IntPtr.Zero || depth >= MaxDepthOfSearch)
            {
                return IntPtr.Zero;
            }
            var i = CFArrayGetCount(children);
            for (int index = 0; index < i; index++)
            {
                var child = CFArrayGetValueAtIndex(children, index);
                var role = GetRole(child);
                var label = GetAttributeStringValue(child, "AXDescription");
                Console.WriteLine("Label - " + label);
                if (!String.IsNullOrEmpty(role) && (role == "AXTextField" || role == "AXTextArea"))
                {
                    return child;
                }
                // A child that is not a text element is searched fully before its next sibling is
                // examined.
                var textObject = GetTextDescendant(child, depth + 1);
                if (textObject != IntPtr.Zero)
                {
                    return textObject;
                }
            }
            return IntPtr.Zero;
        }

        public NSString GetIdentifier(IntPtr appElement)
        {
            try
            {
                // Any exception while reading or wrapping the value gives an empty NSString
                // instead.
                var value = IntPtr.Zero;
                AXUIElementCopyAttributeValue(appElement, new CFString("AXIdentifier").Handle, ref value);

                return new NSString(new NSObject(value).ToString());
            }
            catch (Exception)
            {
                //Not all elements will have this attribute. Some throw exceptions. We can safely ignore.
                return new NSString();
            }
        }

        public void SetText(IntPtr appElement, NSString text)
        {
            // Writes the NSString handle as the element's AXValue; the status is not returned, so
            // a failed write is silent.
            AXUIElementSetAttributeValue(appElement, new CFString("AXValue").Handle, text.Handle);
        }

        public string GetRole(IntPtr appElement)
        {
            var role = IntPtr.Zero;
            var result = AXUIElementCopyAttributeValue(appElement, new CFString("AXRole").Handle, ref role);

            // Returns an empty string, not null, when the element has no role.
            return role != IntPtr.Zero ? new NSObject(role).ToString() : string.Empty;
        }

        public IntPtr GetAttributeValue(IntPtr appElement, string attributeName)
        {
            var label = IntPtr.Zero;
            // Raw read of any attribute; the status is ignored and IntPtr.Zero is returned if
            // nothing was written.
            var result = AXUIElementCopyAttributeValue(appElement, new CFString(attributeName).Handle, ref label);

            return label;
        }

        public string GetAttributeStringValue(IntPtr appElement, string attributeName)
        {
            var label = GetAttributeValue(appElement, attributeName);
            // Null-safe on both levels: a zero pointer or a value that cannot be wrapped as an
            // NSString both give an empty string.
            return label != IntPtr.Zero ? Runtime.GetNSObject<NSString>(label)?.ToString() ?? string.Empty : string.Empty;
        }

        public bool GetAttributeBooleanValue(IntPtr appElement, string attributeName)
        {
            var value = GetAttributeValue(appElement, attributeName);
            // An absent attribute gives false; otherwise the pointer is wrapped with
            // NSValue.ValueFromPointer and its NonretainedObjectValue is cast to NSNumber to read
            // BoolValue.
            return value != IntPtr.Zero && ((NSNumber)NSValue.ValueFromPointer(value).NonretainedObjectValue).BoolValue;
        }

        [DllImport(CoreGraphicsLibrary)]
        static extern IntPtr CFRelease(IntPtr element);

        /// <summary>
        /// Returns long; callers compare their int loop index against it.
        /// </summary>
        [DllImport(CoreGraphicsLibrary)]
        static extern long CFArrayGetCount(IntPtr array);

        /// <summary>
        /// Brings the element's application to the front and focuses the element, taking the route
        /// by the element's role, compared without case.
        /// </summary>
        internal bool SetFocus(IntPtr handle, bool focused)
        {
            var role = GetAttributeStringValue(handle, "AXRole");
            var focus = 0;

            if (role.Equals("AXApplication", StringComparison.OrdinalIgnoreCase))
            {
                // An application element only needs AXFrontmost; no element-level focus is set.
                focus = AXUIElementSetAttributeValue(handle, new CFString("AXFrontmost").Handle, new NSNumber(focused).Handle);
            }
            else if (role.Equals("AXWindow", StringComparison.OrdinalIgnoreCase))
            {
                var applicationHandle = new IntPtr();
                // For a window the parent is taken as the application; the status of this read is
                // overwritten by the next assignment.
                focus = AXUIElementCopyAttributeValue(handle, new CFString("AXParent").Handle, ref applicationHandle);
                focus = AXUIElementSetAttributeValue(applicationHandle, new CFString("AXFrontmost").Handle, new NSNumber(focused).Handle);
                // The two set statuses are added, so the method reports success only when the sum
                // is 0.
                focus += AXUIElementSetAttributeValue(handle, new CFString("AXFocused").Handle, new NSNumber(focused).Handle);
            }
            else
            {
                var window = new IntPtr();
                // For other elements the route goes element, its AXWindow, that window's AXParent;
                // only the statuses of the last two set calls reach the result.
                focus = AXUIElementCopyAttributeValue(handle, new CFString("AXWindow").Handle, ref window);
                var applicationHandle = new IntPtr();
                focus = AXUIElementCopyAttributeValue(window, new CFString("AXParent").Handle, ref applicationHandle);
                focus = AXUIElementSetAttributeValue(applicationHandle, new CFString("AXFrontmost").Handle, new NSNumber(focused).Handle);
                focus += AXUIElementSetAttributeValue(handle, new CFString("AXFocused").Handle, new NSNumber(focused).Handle);
            }

            return focus == 0;
        }

        public int GetProcessId(IntPtr uiElement)
        {
            int pid = -1;
            // pid starts at -1 and the status is ignored, so -1 is returned if the call does not
            // write a pid.
            AXUIElementGetPid(uiElement, ref pid);
            return pid;
        }

        public IntPtr GetAppElementByProcessID(int processId)
        {
            // Same call as GetApplication; it creates an application element from the pid without
            // checking that the process exists.
            return AXUIElementCreateApplication(processId);
        }

        public string GetProcessName(IntPtr appElement)
        {
            // Reads the application element's AXTitle, with an empty string when it is missing or
            // not a string.
            var label = GetAttributeValue(appElement, "AXTitle");
            return (label != IntPtr.Zero) ? Runtime.GetNSObject<NSString>(label)?.ToString() ?? string.Empty : string.Empty;
        }

        /// <summary>
        /// Returns the full frame, position and size, built the same way as
        /// GetFocusedUIElementFrame.
        /// </summary>
        public CGRect GetSize(IntPtr axUIElementRef)
        {
            IntPtr handlePoint = IntPtr.Zero;
            AXUIElementCopyAttributeValue(axUIElementRef, new CFString("AXPosition").Handle, ref handlePoint);
            IntPtr handleSize = IntPtr.Zero;
            AXUIElementCopyAttributeValue(axUIElementRef, new CFString("AXSize").Handle, ref handleSize);
            var point = new CGPoint();
            AXValueGetValue(handlePoint, 1, ref point);
            var size = new CGSize();
            AXValueGetValue(handleSize, 2, ref size);
            return new CGRect(point, size);
        }

        public IntPtr GetWindowOfElement(IntPtr axUIElementRef)
        {
            IntPtr windowPtr = new IntPtr();
            // The status is ignored; IntPtr.Zero is returned if the element reports no window.
            AXUIElementCopyAttributeValue(axUIElementRef, new CFString("AXWindow").Handle, ref windowPtr);

            return windowPtr;
        }

        public List<IntPtr> GetWindowsOfApplication(IntPtr applicationAXUIElement)
        {
            // As in GetChildren, the empty array handle is only the starting value for the ref
            // parameter.
            var windowArray = ((NSArray)new NSArray()).Handle;
            var strVal = new CoreFoundation.CFString("AXWindows");
            var code = AXUIElementCopyAttributeValues(applicationAXUIElement, strVal.Handle, 0, 1000, ref windowArray);
            var resultList = new List<IntPtr>();
            if (code != 0)
            {
                return resultList;
            }
            // The returned array is wrapped as NSObjects, and only their handles are kept, as
            // AXUIElement pointers.
            var nsWindows = NSArray.ArrayFromHandle<NSObject>(windowArray);

            foreach (var item in nsWindows)
            {
                resultList.Add(item.Handle);
            }

            return resultList;
        }

        /// <summary>
        /// Looks through applications with the regular activation policy, in the order the
        /// workspace lists them, and returns the first window whose title matches per
        /// IsTitleEquals, or IntPtr.Zero.
        /// </summary>
        public IntPtr GetWindowWithTitle(string title)
        {
            IntPtr windowToFind = IntPtr.Zero;

            foreach (var runningApplication in from runningApplication in NSWorkspace.SharedWorkspace.RunningApplications.Where(x => x.ActivationPolicy == NSApplicationActivationPolicy.Regular).ToList()
                                               select runningApplication)
            {
                Console.WriteLine(runningApplication.LocalizedName);
                var processIdentifier = runningApplication.ProcessIdentifier;
                var appElement = GetApplication(processIdentifier);
                var windowsOfApp = GetWindowsOfApplication(appElement);
                for (int index = 0; index < windowsOfApp.Count; index++)
                {
                    var appWindow = windowsOfApp[index];
                    // A window without a title gives null here and is skipped.
                    var windowAppTitle = Runtime.GetNSObject<NSString>(GetAttributeValue(appWindow, "AXTitle"))?.ToString();
                    _log.Info("Application Window Title: " + windowAppTitle);
                    if (windowAppTitle != null && (IsTitleEquals(windowAppTitle, title)))
                    {
                        _log.Info("Found application Window with title: " + windowAppTitle + ", " + title);
                        windowToFind = appWindow;
                        // Stops scanning this application's windows; the check below then stops
                        // the scan of applications too.
                        break;
                    }
                }

                if (windowToFind != IntPtr.Zero)
                {
                    break;
                }
            }
            return windowToFind;
        }

        /// <summary>
        /// Checks containment, not equality: both strings lose every space and are lowercased, then
        /// the window title must contain the search title.
        /// </summary>
        bool IsTitleEquals(string s1, string s2)
        {
            if (s1 != null && s2 != null)
            {
                s1 = s1.Replace(" ", "").ToLower();
                s2 = s2.Replace(" ", "").ToLower();

                // For example "My Doc - Editor" becomes "mydoc-editor", which contains "mydoc"; an
                // empty search title matches every window.
                return s1.Contains(s2);
            }
            return false;
        }

        public void ActivateWindow(IntPtr windowAxElement)
        {
            _log.Info("Accessibility activating window");

            var titleValue = Runtime.GetNSObject<NSString>(GetAttributeValue(windowAxElement, "AXTitle"))?.ToString();
            // Marks the window as main, then SetFocus raises its application and focuses the
            // window.
            AXUIElementSetAttributeValue(windowAxElement, new CFString("AXMain").Handle, new NSNumber(true).Handle);
            SetFocus(windowAxElement, true);
        }

        public void CloseWindow(IntPtr windowAxElement)
        {
            _log.Info("Accessibility closing window");
            UiThreadUtil.InvokeIfRequired(() =>
            {
                // Runs on the UI thread: reads the window's close button element and presses it;
                // both statuses are ignored.
                var axUIElementRefAsCloseButton = IntPtr.Zero;
                AXUIElementCopyAttributeValue(windowAxElement, new CFString("AXCloseButton").Handle, ref axUIElementRefAsCloseButton);

                AXUIElementPerformAction(axUIElementRefAsCloseButton, new CFString("AXPress").Handle);
            });
        }

        public void HideWindow(IntPtr windowAxElement)
        {
            _log.Info("Accessibility hiding window");
            // Same attribute write as MinimizeWindow; hiding is minimizing in this class.
            AXUIElementSetAttributeValue(windowAxElement, new CFString("AXMinimized").Handle, new NSNumber(true).Handle);
        }

        public void ShowWindow(IntPtr windowAxElement)
        {
            _log.Info("Accessibility showing window");
            // Clears AXMinimized, undoing both HideWindow and MinimizeWindow.
            AXUIElementSetAttributeValue(windowAxElement, new CFString("AXMinimized").Handle, new NSNumber(false).Handle);
        }

        public void MinimizeWindow(IntPtr windowAxElement)
        {
            _log.Info("Accessibility minimizing window");
            AXUIElementSetAttributeValue(windowAxElement, new CFString("AXMinimized").Handle, new NSNumber(true).Handle);
        }

        public void MaximizeWindow(IntPtr windowAxElement)
        {
            _log.Info("Accessibility maximizing window");
            // Sets AXFullScreen, so maximizing here enters full screen; RestoreWindow clears the
            // same attribute.
            AXUIElementSetAttributeValue(windowAxElement, new CFString("AXFullScreen").Handle, new NSNumber(true).Handle);
        }

        public void RestoreWindow(IntPtr windowAxElement)
        {
            _log.Info("Accessibility restoring window");
            AXUIElementSetAttributeValue(windowAxElement, new CFString("AXFullScreen").Handle, new NSNumber(false).Handle);
        }

        public bool CheckAccessibility()
        {
            // The alert is attempted only when the process is not trusted, no earlier attempt was
            // made and a main UI thread is recorded; in every other case the method returns true,
            // including an untrusted process whose alert was already attempted.
            if (!IsEnabled() && !_enableAttempted && UiThreadUtil.IsMainUiThreadSet())
            {
                // Set before the alert is queued, so a second call made while the alert is still
                // open does not show another one.
                _enableAttempted = true;
                UiThreadUtil.InvokeIfRequired(() =>
                {
                    // Ask the user to go to System and enable the accessibility services
                    NSAlert alert = new NSAlert();
                    alert.MessageText = "SelsaLia requires that the Accessibility API be enabled.";
                    alert.InformativeText = "Would you like to launch System Preferences so that you can turn on \"Enable access for assistive devices\"?";

                    alert.ShowsSuppressionButton = false;
                    alert.AlertStyle = NSAlertStyle.Warning;
                    alert.AddButton("Open System Preferences");
                    alert.AddButton("Quit");
                    // RunModal returns a native integer, converted here to the button-return enum;
                    // the first added button maps to First and the second to Second.
                    NSAlertButtonReturn choice = (NSAlertButtonReturn)(long)(int)alert.RunModal();
                    if (choice == NSAlertButtonReturn.First)
                    {
                        NSUrl url = new NSUrl("x-apple.systempreferences:com.apple.preference.security?Privacy_Accessibility");
                        // Opens the accessibility privacy pane of the system settings so the user
                        // can grant the permission.
                        NSWorkspace.SharedWorkspace.OpenUrl(url);
                    }
                    else if (choice == NSAlertButtonReturn.Second)
                    {
                        // Choosing Quit ends the whole application.
                        NSApplication.SharedApplication.Terminate(null);
                    }

                });
                // Reports false after queuing the alert, since the process is still not trusted at
                // this point.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Static map from process id to observer pointer, shared by every instance; it holds at
        /// most one observer per pid.
        /// </summary>
        static Dictionary<int, IntPtr> _observers = new Dictionary<int, IntPtr>();
    }
}
