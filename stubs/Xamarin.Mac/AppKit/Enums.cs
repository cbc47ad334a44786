// Stand-in for Xamarin.Mac (macOS host): AppKit enumerations and string keys.
using System;
using Foundation;

namespace AppKit
{
    /// <summary>Virtual key codes of a US keyboard.</summary>
    public enum NSKey : ulong
    {
        A = 0x00, S = 0x01, D = 0x02, F = 0x03, H = 0x04, G = 0x05, Z = 0x06, X = 0x07, C = 0x08, V = 0x09,
        B = 0x0B, Q = 0x0C, W = 0x0D, E = 0x0E, R = 0x0F, Y = 0x10, T = 0x11,
        D1 = 0x12, D2 = 0x13, D3 = 0x14, D4 = 0x15, D6 = 0x16, D5 = 0x17, Equal = 0x18, D9 = 0x19, D7 = 0x1A,
        Minus = 0x1B, D8 = 0x1C, D0 = 0x1D, RightBracket = 0x1E, O = 0x1F, U = 0x20, LeftBracket = 0x21,
        I = 0x22, P = 0x23, Return = 0x24, L = 0x25, J = 0x26, Quote = 0x27, K = 0x28, Semicolon = 0x29,
        Backslash = 0x2A, Comma = 0x2B, Slash = 0x2C, N = 0x2D, M = 0x2E, Period = 0x2F, Tab = 0x30,
        Space = 0x31, Grave = 0x32, Delete = 0x33, Escape = 0x35, Command = 0x37, Shift = 0x38,
        CapsLock = 0x39, Option = 0x3A, Control = 0x3B, RightShift = 0x3C, RightOption = 0x3D,
        RightControl = 0x3E, Function = 0x3F, F17 = 0x40, KeypadDecimal = 0x41, KeypadMultiply = 0x43,
        KeypadPlus = 0x45, KeypadClear = 0x47, VolumeUp = 0x48, VolumeDown = 0x49, Mute = 0x4A,
        KeypadDivide = 0x4B, KeypadEnter = 0x4C, KeypadMinus = 0x4E, F18 = 0x4F, F19 = 0x50,
        KeypadEquals = 0x51, Keypad0 = 0x52, Keypad1 = 0x53, Keypad2 = 0x54, Keypad3 = 0x55, Keypad4 = 0x56,
        Keypad5 = 0x57, Keypad6 = 0x58, Keypad7 = 0x59, F20 = 0x5A, Keypad8 = 0x5B, Keypad9 = 0x5C,
        F5 = 0x60, F6 = 0x61, F7 = 0x62, F3 = 0x63, F8 = 0x64, F9 = 0x65, F11 = 0x67, F13 = 0x69,
        F16 = 0x6A, F14 = 0x6B, F10 = 0x6D, F12 = 0x6F, F15 = 0x71, Help = 0x72, Home = 0x73, PageUp = 0x74,
        ForwardDelete = 0x75, F4 = 0x76, End = 0x77, F2 = 0x78, PageDown = 0x79, F1 = 0x7A,
        LeftArrow = 0x7B, RightArrow = 0x7C, DownArrow = 0x7D, UpArrow = 0x7E,
    }

    [Flags]
    public enum NSEventModifierMask : ulong
    {
        AlphaShiftKeyMask = 1 << 16,
        ShiftKeyMask = 1 << 17,
        ControlKeyMask = 1 << 18,
        AlternateKeyMask = 1 << 19,
        CommandKeyMask = 1 << 20,
        NumericPadKeyMask = 1 << 21,
        HelpKeyMask = 1 << 22,
        FunctionKeyMask = 1 << 23,
        DeviceIndependentModifierFlagsMask = 0xffff0000,
    }

    public enum NSEventType : ulong
    {
        LeftMouseDown = 1, LeftMouseUp = 2, RightMouseDown = 3, RightMouseUp = 4, MouseMoved = 5,
        LeftMouseDragged = 6, RightMouseDragged = 7, MouseEntered = 8, MouseExited = 9,
        KeyDown = 10, KeyUp = 11, FlagsChanged = 12, ScrollWheel = 22,
        OtherMouseDown = 25, OtherMouseUp = 26, OtherMouseDragged = 27,
    }

    [Flags]
    public enum NSEventMask : ulong
    {
        LeftMouseDown = 1 << 1, LeftMouseUp = 1 << 2, RightMouseDown = 1 << 3, RightMouseUp = 1 << 4,
        MouseMoved = 1 << 5, LeftMouseDragged = 1 << 6, RightMouseDragged = 1 << 7,
        MouseEntered = 1 << 8, MouseExited = 1 << 9, KeyDown = 1 << 10, KeyUp = 1 << 11,
        /// <summary>
        /// This stub has no OtherMouseDragged member, which Xamarin.Mac defines as 1 &lt;&lt; 27; a
        /// monitor still gets those events through AnyEvent.
        /// </summary>
        FlagsChanged = 1 << 12, ScrollWheel = 1 << 22, OtherMouseDown = 1 << 25, OtherMouseUp = 1 << 26,
        AnyEvent = ulong.MaxValue,
    }

    [Flags]
    public enum NSWindowStyle : ulong
    {
        Borderless = 0, Titled = 1, Closable = 2, Miniaturizable = 4, Resizable = 8,
        Utility = 1 << 4, DocModal = 1 << 6, NonactivatingPanel = 1 << 7, TexturedBackground = 1 << 8,
        UnifiedTitleAndToolbar = 1 << 12, Hud = 1 << 13, FullScreenWindow = 1 << 14, FullSizeContentView = 1 << 15,
    }

    public enum NSBackingStore : ulong { Retained = 0, Nonretained = 1, Buffered = 2 }

    public enum NSWindowLevel : long
    {
        Normal = 0, Dock = 20, Floating = 3, MainMenu = 24, ModalPanel = 8, NumberOfWindowLevels = 14,
        PopUpMenu = 101, ScreenSaver = 1000, Status = 25, Submenu = 3, TornOffMenu = 3,
    }

    public enum NSWindowButton : ulong { CloseButton, MiniaturizeButton, ZoomButton, ToolbarButton, DocumentIconButton, DocumentVersionsButton = 6, FullScreenButton = 7 }

    [Flags]
    public enum NSWindowCollectionBehavior : ulong
    {
        Default = 0, CanJoinAllSpaces = 1, MoveToActiveSpace = 2, Managed = 4, Transient = 8, Stationary = 16,
        ParticipatesInCycle = 32, IgnoresCycle = 64, FullScreenPrimary = 128, FullScreenAuxiliary = 256,
    }

    public enum NSWindowOrderingMode : long { Below = -1, Out = 0, Above = 1 }
    public enum NSWindowTitleVisibility : long { Visible = 0, Hidden = 1 }

    [Flags]
    public enum NSViewResizingMask : ulong
    {
        NotSizable = 0, MinXMargin = 1, WidthSizable = 2, MaxXMargin = 4, MinYMargin = 8, HeightSizable = 16, MaxYMargin = 32,
    }

    [Flags]
    public enum NSTrackingAreaOptions : ulong
    {
        MouseEnteredAndExited = 0x01, MouseMoved = 0x02, CursorUpdate = 0x04,
        ActiveWhenFirstResponder = 0x10, ActiveInKeyWindow = 0x20, ActiveInActiveApp = 0x40, ActiveAlways = 0x80,
        AssumeInside = 0x100, InVisibleRect = 0x200, EnabledDuringMouseDrag = 0x400,
    }

    public enum NSFocusRingType : ulong { Default = 0, None = 1, Exterior = 2 }
    public enum NSBorderType : ulong { NoBorder = 0, LineBorder = 1, BezelBorder = 2, GrooveBorder = 3 }
    public enum NSScrollerStyle : long { Legacy = 0, Overlay = 1 }
    public enum NSRulerOrientation : ulong { Horizontal = 0, Vertical = 1 }
    public enum NSRectEdge : ulong { MinXEdge = 0, MinYEdge = 1, MaxXEdge = 2, MaxYEdge = 3 }

    public enum NSTextAlignment : ulong { Left = 0, Right = 1, Center = 2, Justified = 3, Natural = 4 }

    public enum NSLineBreakMode : ulong
    {
        ByWordWrapping = 0, CharWrapping = 1, Clipping = 2, TruncatingHead = 3, TruncatingTail = 4, TruncatingMiddle = 5,
    }

    public enum NSUnderlineStyle : long { None = 0, Single = 1, Thick = 2, Double = 9 }
    public enum NSLigatureType : long { None = 0, Default = 1, All = 2 }
    public enum NSTextLayoutOrientation : long { Horizontal = 0, Vertical = 1 }
    public enum NSSpellingState : long { None = 0, Spelling = 1, Grammar = 2 }

    [Flags]
    public enum NSFontTraitMask : ulong
    {
        Italic = 1, Bold = 2, Unbold = 4, NonStandardCharacterSet = 8, Narrow = 16, Expanded = 32, Condensed = 64,
        SmallCaps = 128, Poster = 256, Compressed = 512, FixedPitch = 1024, Unitalic = 1 << 24,
    }

    [Flags]
    public enum NSFontSymbolicTraits : uint
    {
        ItalicTrait = 1, BoldTrait = 2, ExpandedTrait = 32, CondensedTrait = 64, MonoSpaceTrait = 1024,
        Italic = ItalicTrait, Bold = BoldTrait,
    }

    public enum NSButtonType : ulong
    {
        MomentaryLightButton = 0, PushOnPushOff = 1, Toggle = 2, Switch = 3, Radio = 4, MomentaryChange = 5,
        OnOff = 6, MomentaryPushIn = 7, Accelerator = 8, MultiLevelAccelerator = 9,
    }

    public enum NSBezelStyle : ulong
    {
        Rounded = 1, RegularSquare = 2, Disclosure = 5, ShadowlessSquare = 6, Circular = 7, TexturedSquare = 8,
        HelpButton = 9, SmallSquare = 10, TexturedRounded = 11, RoundRect = 12, Recessed = 13, RoundedDisclosure = 14, Inline = 15,
    }

    public enum NSTextFieldBezelStyle : ulong { Square = 0, Rounded = 1 }

    public enum NSCellStateValue : long { Mixed = -1, Off = 0, On = 1 }

    public enum NSCellImagePosition : ulong
    {
        NoImage = 0, ImageOnly = 1, ImageLeft = 2, ImageRight = 3, ImageBelow = 4, ImageAbove = 5, ImageOverlaps = 6,
        ImageLeading = 7, ImageTrailing = 8,
    }

    public enum NSImageScale : ulong { ProportionallyDown = 0, AxesIndependently = 1, None = 2, ProportionallyUpOrDown = 3 }
    public enum NSImageFrameStyle : ulong { None = 0, Photo = 1, GrayBezel = 2, Groove = 3, Button = 4 }
    public enum NSPopUpArrowPosition : ulong { None = 0, Center = 1, Bottom = 2 }
    public enum NSPopoverBehavior : long { ApplicationDefined = 0, Transient = 1, Semitransient = 2 }

    public enum NSLineCapStyle : ulong { Butt = 0, Round = 1, Square = 2 }
    public enum NSLineJoinStyle : ulong { Miter = 0, Round = 1, Bevel = 2 }
    public enum NSBezierPathElement : ulong { MoveTo = 0, LineTo = 1, CurveTo = 2, ClosePath = 3 }

    public enum NSAlertStyle : ulong { Warning = 0, Informational = 1, Critical = 2 }
    public enum NSAlertButtonReturn : long { First = 1000, Second = 1001, Third = 1002 }

    [Flags]
    public enum NSApplicationActivationOptions : ulong { Default = 0, ActivateAllWindows = 1, ActivateIgnoringOtherWindows = 2, ActivateIgnoringOtherApps = 2 }
    public enum NSApplicationActivationPolicy : long { Regular = 0, Accessory = 1, Prohibited = 2 }
    public enum NSApplicationTerminateReply : ulong { Cancel = 0, Now = 1, Later = 2 }

    public enum NSDragOperation : ulong { None = 0, Copy = 1, Link = 2, Generic = 4, Private = 8, Move = 16, Delete = 32, AllObsolete = ulong.MaxValue }
    public enum NSDraggingContext : long { OutsideApplication = 0, WithinApplication = 1 }

    public enum NSControlSize : ulong { Regular = 0, Small = 1, Mini = 2, Large = 3 }
    public enum NSProgressIndicatorStyle : ulong { Bar = 0, Spinning = 1 }

    /// <summary>The attribute names of attributed strings.</summary>
    public static class NSStringAttributeKey
    {
        public static readonly NSString Font = new NSString("NSFont");
        public static readonly NSString ForegroundColor = new NSString("NSColor");
        public static readonly NSString BackgroundColor = new NSString("NSBackgroundColor");
        public static readonly NSString ParagraphStyle = new NSString("NSParagraphStyle");
        public static readonly NSString UnderlineStyle = new NSString("NSUnderline");
        public static readonly NSString UnderlineColor = new NSString("NSUnderlineColor");
        public static readonly NSString StrikethroughStyle = new NSString("NSStrikethrough");
        public static readonly NSString StrikethroughColor = new NSString("NSStrikethroughColor");
        public static readonly NSString StrokeColor = new NSString("NSStrokeColor");
        public static readonly NSString StrokeWidth = new NSString("NSStrokeWidth");
        public static readonly NSString Shadow = new NSString("NSShadow");
        public static readonly NSString Link = new NSString("NSLink");
        public static readonly NSString KerningAdjustment = new NSString("NSKern");
        public static readonly NSString BaselineOffset = new NSString("NSBaselineOffset");
        public static readonly NSString ToolTip = new NSString("NSToolTip");
        public static readonly NSString Cursor = new NSString("NSCursor");
    }
}
