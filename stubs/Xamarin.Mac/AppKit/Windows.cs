// Stand-in for Xamarin.Mac (macOS host): screens, windows, panels, window and view controllers,
// popovers and alerts. Windows keep frames, content views, levels and key/visible state; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    /// <summary>One screen of 1440x900 points at scale 2, with a menu bar and a dock.</summary>
    public class NSScreen : NSObject
    {
        /// <summary>
        /// Every screen query returns this one fixed screen of 1440x900 points at scale 2, whatever
        /// displays are attached. AppKit reports the real screens and their sizes.
        /// </summary>
        static readonly NSScreen main = new NSScreen(new CGRect(0, 0, 1440, 900), new CGRect(0, 25, 1440, 850));

        NSScreen(CGRect frame, CGRect visible) { Frame = frame; VisibleFrame = visible; }

        public static NSScreen MainScreen => main;
        public static NSScreen DeepestScreen => main;
        public static NSScreen[] Screens => new[] { main };
        public CGRect Frame { get; }
        public CGRect VisibleFrame { get; }
        public nfloat BackingScaleFactor => 2;
        public string LocalizedName => "Built-in Display";
        public NSDictionary DeviceDescription => new NSDictionary(new NSString("NSScreenNumber"), new NSNumber(1));
    }

    public class NSWindowDelegate : NSObject
    {
        public virtual bool WindowShouldClose(NSObject sender) => true;
        public virtual void WillClose(NSNotification notification) { }
        public virtual void DidBecomeKey(NSNotification notification) { }
        public virtual void DidResignKey(NSNotification notification) { }
        public virtual void DidResize(NSNotification notification) { }
        public virtual void DidMove(NSNotification notification) { }
    }

    /// <summary>
    /// A window: a frame on the screen and a content view. It is visible once ordered in
    /// (MakeKeyAndOrderFront, OrderFront, ...) until it is ordered out or closed.
    /// </summary>
    public class NSWindow : NSResponder
    {
        static int nextNumber;
        static readonly string[] buttonNames = Enum.GetNames(typeof(NSWindowButton));

        CGRect frame;
        NSView contentView;
        NSViewController contentViewController;
        NSResponder firstResponder;
        NSTextView fieldEditor;
        readonly List<NSWindow> children = new List<NSWindow>();
        readonly Dictionary<NSWindowButton, NSButton> buttons = new Dictionary<NSWindowButton, NSButton>();
        Action<nint> sheetHandler;

        public NSWindow() : this(new CGRect(0, 0, 480, 360), NSWindowStyle.Titled, NSBackingStore.Buffered, false) { }
        public NSWindow(IntPtr handle) : base(handle) { Init(new CGRect(0, 0, 480, 360), NSWindowStyle.Titled); }
        public NSWindow(NSCoder coder) : base(coder) { Init(new CGRect(0, 0, 480, 360), NSWindowStyle.Titled); }
        protected NSWindow(NSObjectFlag t) : base(t) { Init(new CGRect(0, 0, 480, 360), NSWindowStyle.Titled); }
        public NSWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation) { Init(contentRect, aStyle); BackingType = bufferingType; }
        /// <summary>
        /// The screen argument is ignored, so the frame is kept as given. AppKit places the window
        /// relative to that screen.
        /// </summary>
        public NSWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation, NSScreen screen) : this(contentRect, aStyle, bufferingType, deferCreation) { }

        void Init(CGRect contentRect, NSWindowStyle style)
        {
            WindowNumber = Interlocked.Increment(ref nextNumber);
            StyleMask = style;
            frame = contentRect;
            ContentView = new NSView(new CGRect(CGPoint.Empty, contentRect.Size));
        }

        // Frame and content

        public CGRect Frame => frame;
        public virtual void SetFrame(CGRect frameRect, bool display) => SetFrame(frameRect, display, false);
        public virtual void SetFrame(CGRect frameRect, bool display, bool animate)
        {
            var resized = frameRect.Size != frame.Size;
            var moved = frameRect.Location != frame.Location;
            if (ContentMinSize.Width > 0) frameRect.Width = Math.Max(frameRect.Width, ContentMinSize.Width);
            if (ContentMinSize.Height > 0) frameRect.Height = Math.Max(frameRect.Height, ContentMinSize.Height);
            if (ContentMaxSize.Width > 0) frameRect.Width = Math.Min(frameRect.Width, ContentMaxSize.Width);
            if (ContentMaxSize.Height > 0) frameRect.Height = Math.Min(frameRect.Height, ContentMaxSize.Height);
            frame = frameRect;
            if (resized && contentView != null) contentView.Frame = new CGRect(CGPoint.Empty, frame.Size);
            if (resized) Notify("NSWindowDidResizeNotification", DidResize);
            if (moved) Notify("NSWindowDidMoveNotification", DidMove);
        }
        public void SetFrameOrigin(CGPoint aPoint) => SetFrame(new CGRect(aPoint, frame.Size), true);
        public void SetFrameTopLeftPoint(CGPoint aPoint) => SetFrame(new CGRect(aPoint.X, aPoint.Y - frame.Height, frame.Width, frame.Height), true);
        public void SetContentSize(CGSize aSize) => SetFrame(new CGRect(frame.Location, aSize), true);
        /// <summary>
        /// Content and frame rects are treated as identical here. In AppKit, a titled window's
        /// frame also includes the title bar, so the two rects differ.
        /// </summary>
        public CGRect ContentRectFor(CGRect frameRect) => frameRect;
        public CGRect FrameRectFor(CGRect contentRect) => contentRect;

        public virtual NSView ContentView
        {
            get => contentView;
            set
            {
                if (contentView == value) return;
                contentView?.MoveToWindow(null);
                contentView = value;
                if (value != null)
                {
                    value.RemoveFromSuperview();
                    value.Frame = new CGRect(CGPoint.Empty, frame.Size);
                    value.MoveToWindow(this);
                }
            }
        }

        public virtual NSViewController ContentViewController
        {
            get => contentViewController;
            set
            {
                contentViewController = value;
                if (value != null) ContentView = value.View;
            }
        }

        public virtual CGSize ContentMinSize { get; set; }
        public virtual CGSize ContentMaxSize { get; set; }
        public virtual CGSize MinSize { get => ContentMinSize; set => ContentMinSize = value; }
        public virtual CGSize MaxSize { get => ContentMaxSize; set => ContentMaxSize = value; }

        // Appearance and behaviour (kept)

        public virtual NSWindowStyle StyleMask { get; set; }
        public virtual NSBackingStore BackingType { get; set; } = NSBackingStore.Buffered;
        public virtual string Title { get; set; } = "";
        public virtual NSWindowTitleVisibility TitleVisibility { get; set; }
        public virtual bool TitlebarAppearsTransparent { get; set; }
        public virtual NSColor BackgroundColor { get; set; } = NSColor.WindowBackground;
        public virtual bool IsOpaque { get; set; } = true;
        public virtual bool HasShadow { get; set; } = true;
        public virtual nfloat AlphaValue { get; set; } = 1;
        public virtual NSWindowLevel Level { get; set; } = NSWindowLevel.Normal;
        public virtual NSWindowCollectionBehavior CollectionBehavior { get; set; }
        public virtual bool HidesOnDeactivate { get; set; }
        public virtual bool IsMovable { get; set; } = true;
        public virtual bool MovableByWindowBackground { get; set; }
        public virtual bool IgnoresMouseEvents { get; set; }
        public virtual bool AcceptsMouseMovedEvents { get; set; }
        public virtual bool ReleasedWhenClosed { get; set; }
        public virtual NSAppearance Appearance { get; set; }
        public virtual string Identifier { get; set; }
        public virtual string FrameAutosaveName { get; set; }
        /// <summary>
        /// This is always the main screen. AppKit returns the screen that holds most of the window,
        /// or null when the window is off every screen.
        /// </summary>
        public virtual NSScreen Screen => NSScreen.MainScreen;
        public nint WindowNumber { get; private set; }
        public NSWindowDelegate Delegate { get; set; }
        public NSObject WeakDelegate { get => Delegate; set => Delegate = value as NSWindowDelegate; }
        public NSWindowController WindowController { get; internal set; }

        // Visibility, key and main status

        public bool IsVisible { get; private set; }
        public bool IsKeyWindow => NSApplication.SharedApplication.KeyWindow == this;
        public bool IsMainWindow => NSApplication.SharedApplication.MainWindow == this;
        public bool IsMiniaturized { get; private set; }
        public bool IsZoomed { get; private set; }
        public bool IsSheet { get; private set; }
        public NSWindow AttachedSheet { get; private set; }
        public NSWindow SheetParent { get; private set; }
        /// <summary>
        /// Only the Titled flag is checked. In AppKit, a window with a resize bar but no title bar
        /// can also become key or main, and a main window must also be visible and not a panel.
        /// </summary>
        public virtual bool CanBecomeKeyWindow => StyleMask.HasFlag(NSWindowStyle.Titled);
        public virtual bool CanBecomeMainWindow => StyleMask.HasFlag(NSWindowStyle.Titled);

        public event EventHandler DidBecomeKey;
        public event EventHandler DidResignKey;
        public event EventHandler DidBecomeMain;
        public event EventHandler DidResignMain;
        public event EventHandler WillClose;
        public event EventHandler DidResize;
        public event EventHandler DidMove;
        public event EventHandler DidMiniaturize;
        public event EventHandler DidDeminiaturize;
        public event EventHandler WillBeginSheet;
        public event EventHandler DidEndSheet;

        void Notify(string name, EventHandler handler)
        {
            var n = new NSNotification(name, this, null);
            handler?.Invoke(this, new NSNotificationEventArgs(n));
            NSNotificationCenter.DefaultCenter.PostNotification(n);
        }

        internal void RaiseKey(bool became)
        {
            if (became)
            {
                Delegate?.DidBecomeKey(new NSNotification("NSWindowDidBecomeKeyNotification", this, null));
                Notify("NSWindowDidBecomeKeyNotification", DidBecomeKey);
            }
            else
            {
                Delegate?.DidResignKey(new NSNotification("NSWindowDidResignKeyNotification", this, null));
                Notify("NSWindowDidResignKeyNotification", DidResignKey);
            }
        }

        internal void RaiseMain(bool became) => Notify(became ? "NSWindowDidBecomeMainNotification" : "NSWindowDidResignMainNotification", became ? DidBecomeMain : DidResignMain);

        public virtual void BecomeKeyWindow() { }
        public virtual void ResignKeyWindow() { }
        public virtual void BecomeMainWindow() { }
        public virtual void ResignMainWindow() { }

        /// <summary>Makes this the key window when it can become key (the previous key window resigns).</summary>
        public void MakeKeyWindow()
        {
            if (CanBecomeKeyWindow) NSApplication.SharedApplication.SetKeyWindow(this);
        }
        public void MakeMainWindow()
        {
            if (CanBecomeMainWindow) NSApplication.SharedApplication.SetMainWindow(this);
        }

        public void OrderFront(NSObject sender) => OrderIn();
        public void OrderFrontRegardless() => OrderIn();
        public void OrderBack(NSObject sender) => OrderIn();
        public void OrderOut(NSObject sender)
        {
            if (!IsVisible) return;
            IsVisible = false;
            NSApplication.SharedApplication.WindowOrderedOut(this);
        }
        public void OrderWindow(NSWindowOrderingMode place, nint relativeTo)
        {
            if (place == NSWindowOrderingMode.Out) OrderOut(null);
            else OrderIn();
        }

        void OrderIn()
        {
            IsVisible = true;
            NSApplication.SharedApplication.WindowOrderedIn(this);
        }

        public void MakeKeyAndOrderFront(NSObject sender)
        {
            OrderIn();
            MakeKeyWindow();
            MakeMainWindow();
        }

        /// <summary>Closes the window: WillClose is raised and the window leaves the screen and the application's list.</summary>
        public virtual void Close()
        {
            if (closing) return;
            closing = true;
            Delegate?.WillClose(new NSNotification("NSWindowWillCloseNotification", this, null));
            Notify("NSWindowWillCloseNotification", WillClose);
            foreach (var c in children.ToArray()) RemoveChildWindow(c);
            ParentWindow?.RemoveChildWindow(this);
            IsVisible = false;
            NSApplication.SharedApplication.WindowClosed(this);
            closing = false;
        }
        bool closing;

        public void PerformClose(NSObject sender)
        {
            if (Delegate == null || Delegate.WindowShouldClose(this)) Close();
        }

        public void Miniaturize(NSObject sender)
        {
            IsMiniaturized = true;
            Notify("NSWindowDidMiniaturizeNotification", DidMiniaturize);
        }
        public void Deminiaturize(NSObject sender)
        {
            IsMiniaturized = false;
            Notify("NSWindowDidDeminiaturizeNotification", DidDeminiaturize);
        }
        public void PerformMiniaturize(NSObject sender) => Miniaturize(sender);
        /// <summary>
        /// Only the flag flips and the frame stays the same. AppKit resizes the window between its
        /// standard and user frames.
        /// </summary>
        public void Zoom(NSObject sender) => IsZoomed = !IsZoomed;
        public void PerformZoom(NSObject sender) => Zoom(sender);
        /// <summary>
        /// This does nothing here, whereas AppKit enters or leaves full screen.
        /// </summary>
        public void ToggleFullScreen(NSObject sender) { }

        public void Center()
        {
            var s = Screen.VisibleFrame;
            SetFrameOrigin(new CGPoint(s.X + (s.Width - frame.Width) / 2, s.Y + (s.Height - frame.Height) * 2 / 3));
        }

        public void Display() => contentView?.Display();
        public void DisplayIfNeeded() => contentView?.DisplayIfNeeded();
        public void InvalidateShadow() { }
        public void Update() { }

        /// <summary>A drag of the window with the mouse: nothing moves here.</summary>
        public void PerformWindowDrag(NSEvent theEvent) { }

        /// <summary>The title bar buttons of a titled window (null for other windows).</summary>
        public NSButton StandardWindowButton(NSWindowButton b)
        {
            if (!StyleMask.HasFlag(NSWindowStyle.Titled)) return null;
            if (!buttons.TryGetValue(b, out var button))
                buttons[b] = button = new NSButton { Title = "", Identifier = b.ToString() };
            return button;
        }

        // Child windows and sheets

        public NSWindow ParentWindow { get; set; }
        public NSWindow[] ChildWindows => children.ToArray();

        public void AddChildWindow(NSWindow childWin, NSWindowOrderingMode place)
        {
            if (childWin == null || children.Contains(childWin)) return;
            children.Add(childWin);
            childWin.ParentWindow = this;
            if (IsVisible) childWin.OrderIn();
        }

        public void RemoveChildWindow(NSWindow childWin)
        {
            if (children.Remove(childWin) && childWin.ParentWindow == this) childWin.ParentWindow = null;
        }

        /// <summary>Attaches the sheet; it stays until EndSheet, which calls the completion handler.</summary>
        public void BeginSheet(NSWindow sheetWindow, Action<nint> completionHandler)
        {
            if (sheetWindow == null) return;
            Notify("NSWindowWillBeginSheetNotification", WillBeginSheet);
            AttachedSheet = sheetWindow;
            sheetWindow.IsSheet = true;
            sheetWindow.SheetParent = this;
            sheetHandler = completionHandler;
            sheetWindow.OrderIn();
            sheetWindow.MakeKeyWindow();
        }

        public void EndSheet(NSWindow sheetWindow) => EndSheet(sheetWindow, (nint)(long)NSModalResponse.Stop);

        public void EndSheet(NSWindow sheetWindow, nint returnCode)
        {
            if (sheetWindow == null || AttachedSheet != sheetWindow) return;
            AttachedSheet = null;
            sheetWindow.IsSheet = false;
            sheetWindow.SheetParent = null;
            sheetWindow.OrderOut(null);
            var handler = sheetHandler;
            sheetHandler = null;
            handler?.Invoke(returnCode);
            Notify("NSWindowDidEndSheetNotification", DidEndSheet);
        }

        // Responders and the field editor

        public NSResponder FirstResponder => firstResponder ?? this;
        public override bool AcceptsFirstResponder() => true;

        public virtual bool MakeFirstResponder(NSResponder aResponder)
        {
            var old = firstResponder;
            if (old == aResponder && aResponder != null) return true;
            if (old != null && old != this && !old.ResignFirstResponder()) return false;
            if (aResponder == null || aResponder == this)
            {
                firstResponder = null;
                return true;
            }
            if (!aResponder.AcceptsFirstResponder())
            {
                firstResponder = null;
                return false;
            }
            firstResponder = aResponder;
            if (!aResponder.BecomeFirstResponder())
            {
                firstResponder = null;
                return false;
            }
            return true;
        }

        /// <summary>The window's shared field editor (a text view).</summary>
        public NSText FieldEditor(bool createFlag, NSObject forObject)
        {
            if (fieldEditor == null && createFlag)
                fieldEditor = new NSTextView { FieldEditor = true };
            return fieldEditor;
        }

        internal NSText FieldEditorFor(NSTextField control) =>
            fieldEditor != null && fieldEditor.EditedControl == control ? fieldEditor : null;

        /// <summary>Starts editing a text field: the field editor takes its text and becomes first responder.</summary>
        internal void BeginFieldEditing(NSTextField control)
        {
            var editor = (NSTextView)FieldEditor(true, control);
            if (editor.EditedControl == control) { firstResponder = editor; return; }
            if (editor.EditedControl != null) editor.ResignFirstResponder();
            editor.Value = control.StringValue;
            editor.Font = control.Font;
            editor.Editable = control.Editable;
            editor.SelectedRange = new NSRange(0, editor.Value.Length);
            editor.EditedControl = control;
            editor.MoveToWindow(this);
            editor.RaiseBeginEditing();
            firstResponder = editor;
        }

        public bool EndEditingFor(NSObject anObject)
        {
            if (fieldEditor?.EditedControl != null && (anObject == null || anObject == fieldEditor.EditedControl))
            {
                fieldEditor.ResignFirstResponder();
                if (firstResponder == fieldEditor) firstResponder = null;
            }
            return true;
        }

        // Events

        /// <summary>
        /// Delivers an event: key events go to the first responder, mouse events to the view under
        /// the point (LocationInWindow).
        /// </summary>
        public virtual void SendEvent(NSEvent theEvent)
        {
            switch (theEvent.Type)
            {
                case NSEventType.KeyDown: FirstResponder.KeyDown(theEvent); break;
                case NSEventType.KeyUp: FirstResponder.KeyUp(theEvent); break;
                case NSEventType.FlagsChanged: FirstResponder.FlagsChanged(theEvent); break;
                default:
                    var target = (NSResponder)contentView?.HitTest(theEvent.LocationInWindow) ?? this;
                    switch (theEvent.Type)
                    {
                        case NSEventType.LeftMouseDown:
                            if (target is NSControl c && c.Enabled && !(target is NSTextField)) { target.MouseDown(theEvent); c.PerformClick(null); }
                            else
                            {
                                if (target.AcceptsFirstResponder()) MakeFirstResponder(target);
                                target.MouseDown(theEvent);
                            }
                            break;
                        case NSEventType.LeftMouseUp: target.MouseUp(theEvent); break;
                        case NSEventType.LeftMouseDragged: target.MouseDragged(theEvent); break;
                        case NSEventType.RightMouseDown: target.RightMouseDown(theEvent); break;
                        case NSEventType.RightMouseUp: target.RightMouseUp(theEvent); break;
                        case NSEventType.MouseMoved: target.MouseMoved(theEvent); break;
                        case NSEventType.MouseEntered: target.MouseEntered(theEvent); break;
                        case NSEventType.MouseExited: target.MouseExited(theEvent); break;
                        case NSEventType.ScrollWheel: target.ScrollWheel(theEvent); break;
                    }
                    break;
            }
        }

        public CGRect ConvertRectToScreen(CGRect aRect) => new CGRect(aRect.X + frame.X, aRect.Y + frame.Y, aRect.Width, aRect.Height);
        public CGRect ConvertRectFromScreen(CGRect aRect) => new CGRect(aRect.X - frame.X, aRect.Y - frame.Y, aRect.Width, aRect.Height);
        public CGPoint ConvertPointToScreen(CGPoint aPoint) => new CGPoint(aPoint.X + frame.X, aPoint.Y + frame.Y);
        public CGPoint ConvertPointFromScreen(CGPoint aPoint) => new CGPoint(aPoint.X - frame.X, aPoint.Y - frame.Y);
        public CGPoint ConvertScreenToBase(CGPoint aPoint) => ConvertPointFromScreen(aPoint);
        public CGPoint ConvertBaseToScreen(CGPoint aPoint) => ConvertPointToScreen(aPoint);
        public CGPoint MouseLocationOutsideOfEventStream => ConvertPointFromScreen(NSEvent.CurrentMouseLocation);

        public override string Description => $"<{GetType().Name} {WindowNumber} \"{Title}\" {frame}>";
    }

    public class NSPanel : NSWindow
    {
        public NSPanel() { }
        public NSPanel(IntPtr handle) : base(handle) { }
        public NSPanel(NSCoder coder) : base(coder) { }
        public NSPanel(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation) : base(contentRect, aStyle, bufferingType, deferCreation) { }

        public bool BecomesKeyOnlyIfNeeded { get; set; }
        public bool FloatingPanel { get; set; }
        public bool WorksWhenModal { get; set; }
    }

    public enum NSModalResponse : long { OK = 1, Cancel = 0, Stop = -1000, Abort = -1001, Continue = -1002 }

    /// <summary>
    /// Owns a window. Made from a nib name, it builds the window itself (there are no nib files):
    /// a window of the class registered under that name, with a view for every [Outlet] property.
    /// </summary>
    public class NSWindowController : NSResponder
    {
        NSWindow window;
        bool loading;

        public NSWindowController() { }
        public NSWindowController(IntPtr handle) : base(handle) { }
        public NSWindowController(NSCoder coder) : base(coder) { }
        protected NSWindowController(NSObjectFlag t) : base(t) { }
        public NSWindowController(NSWindow window) { Window = window; }
        public NSWindowController(string windowNibName) { WindowNibName = windowNibName; }
        /// <summary>
        /// The owner is ignored.
        /// </summary>
        public NSWindowController(string windowNibName, NSObject owner) { WindowNibName = windowNibName; }

        public string WindowNibName { get; }
        public bool IsWindowLoaded => window != null;

        public virtual NSWindow Window
        {
            get
            {
                if (window == null && WindowNibName != null && !loading) LoadWindow();
                return window;
            }
            set
            {
                window = value;
                if (value != null) value.WindowController = this;
            }
        }

        public virtual void LoadWindow()
        {
            loading = true;
            try
            {
                Window = NibStandIn.Load(WindowNibName, this);
                WindowDidLoad();
            }
            finally { loading = false; }
        }

        public virtual void WindowDidLoad() { }
        public virtual void WindowWillLoad() { }
        public virtual void ShowWindow(NSObject sender) => Window?.MakeKeyAndOrderFront(sender);
        public virtual void Close() => window?.Close();
    }

    /// <summary>Builds what a nib would hold: the window class registered under the nib's name and the owner's outlets.</summary>
    internal static class NibStandIn
    {
        public static NSWindow Load(string nibName, NSObject owner)
        {
            var windowType = FindRegistered(nibName, owner.GetType().Assembly);
            NSWindow window;
            if (windowType != null && windowType.GetConstructor(new[] { typeof(IntPtr) }) is ConstructorInfo byHandle)
                window = (NSWindow)byHandle.Invoke(new object[] { IntPtr.Zero });
            else if (windowType != null && windowType.GetConstructor(Type.EmptyTypes) is ConstructorInfo plain)
                window = (NSWindow)plain.Invoke(null);
            else
                window = new NSWindow();
            window.StyleMask = NSWindowStyle.Borderless;
            window.SetFrame(new CGRect(0, 0, 480, 270), true);
            window.Title = nibName ?? "";
            window.Center();

            var content = window.ContentView;
            nfloat y = 20;
            foreach (var p in Outlets(owner.GetType()))
            {
                if (p.GetValue(owner) != null || !typeof(NSObject).IsAssignableFrom(p.PropertyType)) continue;
                var outlet = Create(p.PropertyType, y, window.Frame.Width);
                if (outlet == null) continue;
                p.SetValue(owner, outlet);
                if (outlet is NSView v) { content.AddSubview(v); y += v.Frame.Height + 8; }
            }
            window.AwakeFromNib();
            owner.AwakeFromNib();
            return window;
        }

        static IEnumerable<PropertyInfo> Outlets(Type t)
        {
            for (; t != null && t != typeof(NSObject); t = t.BaseType)
                foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (p.GetCustomAttribute<OutletAttribute>() != null && p.CanWrite && p.GetIndexParameters().Length == 0)
                        yield return p;
        }

        static NSObject Create(Type type, nfloat y, nfloat width)
        {
            var ctor = type.GetConstructor(Type.EmptyTypes);
            if (ctor == null || type.IsAbstract) return null;
            var o = (NSObject)ctor.Invoke(null);
            if (o is NSProgressIndicator pi)
            {
                pi.Frame = new CGRect(20, y, width - 40, 20);
                pi.StartAnimation(null);
            }
            else if (o is NSTextField tf)
            {
                tf.Frame = new CGRect(20, y, width - 40, 20);
                tf.Editable = false; tf.Selectable = false; tf.Bezeled = false; tf.DrawsBackground = false;
            }
            else if (o is NSView v)
                v.Frame = new CGRect(20, y, width - 40, 20);
            return o;
        }

        static Type FindRegistered(string name, Assembly first)
        {
            if (string.IsNullOrEmpty(name)) return null;
            foreach (var a in new[] { first }.Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => a != first && !a.IsDynamic)))
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    if (typeof(NSWindow).IsAssignableFrom(t) && t.GetCustomAttribute<RegisterAttribute>()?.Name == name)
                        return t;
            }
            return null;
        }
    }

    /// <summary>Owns a view; the view is made (LoadView, then ViewDidLoad) when first asked for.</summary>
    public class NSViewController : NSResponder
    {
        NSView view;

        public NSViewController() { }
        public NSViewController(IntPtr handle) : base(handle) { }
        public NSViewController(NSCoder coder) : base(coder) { }
        protected NSViewController(NSObjectFlag t) : base(t) { }
        /// <summary>
        /// The bundle is ignored.
        /// </summary>
        public NSViewController(string nibNameOrNull, NSBundle nibBundleOrNull) { NibName = nibNameOrNull; }

        public string NibName { get; }
        public virtual string Title { get; set; }
        public virtual NSObject RepresentedObject { get; set; }
        public virtual CGSize PreferredContentSize { get; set; }
        public bool IsViewLoaded => view != null;

        public virtual NSView View
        {
            get
            {
                if (view == null)
                {
                    LoadView();
                    view ??= new NSView();
                    ViewDidLoad();
                }
                return view;
            }
            set => view = value;
        }

        public virtual void LoadView() { }
        public virtual void ViewDidLoad() { }
        public virtual void ViewWillAppear() { }
        public virtual void ViewDidAppear() { }
        public virtual void ViewWillDisappear() { }
        public virtual void ViewDidDisappear() { }
        public virtual void ViewWillLayout() { }
        public virtual void ViewDidLayout() { }
        public void PresentViewControllerAsModalWindow(NSViewController viewController) => NSApplication.SharedApplication.RunModalForWindow(new NSWindow { ContentViewController = viewController });
        /// <summary>
        /// The argument is ignored and whatever modal session is running is stopped. AppKit
        /// dismisses the given controller.
        /// </summary>
        public void DismissViewController(NSViewController viewController) => NSApplication.SharedApplication.StopModal();
    }

    /// <summary>A popover: shown next to a view until closed; it keeps its content controller and size.</summary>
    public class NSPopover : NSResponder
    {
        public NSViewController ContentViewController { get; set; }
        public CGSize ContentSize { get; set; }
        public NSPopoverBehavior Behavior { get; set; }
        public bool Animates { get; set; } = true;
        public bool Shown { get; private set; }
        public CGRect PositioningRect { get; set; }
        public NSAppearance Appearance { get; set; }
        public NSView PositioningView { get; private set; }
        public NSRectEdge PreferredEdge { get; private set; }

        public event EventHandler WillShow;
        public event EventHandler DidShow;
        public event EventHandler WillClose;
        public event EventHandler DidClose;

        public void Show(CGRect relativePositioningRect, NSView positioningView, NSRectEdge preferredEdge)
        {
            WillShow?.Invoke(this, EventArgs.Empty);
            PositioningRect = relativePositioningRect;
            PositioningView = positioningView;
            PreferredEdge = preferredEdge;
            Shown = true;
            var v = ContentViewController?.View;
            if (v != null && ContentSize != CGSize.Empty) v.SetFrameSize(ContentSize);
            DidShow?.Invoke(this, EventArgs.Empty);
        }

        public void Close()
        {
            if (!Shown) return;
            WillClose?.Invoke(this, EventArgs.Empty);
            Shown = false;
            DidClose?.Invoke(this, EventArgs.Empty);
        }
        public void PerformClose(NSObject sender) => Close();
    }

    /// <summary>An alert. No one is there to answer: running it returns the first button.</summary>
    public class NSAlert : NSObject
    {
        readonly List<NSButton> buttons = new List<NSButton>();

        public string MessageText { get; set; } = "";
        public string InformativeText { get; set; } = "";
        public NSAlertStyle AlertStyle { get; set; }
        public bool ShowsSuppressionButton { get; set; }
        public bool ShowsHelp { get; set; }
        public NSImage Icon { get; set; }
        public NSView AccessoryView { get; set; }
        public NSButton SuppressionButton { get; } = new NSButton();
        public NSButton[] Buttons => buttons.ToArray();
        public NSWindow Window { get; } = new NSPanel();

        public NSButton AddButton(string title)
        {
            var b = new NSButton { Title = title ?? "", Tag = (nint)(long)NSAlertButtonReturn.First + buttons.Count };
            buttons.Add(b);
            return b;
        }

        public static NSAlert WithMessage(string message, string defaultButton, string alternateButton, string otherButton, string full)
        {
            var a = new NSAlert { MessageText = message ?? "", InformativeText = full ?? "" };
            a.AddButton(defaultButton ?? "OK");
            if (alternateButton != null) a.AddButton(alternateButton);
            if (otherButton != null) a.AddButton(otherButton);
            return a;
        }

        public nint RunModal() => (nint)(long)NSAlertButtonReturn.First;
        public nint RunSheetModal(NSWindow window) => RunModal();
        /// <summary>
        /// The alert is never attached to the window and no response follows. In AppKit, the sheet
        /// appears until a button is clicked.
        /// </summary>
        public void BeginSheet(NSWindow window) { }
        /// <summary>
        /// The handler runs at once with the first button's code and never waits for a choice.
        /// </summary>
        public void BeginSheetForResponse(NSWindow window, Action<nint> onEnded) => onEnded?.Invoke(RunModal());
    }
}
