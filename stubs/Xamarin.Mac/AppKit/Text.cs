// Stand-in for Xamarin.Mac (macOS host): text fields, text views, the window's field editor,
// text storage and a plain text layout, scroll views, rulers and combo boxes.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public delegate bool NSControlCommand(NSControl control, NSTextView textView, Selector commandSelector);

    public class NSTextFieldCell : NSActionCell
    {
        public NSTextFieldCell() { }
        public NSTextFieldCell(string aString) : base(aString) { }
        public NSTextFieldCell(IntPtr handle) : base(handle) { }
        public NSTextFieldCell(NSCoder coder) : base() { }

        public virtual NSColor TextColor { get; set; } = NSColor.ControlText;
        public virtual NSColor BackgroundColor { get; set; }
        public virtual bool DrawsBackground { get; set; }
        public virtual string PlaceholderString { get; set; }
        public virtual NSAttributedString PlaceholderAttributedString { get; set; }
        public virtual NSTextFieldBezelStyle BezelStyle { get; set; }
        public virtual bool AllowsEditingTextAttributes { get; set; }
    }

    public class NSTextFieldDelegate : NSObject
    {
        public NSTextFieldDelegate() { }
        public NSTextFieldDelegate(IntPtr handle) : base(handle) { }
        public virtual bool DoCommandBySelector(NSControl control, NSTextView textView, Selector commandSelector) => false;
        public virtual void Changed(NSNotification notification) { }
        public virtual void EditingBegan(NSNotification notification) { }
        public virtual void EditingEnded(NSNotification notification) { }
        public virtual bool TextShouldBeginEditing(NSControl control, NSText fieldEditor) => true;
        public virtual bool TextShouldEndEditing(NSControl control, NSText fieldEditor) => true;
    }

    /// <summary>
    /// A text field. While it is edited (it became first responder in a window), the window's field
    /// editor holds its text: typing there updates StringValue and raises Changed, ending raises EditingEnded.
    /// </summary>
    public class NSTextField : NSControl
    {
        bool editingBegan;

        public NSTextField() { Editable = true; Selectable = true; Bezeled = true; }
        public NSTextField(CGRect frameRect) : base(frameRect) { Editable = true; Selectable = true; Bezeled = true; }
        public NSTextField(IntPtr handle) : base(handle) { }
        public NSTextField(NSCoder coder) : base(coder) { }
        protected NSTextField(NSObjectFlag t) : base(t) { }

        public static NSTextField CreateLabel(string stringValue) => new NSTextField { StringValue = stringValue ?? "", Editable = false, Selectable = false, Bezeled = false, DrawsBackground = false };

        protected override NSCell CreateDefaultCell() => new NSTextFieldCell();
        NSTextFieldCell FieldCell => BaseCell as NSTextFieldCell ?? new NSTextFieldCell();

        public new NSTextFieldCell Cell { get => BaseCell as NSTextFieldCell; set => BaseCell = value; }

        public virtual bool Editable { get => BaseCell.Editable; set => BaseCell.Editable = value; }
        public virtual bool Selectable { get => BaseCell.Selectable; set => BaseCell.Selectable = value; }
        public virtual bool Bordered { get => BaseCell.Bordered; set => BaseCell.Bordered = value; }
        public virtual bool Bezeled { get => BaseCell.Bezeled; set => BaseCell.Bezeled = value; }
        public virtual NSTextFieldBezelStyle BezelStyle { get => FieldCell.BezelStyle; set => FieldCell.BezelStyle = value; }
        public virtual bool DrawsBackground { get => FieldCell.DrawsBackground; set => FieldCell.DrawsBackground = value; }
        public virtual NSColor TextColor { get => FieldCell.TextColor; set => FieldCell.TextColor = value; }
        public virtual NSColor BackgroundColor { get => FieldCell.BackgroundColor; set => FieldCell.BackgroundColor = value; }
        public virtual string PlaceholderString { get => FieldCell.PlaceholderString; set => FieldCell.PlaceholderString = value; }
        public virtual NSAttributedString PlaceholderAttributedString { get => FieldCell.PlaceholderAttributedString; set => FieldCell.PlaceholderAttributedString = value; }
        public virtual bool AllowsEditingTextAttributes { get => FieldCell.AllowsEditingTextAttributes; set => FieldCell.AllowsEditingTextAttributes = value; }
        public virtual nint MaximumNumberOfLines { get; set; }
        public virtual nfloat PreferredMaxLayoutWidth { get; set; }
        public virtual bool UsesSingleLineMode { get => BaseCell.UsesSingleLineMode; set => BaseCell.UsesSingleLineMode = value; }

        public NSTextFieldDelegate Delegate { get; set; }
        /// <summary>
        /// Here an object not derived from NSTextFieldDelegate becomes null, while AppKit accepts
        /// any delegate object.
        /// </summary>
        public NSObject WeakDelegate { get => Delegate; set => Delegate = value as NSTextFieldDelegate; }

        /// <summary>The field editor's commands (insertNewline:, cancelOperation:, ...) are offered here first.</summary>
        public new NSControlCommand DoCommandBySelector { get; set; }

        public event EventHandler Changed;
        public event EventHandler EditingBegan;
        public event EventHandler EditingEnded;

        public override bool AcceptsFirstResponder() => Enabled && (Editable || Selectable);

        public override bool BecomeFirstResponder()
        {
            if (Window != null && (Editable || Selectable))
                Window.BeginFieldEditing(this);
            return true;
        }

        public void SelectText(NSObject sender) => Window?.MakeFirstResponder(this);

        internal bool HandleCommand(NSTextView editor, Selector selector)
        {
            if (DoCommandBySelector != null && DoCommandBySelector(this, editor, selector)) return true;
            return Delegate?.DoCommandBySelector(this, editor, selector) ?? false;
        }

        internal void EditorTextChanged(string text)
        {
            BaseCell.StringValue = text;
            var didChange = new NSNotification("NSControlTextDidChangeNotification", this, null);
            if (!editingBegan)
            {
                editingBegan = true;
                var didBegin = new NSNotification("NSControlTextDidBeginEditingNotification", this, null);
                Delegate?.EditingBegan(didBegin);
                EditingBegan?.Invoke(this, new NSNotificationEventArgs(didBegin));
            }
            Delegate?.Changed(didChange);
            Changed?.Invoke(this, new NSNotificationEventArgs(didChange));
        }

        internal void EditorEnded()
        {
            editingBegan = false;
            DidEndEditing(new NSNotification("NSControlTextDidEndEditingNotification", this, null));
        }

        public virtual void DidEndEditing(NSNotification notification)
        {
            Delegate?.EditingEnded(notification);
            EditingEnded?.Invoke(this, new NSNotificationEventArgs(notification));
        }

        public virtual void DidChange(NSNotification notification) { }
    }

    public class NSSecureTextField : NSTextField
    {
        public NSSecureTextField() { }
        public NSSecureTextField(CGRect frameRect) : base(frameRect) { }
        public NSSecureTextField(IntPtr handle) : base(handle) { }
    }

    public class NSSearchFieldCell : NSTextFieldCell
    {
        public NSSearchFieldCell() { }
        public NSSearchFieldCell(string aString) : base(aString) { }
        public NSSearchFieldCell(IntPtr handle) : base(handle) { }
        public NSButtonCell SearchButtonCell { get; set; } = new NSButtonCell();
        public NSButtonCell CancelButtonCell { get; set; } = new NSButtonCell();
        public virtual CGRect SearchTextRectForBounds(CGRect rect) => rect;
        public virtual CGRect SearchButtonRectForBounds(CGRect rect) => rect;
        public virtual CGRect CancelButtonRectForBounds(CGRect rect) => rect;
    }

    public class NSSearchField : NSTextField
    {
        public NSSearchField() { }
        public NSSearchField(CGRect frameRect) : base(frameRect) { }
        public NSSearchField(IntPtr handle) : base(handle) { }
        protected override NSCell CreateDefaultCell() => new NSSearchFieldCell();
        public bool CentersPlaceholder { get; set; }
        public bool SendsSearchStringImmediately { get; set; }
        public bool SendsWholeSearchString { get; set; }
        public string[] RecentSearches { get; set; } = new string[0];
    }

    /// <summary>Editable text: a string with attributes, a selection and TextDidChange for user edits.</summary>
    public class NSText : NSView
    {
        internal NSTextStorage storage = new NSTextStorage();
        NSRange selected;

        public NSText() { }
        public NSText(CGRect frameRect) : base(frameRect) { }
        public NSText(IntPtr handle) : base(handle) { }

        public virtual string Value
        {
            get => storage.Value;
            set
            {
                storage.Replace(new NSRange(0, storage.Length), value ?? "");
                selected = new NSRange(storage.Length, 0);
            }
        }
        public string String { get => Value; set => Value = value; }

        public virtual NSFont Font { get; set; } = NSFont.SystemFontOfSize(NSFont.SystemFontSize);
        public virtual NSColor TextColor { get; set; } = NSColor.Text;
        public virtual NSColor BackgroundColor { get; set; } = NSColor.TextBackground;
        public virtual bool DrawsBackground { get; set; } = true;
        public virtual bool Editable { get; set; } = true;
        public virtual bool Selectable { get; set; } = true;
        public virtual bool RichText { get; set; } = true;
        public virtual bool FieldEditor { get; set; }
        public virtual NSTextAlignment Alignment { get; set; } = NSTextAlignment.Natural;
        public virtual bool HorizontallyResizable { get; set; }
        public virtual bool VerticallyResizable { get; set; } = true;
        public virtual CGSize MaxSize { get; set; } = new CGSize(nfloat.MaxValue, nfloat.MaxValue);
        public virtual CGSize MinSize { get; set; }
        public virtual NSObject WeakDelegate { get; set; }

        public virtual NSRange SelectedRange
        {
            get => selected;
            set
            {
                var start = Math.Clamp((long)value.Location, 0, (long)storage.Length);
                var len = Math.Clamp((long)value.Length, 0, (long)storage.Length - start);
                selected = new NSRange((nint)start, (nint)len);
                OnSelectionChanged();
            }
        }

        internal virtual void OnSelectionChanged() { }

        public event EventHandler TextDidChange;
        public event EventHandler TextDidBeginEditing;
        public event EventHandler TextDidEndEditing;

        /// <summary>A user edit: replaces the selection and raises TextDidChange.</summary>
        public override void InsertText(NSObject insertString)
        {
            if (!Editable) return;
            var text = insertString is NSAttributedString a ? a.Value : insertString?.ToString() ?? "";
            storage.Replace(selected, text);
            selected = new NSRange(selected.Location + text.Length, 0);
            DidChangeText();
        }

        internal void DeleteBackward()
        {
            if (!Editable) return;
            if (selected.Length == 0 && selected.Location > 0) selected = new NSRange(selected.Location - 1, 1);
            if (selected.Length == 0) return;
            storage.Replace(selected, "");
            selected = new NSRange(selected.Location, 0);
            DidChangeText();
        }

        public virtual void DidChangeText()
        {
            TextDidChange?.Invoke(this, new NSNotificationEventArgs(new NSNotification("NSTextDidChangeNotification", this, null)));
        }

        internal void RaiseBeginEditing() => TextDidBeginEditing?.Invoke(this, EventArgs.Empty);
        internal void RaiseEndEditing() => TextDidEndEditing?.Invoke(this, EventArgs.Empty);

        public void SelectAll(NSObject sender) => SelectedRange = new NSRange(0, storage.Length);
        /// <summary>
        /// This does nothing, whereas AppKit scrolls the enclosing scroll view so the range is
        /// visible.
        /// </summary>
        public void ScrollRangeToVisible(NSRange range) { }
        public void Copy(NSObject sender)
        {
            if (selected.Length == 0) return;
            // Only plain text is written; an AppKit text view also puts rich text on the
            // pasteboard when RichText is set.
            NSPasteboard.GeneralPasteboard.ClearContents();
            NSPasteboard.GeneralPasteboard.SetStringForType(storage.Value.Substring((int)selected.Location, (int)selected.Length), NSPasteboard.NSPasteboardTypeString);
        }
        public void Cut(NSObject sender)
        {
            if (selected.Length == 0 || !Editable) return;
            Copy(sender);
            DeleteBackward();
        }
        public void Paste(NSObject sender)
        {
            var s = NSPasteboard.GeneralPasteboard.GetStringForType(NSPasteboard.NSPasteboardTypeString);
            if (s != null) InsertText(new NSString(s));
        }
        public void Delete(NSObject sender) => DeleteBackward();

        public override bool AcceptsFirstResponder() => Selectable || Editable;
    }

    public class NSTextContainer : NSObject
    {
        public NSTextContainer() { Size = new CGSize(nfloat.MaxValue, nfloat.MaxValue); }
        public NSTextContainer(CGSize size) { Size = size; }
        public CGSize Size { get; set; }
        public CGSize ContainerSize { get => Size; set => Size = value; }
        public nfloat LineFragmentPadding { get; set; } = 5;
        public bool WidthTracksTextView { get; set; }
        public bool HeightTracksTextView { get; set; }
        public NSLayoutManager LayoutManager { get; internal set; }
        public NSTextView TextView { get; set; }
        public NSLineBreakMode LineBreakMode { get; set; }
        public nuint MaximumNumberOfLines { get; set; }
    }

    /// <summary>Lays text out in lines: each glyph is one character, advances come from the font sizes.</summary>
    public class NSLayoutManager : NSObject
    {
        readonly List<NSTextContainer> containers = new List<NSTextContainer>();

        public NSTextStorage TextStorage { get; internal set; }
        public NSTextContainer[] TextContainers => containers.ToArray();
        public bool AllowsNonContiguousLayout { get; set; }

        public void AddTextContainer(NSTextContainer container)
        {
            containers.Add(container);
            container.LayoutManager = this;
        }
        public void RemoveTextContainer(nint index) => containers.RemoveAt((int)index);

        /// <summary>One rectangle per character (and one for the end), in container coordinates.</summary>
        List<CGRect> Layout(NSTextContainer container)
        {
            var rects = new List<CGRect>();
            var text = TextStorage?.Value ?? "";
            var pad = container?.LineFragmentPadding ?? 0;
            nfloat maxWidth = container == null || container.Size.Width >= nfloat.MaxValue / 2 ? nfloat.MaxValue : container.Size.Width - 2 * pad;
            nfloat x = 0, y = 0, lineHeight = 0;
            var lineStart = 0;
            for (int i = 0; i < text.Length; i++)
            {
                var font = TextStorage.FontAt(i);
                var w = text[i] == '\n' ? 0 : font.AdvanceOf(text[i]);
                lineHeight = Math.Max(lineHeight, font.LineHeight);
                if (x + w > maxWidth && x > 0)
                {
                    for (int k = lineStart; k < i; k++) rects[k] = new CGRect(rects[k].X, rects[k].Y, rects[k].Width, lineHeight);
                    y += lineHeight; x = 0; lineStart = i;
                }
                rects.Add(new CGRect(pad + x, y, w, font.LineHeight));
                x += w;
                if (text[i] == '\n')
                {
                    for (int k = lineStart; k <= i; k++) rects[k] = new CGRect(rects[k].X, rects[k].Y, rects[k].Width, lineHeight);
                    y += lineHeight; x = 0; lineHeight = 0; lineStart = i + 1;
                }
            }
            var endFont = TextStorage?.FontAt(Math.Max(0, text.Length - 1)) ?? NSFont.SystemFontOfSize(NSFont.SystemFontSize);
            rects.Add(new CGRect(pad + x, y, 0, lineHeight > 0 ? lineHeight : endFont.LineHeight));
            return rects;
        }

        public CGRect GetUsedRectForTextContainer(NSTextContainer container)
        {
            var rects = Layout(container);
            nfloat w = 0, h = 0;
            foreach (var r in rects) { w = Math.Max(w, r.GetMaxX()); h = Math.Max(h, r.GetMaxY()); }
            if ((TextStorage?.Length ?? 0) == 0) w = 0;
            return new CGRect(0, 0, w, h);
        }

        public NSRange GlyphRangeForCharacterRange(NSRange charRange, out NSRange actualCharRange)
        {
            actualCharRange = charRange;
            return charRange;
        }
        public NSRange GlyphRangeForCharacterRange(NSRange charRange) => charRange;
        public NSRange CharacterRangeForGlyphRange(NSRange glyphRange, out NSRange actualGlyphRange)
        {
            actualGlyphRange = glyphRange;
            return glyphRange;
        }
        public NSRange GlyphRangeForTextContainer(NSTextContainer container) => new NSRange(0, TextStorage?.Length ?? 0);

        public CGRect BoundingRectForGlyphRange(NSRange glyphRange, NSTextContainer container)
        {
            var rects = Layout(container);
            var start = (int)Math.Clamp((long)glyphRange.Location, 0, rects.Count - 1);
            var end = (int)Math.Clamp((long)(glyphRange.Location + Math.Max((long)glyphRange.Length, 1) - 1), start, rects.Count - 1);
            var r = rects[start];
            for (int i = start + 1; i <= end; i++) r = CGRect.Union(r, rects[i]);
            return r;
        }

        /// <summary>The index of the character under the point; fraction tells how far into it the point lies.</summary>
        public nuint CharacterIndexForPoint(CGPoint point, NSTextContainer container, ref nfloat fractionOfDistanceBetweenInsertionPoints)
        {
            var rects = Layout(container);
            var count = rects.Count - 1;
            if (count <= 0) { fractionOfDistanceBetweenInsertionPoints = 0; return 0; }
            var best = 0;
            for (int i = 0; i < count; i++)
            {
                var r = rects[i];
                if (point.Y >= r.Y && point.Y < r.Y + Math.Max((double)r.Height, 1))
                {
                    best = i;
                    if (point.X < r.GetMaxX()) break;
                }
                else if (point.Y >= r.Y) best = i;
            }
            var hit = rects[best];
            fractionOfDistanceBetweenInsertionPoints = hit.Width > 0 ? Math.Clamp((point.X - hit.X) / hit.Width, 0, 1) : 0;
            return (nuint)best;
        }
        public nuint CharacterIndexForPoint(CGPoint point, NSTextContainer container)
        {
            nfloat f = 0;
            return CharacterIndexForPoint(point, container, ref f);
        }
        public nuint GlyphIndexForPoint(CGPoint point, NSTextContainer container) => CharacterIndexForPoint(point, container);

        /// <summary>
        /// Empty because Layout is recomputed on every query; AppKit performs the layout here.
        /// </summary>
        public void EnsureLayoutForTextContainer(NSTextContainer container) { }
        public nfloat DefaultLineHeightForFont(NSFont font) => font.LineHeight;
    }

    public class NSTextStorageEventArgs : EventArgs
    {
        public NSTextStorageEventArgs(NSTextStorageEditActions editedMask, NSRange editedRange, nint delta)
        {
            EditedMask = editedMask; EditedRange = editedRange; Delta = delta;
        }
        public NSTextStorageEditActions EditedMask { get; }
        public NSRange EditedRange { get; }
        public nint Delta { get; }
    }

    [Flags]
    public enum NSTextStorageEditActions : ulong { Attributes = 1, Characters = 2 }

    /// <summary>The text of a text view. Every change raises DidProcessEditing (after EndEditing when batched).</summary>
    public class NSTextStorage : NSMutableAttributedString
    {
        readonly List<NSLayoutManager> managers = new List<NSLayoutManager>();
        int batch;
        bool pending, processing;

        public NSTextStorage() { }
        public NSTextStorage(string str) : base(str) { }
        public NSTextStorage(NSAttributedString str) : base(str) { }

        public NSLayoutManager[] LayoutManagers => managers.ToArray();
        public void AddLayoutManager(NSLayoutManager aLayoutManager)
        {
            managers.Add(aLayoutManager);
            aLayoutManager.TextStorage = this;
        }
        public void RemoveLayoutManager(NSLayoutManager obj) => managers.Remove(obj);

        public event EventHandler<NSTextStorageEventArgs> DidProcessEditing;
        public event EventHandler<NSTextStorageEventArgs> WillProcessEditing;

        internal NSFont FontAt(int i) =>
            (i >= 0 && i < attrs.Count ? attrs[i].ObjectForKey(NSStringAttributeKey.Font) as NSFont : null) ?? NSFont.SystemFontOfSize(NSFont.SystemFontSize);

        /// <summary>Changes the handlers make while the edit is processed raise no new round, as in AppKit.</summary>
        internal void Edited()
        {
            if (processing) return;
            if (batch > 0) { pending = true; return; }
            // This always reports the whole text, both actions and a delta of 0; AppKit reports
            // the actual edited range, actions and change in length.
            var args = new NSTextStorageEventArgs(NSTextStorageEditActions.Characters | NSTextStorageEditActions.Attributes, new NSRange(0, Length), 0);
            processing = true;
            try
            {
                WillProcessEditing?.Invoke(this, args);
                DidProcessEditing?.Invoke(this, args);
            }
            finally { processing = false; }
        }

        public override void BeginEditing() => batch++;
        public override void EndEditing()
        {
            if (batch > 0) batch--;
            if (batch == 0 && pending) { pending = false; Edited(); }
        }
        public void EndEditing(NSObject sender) => EndEditing();

        /// <summary>
        /// These hide rather than override, so edits made through an NSMutableAttributedString
        /// reference raise no DidProcessEditing, unlike AppKit.
        /// </summary>
        public new void Replace(NSRange range, string newValue) { base.Replace(range, newValue); Edited(); }
        public new void AddAttribute(NSString attributeName, NSObject value, NSRange range) { base.AddAttribute(attributeName, value, range); Edited(); }
        public new void AddAttributes(NSDictionary attributes, NSRange range) { base.AddAttributes(attributes, range); Edited(); }
        public new void SetAttributes(NSDictionary attributes, NSRange range) { base.SetAttributes(attributes, range); Edited(); }
        public new void ApplyFontTraits(NSFontTraitMask traitMask, NSRange range) { base.ApplyFontTraits(traitMask, range); Edited(); }
        public new void Append(NSAttributedString other) { base.Append(other); Edited(); }
        public new void SetString(NSAttributedString value) { base.SetString(value); Edited(); }
    }

    /// <summary>A text view: NSText with a text storage, a layout manager and a text container.</summary>
    public class NSTextView : NSText
    {
        NSTextContainer container;
        NSLayoutManager layout;

        public NSTextView() : this(CGRect.Empty) { }
        public NSTextView(CGRect frameRect) : base(frameRect) { Setup(new NSTextContainer(new CGSize(frameRect.Width, nfloat.MaxValue))); }
        public NSTextView(CGRect frameRect, NSTextContainer container) : base(frameRect) { Setup(container); }
        public NSTextView(IntPtr handle) : base(handle) { Setup(new NSTextContainer()); }

        void Setup(NSTextContainer c)
        {
            container = c ?? new NSTextContainer();
            layout = container.LayoutManager ?? new NSLayoutManager();
            if (container.LayoutManager == null) layout.AddTextContainer(container);
            if (layout.TextStorage != null) storage = layout.TextStorage;
            else storage.AddLayoutManager(layout);
            container.TextView = this;
        }

        public NSTextStorage TextStorage => storage;
        public NSLayoutManager LayoutManager => layout;
        public NSTextContainer TextContainer { get => container; set => Setup(value); }
        public virtual CGSize TextContainerInset { get; set; }
        public CGPoint TextContainerOrigin => new CGPoint(TextContainerInset.Width, TextContainerInset.Height);
        public virtual NSAttributedString AttributedString => storage;
        public virtual NSAttributedString AttributedStringValue { get => new NSAttributedString(storage); set => storage.SetString(value ?? new NSAttributedString()); }
        public virtual string PlaceholderString { get; set; }
        public virtual NSAttributedString PlaceholderAttributedString { get; set; }
        public virtual bool Bezeled { get; set; }
        public virtual bool AllowsUndo { get; set; }
        public virtual bool ContinuousSpellCheckingEnabled { get; set; }
        public virtual bool AutomaticQuoteSubstitutionEnabled { get; set; }
        public virtual bool AutomaticTextReplacementEnabled { get; set; }
        public virtual bool AutomaticSpellingCorrectionEnabled { get; set; }
        public virtual bool AutomaticDashSubstitutionEnabled { get; set; }
        public virtual bool UsesFontPanel { get; set; }
        public virtual bool UsesRuler { get; set; }
        public virtual bool RulerVisible { get; set; }
        public virtual NSColor InsertionPointColor { get; set; } = NSColor.Black;
        public virtual NSDictionary TypingAttributes { get; set; } = new NSDictionary();
        public virtual NSDictionary SelectedTextAttributes { get; set; } = new NSDictionary();

        public event EventHandler DidChangeSelection;
        internal override void OnSelectionChanged() => DidChangeSelection?.Invoke(this, EventArgs.Empty);

        public void SetSelectedRange(NSRange charRange) => SelectedRange = charRange;
        public void InsertText(NSObject insertString, NSRange replacementRange)
        {
            SelectedRange = replacementRange;
            InsertText(insertString);
        }

        /// <summary>The control being edited when this is a window's field editor.</summary>
        internal NSTextField EditedControl { get; set; }

        /// <summary>Typing: characters are inserted; Return, Tab, Escape and Delete become commands.</summary>
        public override void KeyDown(NSEvent theEvent)
        {
            switch ((NSKey)theEvent.KeyCode)
            {
                case NSKey.Return:
                case NSKey.KeypadEnter: DoCommandBySelector(new Selector("insertNewline:")); return;
                case NSKey.Tab: DoCommandBySelector(new Selector("insertTab:")); return;
                case NSKey.Escape: DoCommandBySelector(new Selector("cancelOperation:")); return;
                case NSKey.Delete: DoCommandBySelector(new Selector("deleteBackward:")); return;
                case NSKey.LeftArrow: DoCommandBySelector(new Selector("moveLeft:")); return;
                case NSKey.RightArrow: DoCommandBySelector(new Selector("moveRight:")); return;
            }
            // Keys other than those above are inserted as their characters, while AppKit routes
            // them through its key bindings, so up and down arrows, Home and End become commands
            // there.
            if (!string.IsNullOrEmpty(theEvent.Characters)) InsertText(new NSString(theEvent.Characters));
        }

        public override void DoCommandBySelector(Selector selector)
        {
            if (EditedControl != null && EditedControl.HandleCommand(this, selector)) return;
            switch (selector.Name)
            {
                case "insertNewline:":
                    if (FieldEditor && EditedControl != null) { EditedControl.SendAction(EditedControl.Action, EditedControl.Target); Window?.MakeFirstResponder(null); }
                    else InsertText(new NSString("\n"));
                    break;
                case "insertTab:":
                    // This only resigns; the AppKit field editor also moves on to the next key
                    // view.
                    if (FieldEditor) Window?.MakeFirstResponder(null);
                    else InsertText(new NSString("\t"));
                    break;
                case "deleteBackward:": DeleteBackward(); break;
                // With a selection this steps to one before its start, whereas AppKit collapses
                // the selection to its start.
                case "moveLeft:": SelectedRange = new NSRange(Math.Max(0, SelectedRange.Location - 1), 0); break;
                // This steps to one past the selection's end; AppKit collapses a selection to its
                // end without moving further.
                case "moveRight:": SelectedRange = new NSRange(Math.Min(storage.Length, SelectedRange.Location + SelectedRange.Length + 1), 0); break;
            }
        }

        public override void DidChangeText()
        {
            EditedControl?.EditorTextChanged(Value);
            base.DidChangeText();
        }

        public override bool ResignFirstResponder()
        {
            var control = EditedControl;
            if (control != null)
            {
                EditedControl = null;
                RaiseEndEditing();
                control.EditorEnded();
            }
            return true;
        }
    }

    public class NSClipView : NSView
    {
        public NSClipView() { }
        public NSClipView(CGRect frameRect) : base(frameRect) { }
        public NSView DocumentView { get; set; }
        public NSColor BackgroundColor { get; set; }
        public bool DrawsBackground { get; set; }
    }

    public class NSScroller : NSControl
    {
        public NSScroller() { }
    }

    /// <summary>A scroll view: its document view sits in its clip view (the content view).</summary>
    public class NSScrollView : NSView
    {
        NSRulerView verticalRuler, horizontalRuler;

        public NSScrollView() { Init(); }
        public NSScrollView(CGRect frameRect) : base(frameRect) { Init(); }
        public NSScrollView(IntPtr handle) : base(handle) { Init(); }
        public NSScrollView(NSCoder coder) : base(coder) { Init(); }

        void Init()
        {
            ContentView = new NSClipView(new CGRect(CGPoint.Empty, Frame.Size)) { AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable };
            AddSubview(ContentView);
        }

        public NSClipView ContentView { get; private set; }
        public CGSize ContentSize => ContentView.Frame.Size;

        public NSView DocumentView
        {
            get => ContentView.DocumentView;
            set
            {
                ContentView.DocumentView?.RemoveFromSuperview();
                ContentView.DocumentView = value;
                if (value != null) ContentView.AddSubview(value);
            }
        }

        public virtual bool HasVerticalScroller { get; set; }
        public virtual bool HasHorizontalScroller { get; set; }
        public virtual bool AutohidesScrollers { get; set; }
        public virtual NSScrollerStyle ScrollerStyle { get; set; }
        public virtual NSBorderType BorderType { get; set; }
        public virtual NSColor BackgroundColor { get; set; }
        public virtual bool DrawsBackground { get; set; } = true;
        public virtual bool HasVerticalRuler { get; set; }
        public virtual bool HasHorizontalRuler { get; set; }
        public virtual bool RulersVisible { get; set; }
        public virtual NSRulerView VerticalRulerView { get => verticalRuler; set { verticalRuler = value; if (value != null) value.ScrollView = this; } }
        public virtual NSRulerView HorizontalRulerView { get => horizontalRuler; set { horizontalRuler = value; if (value != null) value.ScrollView = this; } }
        public virtual NSScroller VerticalScroller { get; set; } = new NSScroller();
        public virtual NSScroller HorizontalScroller { get; set; } = new NSScroller();
        public virtual CGSize ContentInsets { get; set; }

        /// <summary>
        /// Both are empty, so no scrollers are laid out or updated, unlike AppKit.
        /// </summary>
        public void Tile() { }
        public void ReflectScrolledClipView(NSClipView cView) { }
    }

    public class NSRulerView : NSView
    {
        public NSRulerView() { }
        public NSRulerView(NSScrollView scrollView, NSRulerOrientation orientation)
        {
            ScrollView = scrollView;
            Orientation = orientation;
        }
        public NSRulerView(IntPtr handle) : base(handle) { }

        public NSScrollView ScrollView { get; set; }
        public NSRulerOrientation Orientation { get; set; }
        public NSView ClientView { get; set; }
        public nfloat RuleThickness { get; set; } = 16;
        public nfloat ReservedThicknessForMarkers { get; set; }
        public nfloat ReservedThicknessForAccessoryView { get; set; }
        /// <summary>
        /// This is the rule thickness only; AppKit adds the thicknesses reserved for markers and
        /// the accessory view.
        /// </summary>
        public nfloat RequiredThickness => RuleThickness;

        public virtual void DrawHashMarksAndLabels(CGRect rect) { }
        public virtual void DrawMarkers(CGRect rect) { }
        public void InvalidateHashMarks() => NeedsDisplay = true;
    }

    public class NSComboBoxDataSource : NSObject
    {
        public NSComboBoxDataSource() { }
        public NSComboBoxDataSource(IntPtr handle) : base(handle) { }
        public virtual nint ItemCount(NSComboBox comboBox) => 0;
        public virtual NSObject ObjectValueForItem(NSComboBox comboBox, nint index) => null;
        public virtual nint IndexOfItem(NSComboBox comboBox, string value) => -1;
        public virtual string CompletedString(NSComboBox comboBox, string uncompletedString) => null;
    }

    public class NSComboBoxCell : NSTextFieldCell
    {
    }

    /// <summary>A combo box: a text field with a list of items from its own list or its data source.</summary>
    public class NSComboBox : NSTextField
    {
        readonly List<NSObject> items = new List<NSObject>();
        nint selectedIndex = -1;

        public NSComboBox() { }
        public NSComboBox(CGRect frameRect) : base(frameRect) { }
        public NSComboBox(IntPtr handle) : base(handle) { }

        protected override NSCell CreateDefaultCell() => new NSComboBoxCell();
        public new NSComboBoxCell Cell { get => BaseCell as NSComboBoxCell; set => BaseCell = value; }

        public NSComboBoxDataSource DataSource { get; set; }
        public bool UsesDataSource { get; set; }
        public bool Completes { get; set; }
        public bool HasVerticalScroller { get; set; } = true;
        public nfloat ItemHeight { get; set; } = 19;
        public nint VisibleItems { get; set; } = 5;
        public bool ButtonBordered { get; set; } = true;

        public nint Count => UsesDataSource ? (DataSource?.ItemCount(this) ?? 0) : items.Count;
        public NSObject[] Values => items.ToArray();
        public NSObject GetItemObject(nint index) => UsesDataSource ? DataSource?.ObjectValueForItem(this, index) : items[(int)index];
        public void Add(NSObject value) => items.Add(value);
        public void Add(NSObject[] values) => items.AddRange(values);
        public void RemoveAll() => items.Clear();
        public void ReloadData() { if (selectedIndex >= Count) selectedIndex = -1; }
        public void NoteNumberOfItemsChanged() => ReloadData();

        public event EventHandler SelectionChanged;
        public event EventHandler SelectionIsChanging;
        public event EventHandler WillPopUp;
        public event EventHandler WillDismiss;

        public nint SelectedIndex => selectedIndex;
        public NSObject SelectedValue => selectedIndex >= 0 ? GetItemObject(selectedIndex) : null;

        /// <summary>Selects an item: its text becomes the string value and SelectionChanged is raised.</summary>
        public void SelectItem(nint index)
        {
            selectedIndex = index >= 0 && index < Count ? index : -1;
            if (selectedIndex >= 0) StringValue = GetItemObject(selectedIndex)?.ToString() ?? "";
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
        public void DeselectItem(nint index) { if (selectedIndex == index) selectedIndex = -1; }
        public void ScrollItemAtIndexToTop(nint index) { }
        public void ScrollItemAtIndexToVisible(nint index) { }
    }

    public class NSTableView : NSControl
    {
        public NSTableView() { }
        public NSTableView(CGRect frameRect) : base(frameRect) { }
        public void ReloadData() { }
    }
}
