// Stand-in for Xamarin.Mac (macOS host): responders, views, controls, cells, buttons and the
// small view types. Views keep their frames, subviews, superview, window and values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSResponder : NSObject
    {
        public NSResponder() { }
        public NSResponder(IntPtr handle) : base(handle) { }
        public NSResponder(NSCoder coder) : base(coder) { }
        protected NSResponder(NSObjectFlag t) : base(t) { }

        public virtual NSResponder NextResponder { get; set; }
        public virtual NSMenu Menu { get; set; }

        public virtual bool AcceptsFirstResponder() => false;
        public virtual bool BecomeFirstResponder() => true;
        public virtual bool ResignFirstResponder() => true;

        public virtual void MouseDown(NSEvent theEvent) => NextResponder?.MouseDown(theEvent);
        public virtual void MouseUp(NSEvent theEvent) => NextResponder?.MouseUp(theEvent);
        public virtual void MouseDragged(NSEvent theEvent) => NextResponder?.MouseDragged(theEvent);
        public virtual void MouseMoved(NSEvent theEvent) => NextResponder?.MouseMoved(theEvent);
        public virtual void MouseEntered(NSEvent theEvent) => NextResponder?.MouseEntered(theEvent);
        public virtual void MouseExited(NSEvent theEvent) => NextResponder?.MouseExited(theEvent);
        public virtual void RightMouseDown(NSEvent theEvent) => NextResponder?.RightMouseDown(theEvent);
        public virtual void RightMouseUp(NSEvent theEvent) => NextResponder?.RightMouseUp(theEvent);
        public virtual void OtherMouseDown(NSEvent theEvent) => NextResponder?.OtherMouseDown(theEvent);
        public virtual void ScrollWheel(NSEvent theEvent) => NextResponder?.ScrollWheel(theEvent);
        public virtual void KeyDown(NSEvent theEvent) => NextResponder?.KeyDown(theEvent);
        public virtual void KeyUp(NSEvent theEvent) => NextResponder?.KeyUp(theEvent);
        public virtual void FlagsChanged(NSEvent theEvent) => NextResponder?.FlagsChanged(theEvent);
        public virtual void CursorUpdate(NSEvent theEvent) { }
        public virtual void DoCommandBySelector(Selector selector) => NextResponder?.DoCommandBySelector(selector);
        public virtual void InsertText(NSObject insertString) => NextResponder?.InsertText(insertString);
        /// <summary>
        /// Always false here, and NSView does not override it; in AppKit an NSView offers the key
        /// equivalent to its subviews before answering.
        /// </summary>
        public virtual bool PerformKeyEquivalent(NSEvent theEvent) => false;
    }

    public class NSTrackingArea : NSObject
    {
        public NSTrackingArea(CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSDictionary userInfo)
        {
            Rect = rect; Options = options; Owner = owner; UserInfo = userInfo;
        }
        public CGRect Rect { get; }
        public NSTrackingAreaOptions Options { get; }
        public NSObject Owner { get; }
        public NSDictionary UserInfo { get; }
    }

    public class NSGestureRecognizer : NSObject
    {
        readonly Action<NSGestureRecognizer> action;
        public NSGestureRecognizer() { }
        public NSGestureRecognizer(Action action) { this.action = _ => action?.Invoke(); }
        protected NSGestureRecognizer(Action<NSGestureRecognizer> action) { this.action = action; }

        public NSView View { get; internal set; }
        public bool Enabled { get; set; } = true;
        public NSGestureRecognizerState State { get; set; }
        internal CGPoint LocationInWindow { get; set; }

        public CGPoint LocationInView(NSView view) => view == null ? LocationInWindow : view.ConvertPointFromView(LocationInWindow, null);

        /// <summary>Runs the recognizer's action as if its gesture was recognized at the point (window coordinates).</summary>
        public void Recognize(CGPoint locationInWindow)
        {
            if (!Enabled) return;
            LocationInWindow = locationInWindow;
            State = NSGestureRecognizerState.Recognized;
            action?.Invoke(this);
            State = NSGestureRecognizerState.Possible;
        }
    }

    public enum NSGestureRecognizerState : long { Possible = 0, Began = 1, Changed = 2, Ended = 3, Cancelled = 4, Failed = 5, Recognized = 3 }

    public class NSClickGestureRecognizer : NSGestureRecognizer
    {
        public NSClickGestureRecognizer() { }
        public NSClickGestureRecognizer(Action action) : base(action) { }
        public NSClickGestureRecognizer(Action<NSClickGestureRecognizer> action) : base(r => action?.Invoke((NSClickGestureRecognizer)r)) { }
        public nint NumberOfClicksRequired { get; set; } = 1;
        public nuint ButtonMask { get; set; } = 1;
    }

    public class NSPanGestureRecognizer : NSGestureRecognizer
    {
        public NSPanGestureRecognizer(Action<NSPanGestureRecognizer> action) : base(r => action?.Invoke((NSPanGestureRecognizer)r)) { }
    }

    public interface INSDraggingSource { }

    public class NSDraggingItem : NSObject
    {
        public NSDraggingItem(INSPasteboardWriting pasteboardWriter) { Item = pasteboardWriter; }
        public INSPasteboardWriting Item { get; }
        public CGRect DraggingFrame { get; set; }
        public NSObject Contents { get; private set; }
        public void SetDraggingFrame(CGRect frame, NSObject contents) { DraggingFrame = frame; Contents = contents; }
    }

    /// <summary>A drag; its items are put on the drag pasteboard. No drop happens here.</summary>
    public class NSDraggingSession : NSObject
    {
        internal NSDraggingSession(NSDraggingItem[] items, INSDraggingSource source) { Items = items; Source = source; }
        public NSDraggingItem[] Items { get; }
        public INSDraggingSource Source { get; }
        public NSPasteboard DraggingPasteboard => NSPasteboard.DragPasteboard;
    }

    /// <summary>A view: a frame in its superview's coordinates, subviews and an optional layer.</summary>
    public class NSView : NSResponder
    {
        public static readonly NSString BoundsChangedNotification = new NSString("NSViewBoundsDidChangeNotification");
        public static readonly NSString FrameChangedNotification = new NSString("NSViewFrameDidChangeNotification");

        readonly List<NSView> subviews = new List<NSView>();
        readonly List<NSTrackingArea> trackingAreas = new List<NSTrackingArea>();
        readonly List<NSGestureRecognizer> gestureRecognizers = new List<NSGestureRecognizer>();
        CGRect frame;
        CGPoint boundsOrigin;
        NSWindow window;
        CALayer layer;

        public NSView() { }
        public NSView(CGRect frameRect) { frame = frameRect; }
        public NSView(IntPtr handle) : base(handle) { }
        public NSView(NSCoder coder) : base(coder) { }
        protected NSView(NSObjectFlag t) : base(t) { }

        public virtual CGRect Frame
        {
            get => frame;
            set
            {
                if (frame.Size != value.Size) SetFrameSize(value.Size);
                if (frame.Location != value.Location) SetFrameOrigin(value.Location);
            }
        }

        public virtual void SetFrameOrigin(CGPoint newOrigin)
        {
            frame.Location = newOrigin;
            if (layer != null) layer.Frame = new CGRect(newOrigin, frame.Size);
            Posted(FrameChangedNotification);
        }

        /// <summary>Sets the size; subviews follow their autoresizing masks, and the bounds-changed notification is posted.</summary>
        public virtual void SetFrameSize(CGSize newSize)
        {
            var old = frame.Size;
            frame.Size = newSize;
            if (layer != null) layer.Frame = new CGRect(frame.Location, newSize);
            if (AutoresizesSubviews) ResizeSubviewsWithOldSize(old);
            Posted(FrameChangedNotification);
            Posted(BoundsChangedNotification);
        }

        public virtual void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            nfloat dw = frame.Width - oldSize.Width, dh = frame.Height - oldSize.Height;
            if (dw == 0 && dh == 0) return;
            foreach (var v in subviews.ToArray())
            {
                var m = v.AutoresizingMask;
                if (m == NSViewResizingMask.NotSizable) continue;
                var f = v.Frame;
                if (m.HasFlag(NSViewResizingMask.WidthSizable)) f.Width += dw;
                else if (m.HasFlag(NSViewResizingMask.MinXMargin)) f.X += dw;
                if (m.HasFlag(NSViewResizingMask.HeightSizable)) f.Height += dh;
                else if (m.HasFlag(NSViewResizingMask.MinYMargin)) f.Y += dh;
                v.Frame = f;
            }
        }

        public virtual CGRect Bounds
        {
            get => new CGRect(boundsOrigin, frame.Size);
            set
            {
                boundsOrigin = value.Location;
                if (value.Size != frame.Size) SetFrameSize(value.Size);
                else Posted(BoundsChangedNotification);
            }
        }

        public bool PostsFrameChangedNotifications { get; set; } = true;
        public bool PostsBoundsChangedNotifications { get; set; } = true;

        void Posted(NSString name)
        {
            if ((name == BoundsChangedNotification && PostsBoundsChangedNotifications) || (name == FrameChangedNotification && PostsFrameChangedNotifications))
                NSNotificationCenter.DefaultCenter.PostNotificationName(name, this);
        }

        public NSView[] Subviews
        {
            get => subviews.ToArray();
            set
            {
                foreach (var v in subviews.ToArray()) v.RemoveFromSuperview();
                if (value != null) foreach (var v in value) AddSubview(v);
            }
        }

        public NSView Superview { get; private set; }
        public override NSResponder NextResponder { get => base.NextResponder ?? (NSResponder)Superview ?? window; set => base.NextResponder = value; }
        public virtual NSWindow Window => window;

        public virtual void AddSubview(NSView aView)
        {
            if (aView == null || aView == this) return;
            aView.RemoveFromSuperview();
            subviews.Add(aView);
            aView.Superview = this;
            aView.MoveToWindow(window);
            DidAddSubview(aView);
        }

        public virtual void AddSubview(NSView aView, NSWindowOrderingMode place, NSView otherView)
        {
            if (aView == null) return;
            aView.RemoveFromSuperview();
            var i = otherView == null ? -1 : subviews.IndexOf(otherView);
            if (i < 0) i = place == NSWindowOrderingMode.Below ? 0 : subviews.Count;
            else if (place == NSWindowOrderingMode.Above) i++;
            subviews.Insert(i, aView);
            aView.Superview = this;
            aView.MoveToWindow(window);
            DidAddSubview(aView);
        }

        public virtual void DidAddSubview(NSView subview) { }
        public virtual void WillRemoveSubview(NSView subview) { }

        public virtual void RemoveFromSuperview()
        {
            var parent = Superview;
            if (parent == null) return;
            parent.WillRemoveSubview(this);
            parent.subviews.Remove(this);
            Superview = null;
            MoveToWindow(null);
        }

        public void ReplaceSubviewWith(NSView oldView, NSView newView)
        {
            var i = subviews.IndexOf(oldView);
            if (i < 0) { AddSubview(newView); return; }
            oldView.RemoveFromSuperview();
            newView.RemoveFromSuperview();
            subviews.Insert(i, newView);
            newView.Superview = this;
            newView.MoveToWindow(window);
        }

        public bool IsDescendantOf(NSView view)
        {
            for (var v = this; v != null; v = v.Superview) if (v == view) return true;
            return false;
        }

        internal void MoveToWindow(NSWindow newWindow)
        {
            if (window == newWindow) return;
            window = newWindow;
            foreach (var v in subviews.ToArray()) v.MoveToWindow(newWindow);
            ViewDidMoveToWindow();
        }

        public virtual void ViewWillMoveToWindow(NSWindow newWindow) { }
        public virtual void ViewDidMoveToWindow() { }
        /// <summary>
        /// This stub never calls ViewWillMoveToWindow or ViewDidMoveToSuperview. AppKit calls both
        /// when a view changes window or superview.
        /// </summary>
        public virtual void ViewDidMoveToSuperview() { }

        public virtual bool Hidden { get; set; }
        public bool IsHiddenOrHasHiddenAncestor => Hidden || (Superview?.IsHiddenOrHasHiddenAncestor ?? false);
        public virtual nfloat AlphaValue { get; set; } = 1;
        public virtual bool IsFlipped => false;
        public virtual bool IsOpaque => false;
        public virtual string ToolTip { get; set; }
        public virtual string Identifier { get; set; }
        public virtual nint Tag { get; set; }
        public virtual NSViewResizingMask AutoresizingMask { get; set; }
        public virtual bool AutoresizesSubviews { get; set; } = true;
        public virtual bool TranslatesAutoresizingMaskIntoConstraints { get; set; } = true;
        public virtual NSFocusRingType FocusRingType { get; set; }
        public virtual NSShadow Shadow { get; set; }
        public virtual NSAppearance Appearance { get; set; }
        public virtual bool NeedsDisplay { get; set; }
        public virtual bool NeedsLayout { get; set; }
        public virtual bool CanDrawSubviewsIntoLayer { get; set; }
        public virtual NSViewLayerContentsRedrawPolicy LayerContentsRedrawPolicy { get; set; }

        public virtual bool WantsLayer { get; set; }
        /// <summary>A view under a view that wants a layer is layer-backed too, and gets its own backing layer.</summary>
        public virtual CALayer Layer
        {
            get
            {
                if (layer == null && (WantsLayer || Superview?.Layer != null)) layer = MakeBackingLayer();
                return layer;
            }
            set
            {
                layer = value;
                if (layer != null) layer.Frame = frame;
            }
        }
        public virtual CALayer MakeBackingLayer() => new CALayer { Frame = frame };

        public virtual void DrawRect(CGRect dirtyRect) { }
        public void SetNeedsDisplayInRect(CGRect invalidRect) => NeedsDisplay = true;
        public void SetNeedsDisplay() => NeedsDisplay = true;
        /// <summary>
        /// Display and DisplayIfNeeded only clear NeedsDisplay and never call DrawRect. AppKit
        /// draws the view through DrawRect here.
        /// </summary>
        public void Display() => NeedsDisplay = false;
        public void DisplayIfNeeded() => NeedsDisplay = false;
        /// <summary>
        /// Layout and LayoutSubtreeIfNeeded only clear NeedsLayout. No constraints are solved and
        /// no subview frames change.
        /// </summary>
        public virtual void Layout() => NeedsLayout = false;
        public void LayoutSubtreeIfNeeded() => NeedsLayout = false;
        public virtual void UpdateLayer() { }
        public void LockFocus() { }
        public void UnlockFocus() { }

        public virtual bool AcceptsFirstMouse(NSEvent theEvent) => false;
        public virtual bool MouseDownCanMoveWindow => false;

        /// <summary>The deepest visible subview containing the point (in the superview's coordinates), or this view.</summary>
        public virtual NSView HitTest(CGPoint aPoint)
        {
            if (Hidden || !frame.Contains(aPoint)) return null;
            var local = new CGPoint(aPoint.X - frame.X + boundsOrigin.X, aPoint.Y - frame.Y + boundsOrigin.Y);
            for (int i = subviews.Count - 1; i >= 0; i--)
            {
                var hit = subviews[i].HitTest(local);
                if (hit != null) return hit;
            }
            return this;
        }

        // Tracking areas

        public NSTrackingArea[] TrackingAreas() => trackingAreas.ToArray();
        public virtual void AddTrackingArea(NSTrackingArea trackingArea) { if (trackingArea != null && !trackingAreas.Contains(trackingArea)) trackingAreas.Add(trackingArea); }
        public virtual void RemoveTrackingArea(NSTrackingArea trackingArea) => trackingAreas.Remove(trackingArea);
        public virtual void UpdateTrackingAreas() { }

        // Gestures

        public NSGestureRecognizer[] GestureRecognizers => gestureRecognizers.ToArray();
        public virtual void AddGestureRecognizer(NSGestureRecognizer gestureRecognizer)
        {
            if (gestureRecognizer == null || gestureRecognizers.Contains(gestureRecognizer)) return;
            gestureRecognizers.Add(gestureRecognizer);
            gestureRecognizer.View = this;
        }
        public virtual void RemoveGestureRecognizer(NSGestureRecognizer gestureRecognizer)
        {
            if (gestureRecognizers.Remove(gestureRecognizer)) gestureRecognizer.View = null;
        }

        // Dragging

        public NSDraggingSession BeginDraggingSession(NSDraggingItem[] items, NSEvent evnt, INSDraggingSource source)
        {
            var pb = NSPasteboard.DragPasteboard;
            pb.ClearContents();
            foreach (var item in items ?? new NSDraggingItem[0])
                if (item.Item is NSPasteboardItem pi) pb.WriteItem(pi);
                else if (item.Item is NSString s) pb.SetStringForType(s, NSPasteboard.NSPasteboardTypeString);
            return new NSDraggingSession(items, source);
        }

        /// <summary>
        /// The types are ignored in this stub. AppKit records them so the view can accept drops of
        /// those types.
        /// </summary>
        public void RegisterForDraggedTypes(string[] newTypes) { }

        // Coordinates: each view's frame is in its superview's coordinates, without flipping.

        CGPoint ToWindow(CGPoint p)
        {
            for (var v = this; v != null; v = v.Superview)
                p = new CGPoint(p.X - v.boundsOrigin.X + v.frame.X, p.Y - v.boundsOrigin.Y + v.frame.Y);
            return p;
        }

        CGPoint FromWindow(CGPoint p)
        {
            var chain = new List<NSView>();
            for (var v = this; v != null; v = v.Superview) chain.Add(v);
            for (int i = chain.Count - 1; i >= 0; i--)
                p = new CGPoint(p.X - chain[i].frame.X + chain[i].boundsOrigin.X, p.Y - chain[i].frame.Y + chain[i].boundsOrigin.Y);
            return p;
        }

        public CGPoint ConvertPointToView(CGPoint aPoint, NSView aView)
        {
            var w = ToWindow(aPoint);
            return aView == null ? w : aView.FromWindow(w);
        }

        public CGPoint ConvertPointFromView(CGPoint aPoint, NSView aView)
        {
            var w = aView == null ? aPoint : aView.ToWindow(aPoint);
            return FromWindow(w);
        }

        public CGRect ConvertRectToView(CGRect aRect, NSView aView) => new CGRect(ConvertPointToView(aRect.Location, aView), aRect.Size);
        public CGRect ConvertRectFromView(CGRect aRect, NSView aView) => new CGRect(ConvertPointFromView(aRect.Location, aView), aRect.Size);

        public NSScrollView EnclosingScrollView
        {
            get
            {
                for (var v = Superview; v != null; v = v.Superview) if (v is NSScrollView s) return s;
                return null;
            }
        }

        /// <summary>
        /// The whole bounds are returned, with no clipping by superviews or an enclosing scroll
        /// view as in AppKit.
        /// </summary>
        public CGRect VisibleRect() => Bounds;
        public void ScrollPoint(CGPoint point) { }
        /// <summary>
        /// Nothing scrolls, yet the result is always true; AppKit returns whether scrolling took
        /// place.
        /// </summary>
        public bool ScrollRectToVisible(CGRect rect) => true;

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }

    public enum NSViewLayerContentsRedrawPolicy : long { Never = 0, OnSetNeedsDisplay = 1, DuringViewResize = 2, BeforeViewResize = 3 }

    /// <summary>A cell: the value, font and state of a control (the control's properties live here).</summary>
    public class NSCell : NSObject
    {
        string stringValue = string.Empty;
        NSAttributedString attributed;

        public NSCell() { }
        public NSCell(string aString) { stringValue = aString ?? ""; }
        public NSCell(IntPtr handle) : base(handle) { }
        public NSCell(NSCoder coder) : base(coder) { }

        public virtual string StringValue
        {
            get => attributed?.Value ?? stringValue;
            set { stringValue = value ?? ""; attributed = null; }
        }
        public virtual NSAttributedString AttributedStringValue
        {
            get => attributed ?? new NSAttributedString(stringValue, Font == null ? null : new NSDictionary(NSStringAttributeKey.Font, Font));
            set { attributed = value; stringValue = value?.Value ?? ""; }
        }
        public virtual string Title { get => StringValue; set => StringValue = value; }
        public virtual NSObject ObjectValue { get => new NSString(StringValue); set => StringValue = value?.ToString(); }
        public virtual int IntValue { get => int.TryParse(StringValue, out var i) ? i : 0; set => StringValue = value.ToString(); }
        public virtual double DoubleValue { get => double.TryParse(StringValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0; set => StringValue = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        public virtual NSFont Font { get; set; } = NSFont.SystemFontOfSize(NSFont.SystemFontSize);
        public virtual NSTextAlignment Alignment { get; set; } = NSTextAlignment.Natural;
        public virtual NSLineBreakMode LineBreakMode { get; set; } = NSLineBreakMode.ByWordWrapping;
        public virtual bool Enabled { get; set; } = true;
        public virtual bool Editable { get; set; }
        public virtual bool Selectable { get; set; }
        public virtual bool Bordered { get; set; }
        public virtual bool Bezeled { get; set; }
        public virtual bool Highlighted { get; set; }
        public virtual bool Wraps { get; set; }
        public virtual bool Scrollable { get; set; }
        public virtual bool UsesSingleLineMode { get; set; }
        public virtual bool Truncates { get; set; }
        public virtual NSCellStateValue State { get; set; }
        public virtual NSImage Image { get; set; }
        public virtual NSFocusRingType FocusRingType { get; set; }
        public virtual NSControlSize ControlSize { get; set; }
        public virtual NSView ControlView { get; set; }
        public virtual NSObject RepresentedObject { get; set; }
        public virtual nint Tag { get; set; }

        public virtual CGSize CellSize => CellSizeForBounds(new CGRect(0, 0, nfloat.MaxValue, nfloat.MaxValue));
        public virtual CGSize CellSizeForBounds(CGRect bounds) => AttributedStringValue.Measure(bounds.Width);
        public virtual CGRect DrawingRectForBounds(CGRect theRect) => theRect;
        public virtual CGRect TitleRectForBounds(CGRect theRect) => theRect;
        public virtual CGRect ImageRectForBounds(CGRect theRect) => theRect;
        public virtual void DrawWithFrame(CGRect cellFrame, NSView inView) => DrawInteriorWithFrame(cellFrame, inView);
        public virtual void DrawInteriorWithFrame(CGRect cellFrame, NSView inView) { }
        public virtual void DrawFocusRing(CGRect cellFrameMask, NSView inControlView) { }
        public virtual void Highlight(bool flag, CGRect withFrame, NSView inView) => Highlighted = flag;
    }

    public class NSActionCell : NSCell
    {
        public NSActionCell() { }
        public NSActionCell(string aString) : base(aString) { }
        public NSActionCell(IntPtr handle) : base(handle) { }
    }

    /// <summary>A control: its values are kept in its cell. Activated is raised by PerformClick (and by the code).</summary>
    public class NSControl : NSView
    {
        NSCell cell;

        public NSControl() { }
        public NSControl(CGRect frameRect) : base(frameRect) { }
        public NSControl(IntPtr handle) : base(handle) { }
        public NSControl(NSCoder coder) : base(coder) { }
        protected NSControl(NSObjectFlag t) : base(t) { }

        protected virtual NSCell CreateDefaultCell() => new NSActionCell();
        internal NSCell BaseCell { get => cell ??= CreateDefaultCell(); set { cell = value; if (value != null) value.ControlView = this; } }

        public virtual NSCell Cell { get => BaseCell; set => BaseCell = value; }

        public event EventHandler Activated;
        public virtual Selector Action { get; set; }
        public virtual NSObject Target { get; set; }

        /// <summary>Sends the control's action: raises Activated.</summary>
        public virtual bool SendAction(Selector theAction, NSObject theTarget)
        {
            // Both arguments are ignored, and only Activated is raised. AppKit sends the action to
            // the target, or up the responder chain when the target is null.
            Activated?.Invoke(this, EventArgs.Empty);
            return true;
        }
        public void PerformClick(NSObject sender)
        {
            if (Enabled) OnClicked();
        }
        internal virtual void OnClicked() => SendAction(Action, Target);
        protected void RaiseActivated() => Activated?.Invoke(this, EventArgs.Empty);

        public virtual string StringValue { get => BaseCell.StringValue; set => BaseCell.StringValue = value; }
        public virtual NSAttributedString AttributedStringValue { get => BaseCell.AttributedStringValue; set => BaseCell.AttributedStringValue = value; }
        public virtual NSObject ObjectValue { get => BaseCell.ObjectValue; set => BaseCell.ObjectValue = value; }
        public virtual int IntValue { get => BaseCell.IntValue; set => BaseCell.IntValue = value; }
        public virtual double DoubleValue { get => BaseCell.DoubleValue; set => BaseCell.DoubleValue = value; }
        public virtual float FloatValue { get => (float)BaseCell.DoubleValue; set => BaseCell.DoubleValue = value; }
        public virtual NSFont Font { get => BaseCell.Font; set => BaseCell.Font = value; }
        public virtual NSTextAlignment Alignment { get => BaseCell.Alignment; set => BaseCell.Alignment = value; }
        public virtual NSLineBreakMode LineBreakMode { get => BaseCell.LineBreakMode; set => BaseCell.LineBreakMode = value; }
        public virtual bool Enabled { get => BaseCell.Enabled; set => BaseCell.Enabled = value; }
        public virtual bool Highlighted { get => BaseCell.Highlighted; set => BaseCell.Highlighted = value; }
        public virtual NSControlSize ControlSize { get => BaseCell.ControlSize; set => BaseCell.ControlSize = value; }
        public virtual bool IgnoresMultiClick { get; set; }
        public virtual NSObject RepresentedObject { get; set; }

        public virtual void SizeToFit()
        {
            var s = BaseCell.CellSize;
            SetFrameSize(new CGSize(s.Width + 4, s.Height + 4));
        }
        public virtual CGSize SizeThatFits(CGSize size) => BaseCell.CellSizeForBounds(new CGRect(CGPoint.Empty, size));
        public virtual CGSize IntrinsicContentSize => BaseCell.CellSize;
        public NSText CurrentEditor => this is NSTextField f ? Window?.FieldEditorFor(f) : null;
        public bool AbortEditing() => true;
        /// <summary>Ends the field editor's editing of this control.</summary>
        public void EndEditing(NSText textObj) => Window?.EndEditingFor(this);
        public void ValidateEditing() { }
    }

    public class NSButtonCell : NSActionCell
    {
        public NSButtonCell() { }
        public NSButtonCell(string aString) : base(aString) { }
        public NSButtonCell(IntPtr handle) : base(handle) { }
        public NSButtonCell(NSCoder coder) : base() { }

        public virtual NSAttributedString AttributedTitle { get => AttributedStringValue; set => AttributedStringValue = value; }
        public virtual NSColor BackgroundColor { get; set; }
        public virtual NSBezelStyle BezelStyle { get; set; } = NSBezelStyle.Rounded;
        public virtual NSCellImagePosition ImagePosition { get; set; }
        public virtual NSImageScale ImageScaling { get; set; }
        public virtual bool ImageHugsTitle { get; set; }
        public virtual bool ShowsBorderOnlyWhileMouseInside { get; set; }
        public virtual bool Transparent { get; set; }
        public virtual NSButtonType ButtonType { get; private set; }
        public virtual bool AllowsMixedState { get; set; }
        public virtual string KeyEquivalent { get; set; } = "";
        public void SetButtonType(NSButtonType aType) => ButtonType = aType;
        public virtual CGRect DrawTitle(NSAttributedString title, CGRect frame, NSView controlView) => frame;
        public virtual void DrawImage(NSImage image, CGRect frame, NSView controlView) { }
        public virtual void DrawBezelWithFrame(CGRect frame, NSView controlView) { }
    }

    public class NSButton : NSControl
    {
        public NSButton() { SetButtonType(NSButtonType.MomentaryPushIn); }
        public NSButton(CGRect frameRect) : base(frameRect) { SetButtonType(NSButtonType.MomentaryPushIn); }
        public NSButton(IntPtr handle) : base(handle) { }
        public NSButton(NSCoder coder) : base(coder) { }
        protected NSButton(NSObjectFlag t) : base(t) { }

        public static NSButton CreateButton(string title, Action action)
        {
            var b = new NSButton { Title = title ?? "" };
            b.Activated += (s, e) => action?.Invoke();
            return b;
        }
        public static NSButton CreateCheckbox(string title, Action action)
        {
            var b = CreateButton(title, action);
            b.SetButtonType(NSButtonType.Switch);
            return b;
        }

        protected override NSCell CreateDefaultCell() => new NSButtonCell();
        NSButtonCell ButtonCell => BaseCell as NSButtonCell ?? new NSButtonCell();

        public new NSButtonCell Cell { get => BaseCell as NSButtonCell; set => BaseCell = value; }

        public virtual string Title { get => BaseCell.Title; set => BaseCell.Title = value; }
        public virtual NSAttributedString AttributedTitle { get => BaseCell.AttributedStringValue; set => BaseCell.AttributedStringValue = value; }
        public virtual string AlternateTitle { get; set; }
        public virtual NSImage Image { get => BaseCell.Image; set => BaseCell.Image = value; }
        public virtual NSImage AlternateImage { get; set; }
        public virtual NSCellStateValue State { get => BaseCell.State; set => BaseCell.State = value; }
        public virtual bool Bordered { get => BaseCell.Bordered; set => BaseCell.Bordered = value; }
        public virtual NSBezelStyle BezelStyle { get => ButtonCell.BezelStyle; set => ButtonCell.BezelStyle = value; }
        public virtual NSColor BezelColor { get; set; }
        public virtual NSColor ContentTintColor { get; set; }
        public virtual NSCellImagePosition ImagePosition { get => ButtonCell.ImagePosition; set => ButtonCell.ImagePosition = value; }
        public virtual NSImageScale ImageScaling { get => ButtonCell.ImageScaling; set => ButtonCell.ImageScaling = value; }
        public virtual bool ImageHugsTitle { get => ButtonCell.ImageHugsTitle; set => ButtonCell.ImageHugsTitle = value; }
        public virtual bool AllowsMixedState { get => ButtonCell.AllowsMixedState; set => ButtonCell.AllowsMixedState = value; }
        public virtual bool ShowsBorderOnlyWhileMouseInside { get => ButtonCell.ShowsBorderOnlyWhileMouseInside; set => ButtonCell.ShowsBorderOnlyWhileMouseInside = value; }
        public virtual bool Transparent { get => ButtonCell.Transparent; set => ButtonCell.Transparent = value; }
        public virtual string KeyEquivalent { get => ButtonCell.KeyEquivalent; set => ButtonCell.KeyEquivalent = value; }
        public NSButtonType ButtonType => ButtonCell.ButtonType;
        public virtual void SetButtonType(NSButtonType aType) => ButtonCell.SetButtonType(aType);

        /// <summary>A click: toggles the state of on/off, switch and radio buttons, then raises Activated.</summary>
        internal override void OnClicked()
        {
            switch (ButtonType)
            {
                case NSButtonType.PushOnPushOff:
                case NSButtonType.Toggle:
                case NSButtonType.Switch:
                case NSButtonType.OnOff:
                    // AllowsMixedState is not read, so the state only flips between On and Off.
                    // AppKit also steps through the mixed state when it is set.
                    State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
                    break;
                case NSButtonType.Radio:
                    // Other radio buttons with the same superview and action stay On here. AppKit
                    // turns them Off.
                    State = NSCellStateValue.On;
                    break;
            }
            base.OnClicked();
        }
    }

    public class NSImageView : NSControl
    {
        public NSImageView() { }
        public NSImageView(CGRect frameRect) : base(frameRect) { }
        public NSImageView(IntPtr handle) : base(handle) { }
        public static NSImageView FromImage(NSImage image) => new NSImageView { Image = image };
        public virtual NSImage Image { get; set; }
        public virtual NSImageScale ImageScaling { get; set; }
        public virtual NSImageFrameStyle ImageFrameStyle { get; set; }
        public virtual NSImageAlignment ImageAlignment { get; set; }
        public virtual bool Editable { get; set; }
        public virtual bool Animates { get; set; }
        public virtual NSColor ContentTintColor { get; set; }
    }

    public enum NSImageAlignment : ulong { Center = 0, Top, TopLeft, TopRight, Left, Bottom, BottomLeft, BottomRight, Right }

    public class NSProgressIndicator : NSView
    {
        public NSProgressIndicator() { }
        public NSProgressIndicator(CGRect frameRect) : base(frameRect) { }
        public NSProgressIndicator(IntPtr handle) : base(handle) { }
        public bool Animating { get; private set; }
        public double DoubleValue { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; } = 100;
        public bool Indeterminate { get; set; } = true;
        public NSProgressIndicatorStyle Style { get; set; }
        public bool DisplayedWhenStopped { get; set; } = true;
        public void StartAnimation(NSObject sender) => Animating = true;
        public void StopAnimation(NSObject sender) => Animating = false;
        public void IncrementBy(double delta) => DoubleValue += delta;
    }

    public class NSSlider : NSControl
    {
        public NSSlider() { }
        public NSSlider(CGRect frameRect) : base(frameRect) { }
        public NSSlider(IntPtr handle) : base(handle) { }
        public double MinValue { get; set; }
        public double MaxValue { get; set; } = 1;
        public NSColor TrackFillColor { get; set; }
    }

    public class NSBox : NSView
    {
        public NSBox() { }
        public NSBox(CGRect frameRect) : base(frameRect) { }
        public string Title { get; set; }
        public NSColor FillColor { get; set; }
        public NSColor BorderColor { get; set; }
        public nfloat CornerRadius { get; set; }
        /// <summary>
        /// ContentView is only stored and never added as a subview. In AppKit the box's content
        /// view is one of its subviews.
        /// </summary>
        public NSView ContentView { get; set; }
    }
}
