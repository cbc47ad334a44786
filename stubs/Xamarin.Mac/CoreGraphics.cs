// Stand-in for Xamarin.Mac (macOS host): CoreGraphics geometry, colours, paths, images and events.
using System;
using System.Collections.Generic;
using CoreFoundation;
using Foundation;
using ObjCRuntime;

namespace CoreGraphics
{
    public struct CGPoint : IEquatable<CGPoint>
    {
        public nfloat X;
        public nfloat Y;
        public static readonly CGPoint Empty;
        public CGPoint(nfloat x, nfloat y) { X = x; Y = y; }
        public bool IsEmpty => X == 0 && Y == 0;
        public static bool operator ==(CGPoint a, CGPoint b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(CGPoint a, CGPoint b) => !(a == b);
        public bool Equals(CGPoint other) => this == other;
        public override bool Equals(object obj) => obj is CGPoint p && this == p;
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => $"{{X={X}, Y={Y}}}";
    }

    public struct CGSize : IEquatable<CGSize>
    {
        public nfloat Width;
        public nfloat Height;
        public static readonly CGSize Empty;
        public CGSize(nfloat width, nfloat height) { Width = width; Height = height; }
        public bool IsEmpty => Width == 0 && Height == 0;
        public static bool operator ==(CGSize a, CGSize b) => a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(CGSize a, CGSize b) => !(a == b);
        public bool Equals(CGSize other) => this == other;
        public override bool Equals(object obj) => obj is CGSize s && this == s;
        public override int GetHashCode() => HashCode.Combine(Width, Height);
        public override string ToString() => $"{{Width={Width}, Height={Height}}}";
    }

    /// <summary>A rectangle: origin (bottom-left in AppKit) and size.</summary>
    public struct CGRect : IEquatable<CGRect>
    {
        public CGPoint Location;
        public CGSize Size;
        public static readonly CGRect Empty;

        public CGRect(nfloat x, nfloat y, nfloat width, nfloat height) { Location = new CGPoint(x, y); Size = new CGSize(width, height); }
        public CGRect(CGPoint location, CGSize size) { Location = location; Size = size; }

        public nfloat X { get => Location.X; set => Location.X = value; }
        public nfloat Y { get => Location.Y; set => Location.Y = value; }
        public nfloat Width { get => Size.Width; set => Size.Width = value; }
        public nfloat Height { get => Size.Height; set => Size.Height = value; }
        public nfloat Left => X;
        public nfloat Right => X + Width;
        public nfloat Top => Y;
        public nfloat Bottom => Y + Height;
        public bool IsEmpty => Width <= 0 || Height <= 0;

        public nfloat GetMinX() => X;
        public nfloat GetMidX() => X + Width / 2;
        public nfloat GetMaxX() => X + Width;
        public nfloat GetMinY() => Y;
        public nfloat GetMidY() => Y + Height / 2;
        public nfloat GetMaxY() => Y + Height;

        public bool Contains(CGPoint p) => p.X >= X && p.X < X + Width && p.Y >= Y && p.Y < Y + Height;
        public bool Contains(CGRect r) => r.X >= X && r.Y >= Y && r.GetMaxX() <= GetMaxX() && r.GetMaxY() <= GetMaxY();
        public bool IntersectsWith(CGRect r) => r.X < GetMaxX() && X < r.GetMaxX() && r.Y < GetMaxY() && Y < r.GetMaxY();
        public CGRect Inset(nfloat dx, nfloat dy) => new CGRect(X + dx, Y + dy, Width - 2 * dx, Height - 2 * dy);
        public void Offset(nfloat dx, nfloat dy) { X += dx; Y += dy; }
        public static CGRect Intersect(CGRect a, CGRect b)
        {
            if (!a.IntersectsWith(b)) return Empty;
            nfloat x = Math.Max(a.X, b.X), y = Math.Max(a.Y, b.Y);
            return new CGRect(x, y, Math.Min(a.GetMaxX(), b.GetMaxX()) - x, Math.Min(a.GetMaxY(), b.GetMaxY()) - y);
        }
        public static CGRect Union(CGRect a, CGRect b)
        {
            nfloat x = Math.Min(a.X, b.X), y = Math.Min(a.Y, b.Y);
            return new CGRect(x, y, Math.Max(a.GetMaxX(), b.GetMaxX()) - x, Math.Max(a.GetMaxY(), b.GetMaxY()) - y);
        }

        public static bool operator ==(CGRect a, CGRect b) => a.Location == b.Location && a.Size == b.Size;
        public static bool operator !=(CGRect a, CGRect b) => !(a == b);
        public bool Equals(CGRect other) => this == other;
        public override bool Equals(object obj) => obj is CGRect r && this == r;
        public override int GetHashCode() => HashCode.Combine(Location, Size);
        public override string ToString() => $"{{X={X},Y={Y},Width={Width},Height={Height}}}";
    }

    /// <summary>A colour: red, green, blue and alpha components from 0 to 1.</summary>
    public class CGColor : INativeObject, IDisposable
    {
        public CGColor(nfloat red, nfloat green, nfloat blue, nfloat alpha) { Components = new nfloat[] { red, green, blue, alpha }; Handle = HandleTable.NewHandle(this); }
        public CGColor(nfloat red, nfloat green, nfloat blue) : this(red, green, blue, 1) { }
        /// <summary>
        /// A grey colour gets four components in this stub, but CoreGraphics gives a generic grey
        /// colour two (grey and alpha), so NumberOfComponents differs.
        /// </summary>
        public CGColor(nfloat gray, nfloat alpha) : this(gray, gray, gray, alpha) { }
        public IntPtr Handle { get; }
        public nfloat[] Components { get; }
        public nfloat Alpha => Components[3];
        public nint NumberOfComponents => Components.Length;
        public static CGColor CreateSrgb(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new CGColor(red, green, blue, alpha);
        /// <summary>
        /// Dispose does nothing in this stub, unlike Xamarin.Mac, which releases the native colour.
        /// </summary>
        public void Dispose() { }
        public override string ToString() => $"CGColor({Components[0]}, {Components[1]}, {Components[2]}, {Components[3]})";
    }

    /// <summary>A path kept as its list of elements.</summary>
    public class CGPath : INativeObject, IDisposable
    {
        public enum ElementKind { MoveTo, LineTo, CurveTo, Close }
        public readonly List<(ElementKind Kind, CGPoint[] Points)> Elements = new List<(ElementKind, CGPoint[])>();
        public CGPath() { Handle = HandleTable.NewHandle(this); }
        public IntPtr Handle { get; }
        public bool IsEmpty => Elements.Count == 0;
        public CGPoint CurrentPoint { get; private set; }
        public void MoveToPoint(nfloat x, nfloat y) => MoveToPoint(new CGPoint(x, y));
        public void MoveToPoint(CGPoint p) { Elements.Add((ElementKind.MoveTo, new[] { p })); CurrentPoint = p; }
        public void AddLineToPoint(nfloat x, nfloat y) => AddLineToPoint(new CGPoint(x, y));
        public void AddLineToPoint(CGPoint p) { Elements.Add((ElementKind.LineTo, new[] { p })); CurrentPoint = p; }
        public void AddCurveToPoint(CGPoint cp1, CGPoint cp2, CGPoint p) { Elements.Add((ElementKind.CurveTo, new[] { cp1, cp2, p })); CurrentPoint = p; }
        public void AddCurveToPoint(nfloat cp1x, nfloat cp1y, nfloat cp2x, nfloat cp2y, nfloat x, nfloat y) =>
            AddCurveToPoint(new CGPoint(cp1x, cp1y), new CGPoint(cp2x, cp2y), new CGPoint(x, y));
        public void CloseSubpath() => Elements.Add((ElementKind.Close, new CGPoint[0]));
        public void AddRect(CGRect r)
        {
            MoveToPoint(r.X, r.Y); AddLineToPoint(r.GetMaxX(), r.Y); AddLineToPoint(r.GetMaxX(), r.GetMaxY()); AddLineToPoint(r.X, r.GetMaxY()); CloseSubpath();
        }
        public void Dispose() { }
    }

    /// <summary>An image: only its size is kept, nothing is drawn.</summary>
    public class CGImage : INativeObject, IDisposable
    {
        public CGImage(nint width, nint height) { Width = width; Height = height; Handle = HandleTable.NewHandle(this); }
        public IntPtr Handle { get; }
        public nint Width { get; }
        public nint Height { get; }
        public CGImage WithImageInRect(CGRect rect)
        {
            // A rectangle lying outside the image gives a 0-by-0 image in this stub, where
            // CoreGraphics returns null.
            var r = CGRect.Intersect(rect, new CGRect(0, 0, Width, Height));
            return new CGImage((nint)(double)r.Width, (nint)(double)r.Height);
        }
        public void Dispose() { }
    }

    [Flags]
    public enum CGEventFlags : ulong
    {
        NonCoalesced = 0x100,
        AlphaShift = 0x10000,
        Shift = 0x20000,
        Control = 0x40000,
        Alternate = 0x80000,
        Command = 0x100000,
        NumericPad = 0x200000,
        Help = 0x400000,
        SecondaryFn = 0x800000,
        MaskAlphaShift = AlphaShift,
        MaskShift = Shift,
        MaskControl = Control,
        MaskAlternate = Alternate,
        MaskCommand = Command,
        MaskNumericPad = NumericPad,
        MaskSecondaryFn = SecondaryFn,
    }

    public enum CGEventType : uint
    {
        Null = 0, LeftMouseDown = 1, LeftMouseUp = 2, RightMouseDown = 3, RightMouseUp = 4, MouseMoved = 5,
        LeftMouseDragged = 6, RightMouseDragged = 7, KeyDown = 10, KeyUp = 11, FlagsChanged = 12,
        OtherMouseDown = 25, OtherMouseUp = 26, OtherMouseDragged = 27,
        TapDisabledByTimeout = 0xFFFFFFFE, TapDisabledByUserInput = 0xFFFFFFFF,
    }

    [Flags]
    public enum CGEventMask : ulong
    {
        LeftMouseDown = 1 << 1, LeftMouseUp = 1 << 2, RightMouseDown = 1 << 3, RightMouseUp = 1 << 4, MouseMoved = 1 << 5,
        KeyDown = 1 << 10, KeyUp = 1 << 11, FlagsChanged = 1 << 12,
        KeyDownMask = KeyDown, KeyUpMask = KeyUp, FlagsChangedMask = FlagsChanged,
    }

    public enum CGEventTapLocation { HID = 0, Session = 1, AnnotatedSession = 2 }
    public enum CGEventTapPlacement { HeadInsertEventTap = 0, TailAppendEventTap = 1 }
    public enum CGEventTapOptions { Default = 0, ListenOnly = 1 }

    public class CGEventSource
    {
    }

    public enum CGMouseButton : uint { Left = 0, Right = 1, Center = 2 }

    /// <summary>
    /// A keyboard or mouse event. Keyboard events are made by the system-library stand-in, so
    /// P/Invokes on their handle (key code field, flags, Unicode string) read them; mouse events
    /// are kept here. Post hands an event to the enabled event taps (in creation order, on the
    /// posting thread) and then to the system, where no other application receives it.
    /// </summary>
    public class CGEvent : INativeObject, IDisposable
    {
        public delegate IntPtr CGEventTapCallback(IntPtr tapProxyEvent, CGEventType eventType, IntPtr eventRef, IntPtr userInfo);

        const string Lib = Constants.CoreGraphicsLibrary;
        [System.Runtime.InteropServices.DllImport(Lib)] static extern IntPtr CGEventCreateKeyboardEvent(IntPtr source, ushort virtualKey, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)] bool keyDown);
        [System.Runtime.InteropServices.DllImport(Lib)] static extern ulong CGEventGetFlags(IntPtr evt);
        [System.Runtime.InteropServices.DllImport(Lib)] static extern void CGEventSetFlags(IntPtr evt, ulong flags);
        [System.Runtime.InteropServices.DllImport(Lib)] static extern int CGEventGetType(IntPtr evt);
        [System.Runtime.InteropServices.DllImport(Lib, EntryPoint = "CGEventPost")] static extern void CGEventPostNative(int tap, IntPtr evt);

        static readonly List<CFMachPort> taps = new List<CFMachPort>();
        readonly bool native;
        CGEventFlags flags;

        public CGEvent(IntPtr handle) { Handle = handle; native = HandleTable.Lookup(handle) == null; }
        public CGEvent(CGEventSource source, ushort virtualKey, bool keyDown)
        {
            VirtualKey = virtualKey;
            KeyDown = keyDown;
            try
            {
                Handle = CGEventCreateKeyboardEvent(IntPtr.Zero, virtualKey, keyDown);
                native = Handle != IntPtr.Zero;
            }
            catch (DllNotFoundException) { }
            catch (EntryPointNotFoundException) { }
            if (!native)
                Handle = HandleTable.NewHandle(this);
            EventType = keyDown ? CGEventType.KeyDown : CGEventType.KeyUp;
        }
        public CGEvent(CGEventSource source, CGEventType mouseType, CGPoint mouseCursorPosition, CGMouseButton mouseButton)
        {
            Handle = HandleTable.NewHandle(this);
            EventType = mouseType;
            Location = mouseCursorPosition;
            MouseButton = mouseButton;
        }

        public IntPtr Handle { get; }
        public ushort VirtualKey { get; }
        public bool KeyDown { get; }
        public CGPoint Location { get; set; }
        public CGMouseButton MouseButton { get; }
        CGEventType EventType { get; }

        public CGEventFlags Flags
        {
            get => native ? (CGEventFlags)CGEventGetFlags(Handle) : flags;
            set { if (native) CGEventSetFlags(Handle, (ulong)value); else flags = value; }
        }

        /// <summary>Creates an event tap. Taps are created (the process is trusted); they see the events posted through Post.</summary>
        public static CFMachPort CreateTap(CGEventTapLocation location, CGEventTapPlacement place, CGEventTapOptions options,
            CGEventMask mask, CGEventTapCallback cback, IntPtr data)
        {
            var port = new CFMachPort(cback) { Mask = mask, UserInfo = data, ListenOnly = options == CGEventTapOptions.ListenOnly };
            lock (taps)
            {
                if (place == CGEventTapPlacement.HeadInsertEventTap) taps.Insert(0, port);
                else taps.Add(port);
            }
            return port;
        }

        public static void TapEnable(CFMachPort machPort) => machPort.Enabled = true;
        public static void TapDisable(CFMachPort machPort) => machPort.Enabled = false;
        public static bool IsTapEnabled(CFMachPort machPort) => machPort.Enabled;

        /// <summary>
        /// Posts the event: each enabled, valid tap whose mask holds the event's type sees it, and
        /// a tap (not listen-only) that returns zero drops it.
        /// </summary>
        public static void Post(CGEvent evt, CGEventTapLocation location)
        {
            var type = evt.native ? (CGEventType)CGEventGetType(evt.Handle) : evt.EventType;
            CFMachPort[] current;
            lock (taps) current = taps.ToArray();
            foreach (var tap in current)
            {
                if (!tap.Enabled || !tap.IsValid || ((ulong)tap.Mask & (1UL << (int)type)) == 0)
                    continue;
                // A tap that returns a different event does not replace it here. In CoreGraphics
                // the returned event is the one that goes on to later taps and the system.
                var result = tap.Callback(IntPtr.Zero, type, evt.Handle, tap.UserInfo);
                if (result == IntPtr.Zero && !tap.ListenOnly)
                    return;
            }
            if (evt.native)
                CGEventPostNative((int)location, evt.Handle);
        }

        public void Dispose() { }
    }
}
