/*
 * Binds a Xamarin.Forms KeyPreviewEntry to a native macOS text field that captures key presses
 * while the field has focus. When the field gains focus, a local key-down monitor turns each key
 * into an FdKey with modifier flags. The element can reject the key, which flashes the field red,
 * or handle it, which swallows the event; any other key reaches the text field. A blue pulse shows
 * while capture runs. Focus changes are reported back through IsFocused. A generation counter
 * cancels queued focus-clears when a new capture starts or the renderer is disposed.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using ApplicationInterfaceLib.Core;
using AppKit;
using CoreAnimation;
using CoreFoundation;
using CoreGraphics;
using Foundation;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.Element.Mapping;
using SelsaLia.macOS.Lib;
using log4net;
using WelreVan.Common;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using nfloat = System.nfloat;
using nint = System.nint;

namespace SelsaLia.macOS.UI.Renderers;

public class KeyPreviewEntryRenderer : ViewRenderer<KeyPreviewEntry, NSTextField>
{
    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Set once in Dispose; later monitor removal then runs at once instead of being queued.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// The native field's text color at creation, used whenever the element's color is default or
    /// the element is disabled.
    /// </summary>
    private NSColor _defaultTextColor;
    /// <summary>
    /// The active key-down monitor, or null when not capturing; its callback compares itself with
    /// this field to detect that it is stale.
    /// </summary>
    private NSObject _keyDownMonitor;
    /// <summary>
    /// Incremented when capture starts and on dispose; a queued focus-clear runs only if the value
    /// it captured is still current.
    /// </summary>
    private int _nativeFocusClearGeneration;

    private IElementController ElementController => Element;

    private IEntryController EntryController => Element;

    /// <summary>
    /// Moves the focus-clear subscription from the old element to the new one. It creates the
    /// native field only on the first call and then pushes every element property to it.
    /// </summary>
    protected override void OnElementChanged(ElementChangedEventArgs<KeyPreviewEntry> e)
    {
        if (e.OldElement != null)
        {
            e.OldElement.ClearNativeFocusRequested -= OnClearNativeFocusRequested;
        }

        base.OnElementChanged(e);

        if (e.NewElement == null)
        {
            return;
        }

        e.NewElement.ClearNativeFocusRequested += OnClearNativeFocusRequested;

        if (Control == null)
        {
            // IsPassword is read only here: a secure field gets no focus or caps-lock hooks, so it
            // never captures keys.
            NSTextField textField;
            if (e.NewElement.IsPassword)
            {
                textField = new NSSecureTextField();
            }
            else
            {
                textField = new FormsNSTextField();
                (textField as FormsNSTextField).FocusChanged += TextFieldFocusChanged;
                (textField as FormsNSTextField).CapsLockPressed += OnCapsLockPressed;
            }

            SetNativeControl(textField);
            // Read straight after creation, before UpdateColor can overwrite it.
            _defaultTextColor = textField.TextColor;

            textField.Changed += OnChanged;
            textField.EditingBegan += OnEditingBegan;
            textField.EditingEnded += OnEditingEnded;
        }

        UpdatePlaceholder();
        UpdateText();
        UpdateColor();
        UpdateFont();
        UpdateAlignment();
        UpdateMaxLength();
        UpdateCaptureAllowed();
    }

    protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Before a control exists there is nothing to update, so only the base handler runs.
        if (Element == null || Control == null)
        {
            base.OnElementPropertyChanged(sender, e);
            return;
        }
            
        if (e.PropertyName == Entry.PlaceholderProperty.PropertyName || e.PropertyName == Entry.PlaceholderColorProperty.PropertyName)
        {
            UpdatePlaceholder();
        }
        else if (e.PropertyName == Entry.IsPasswordProperty.PropertyName)
        {
            UpdatePassword();
        }
        else if (e.PropertyName == Entry.TextProperty.PropertyName)
        {
            UpdateText();
        }
        else if (e.PropertyName == Entry.TextColorProperty.PropertyName)
        {
            UpdateColor();
        }
        else if (e.PropertyName == Entry.HorizontalTextAlignmentProperty.PropertyName)
        {
            UpdateAlignment();
        }
        else if (e.PropertyName == Entry.FontAttributesProperty.PropertyName)
        {
            UpdateFont();
        }
        else if (e.PropertyName == Entry.FontFamilyProperty.PropertyName)
        {
            UpdateFont();
        }
        else if (e.PropertyName == Entry.FontSizeProperty.PropertyName)
        {
            UpdateFont();
        }
        else if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
        {
            UpdateColor();
            UpdatePlaceholder();
            UpdateCaptureAllowed();
        }
        else if (e.PropertyName == VisualElement.FlowDirectionProperty.PropertyName)
        {
            UpdateAlignment();
        }
        else if (e.PropertyName == InputView.MaxLengthProperty.PropertyName)
        {
            UpdateMaxLength();
        }

        base.OnElementPropertyChanged(sender, e);
    }

    protected override void SetBackgroundColor(Color color)
    {
        if (Control == null)
        {
            return;
        }

        // A default color becomes a transparent background rather than any platform default.
        Control.BackgroundColor = color == Color.Default ? NSColor.Clear : color.ToNSColor();

        base.SetBackgroundColor(color);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && !_disposed)
        {
            _disposed = true;
            // Invalidates any focus-clear still queued on the main queue.
            _nativeFocusClearGeneration++;
            if (Element != null)
            {
                Element.ClearNativeFocusRequested -= OnClearNativeFocusRequested;
            }

            StopKeyCapture();

            if (Control != null)
            {
                Control.EditingBegan -= OnEditingBegan;
                Control.Changed -= OnChanged;
                Control.EditingEnded -= OnEditingEnded;

                if (Control is FormsNSTextField formsNSTextField)
                {
                    formsNSTextField.FocusChanged -= TextFieldFocusChanged;
                    formsNSTextField.CapsLockPressed -= OnCapsLockPressed;
                }
            }
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Starts capture when the field reports focus and stops it when focus is lost, then mirrors
    /// the state into the element's IsFocused.
    /// </summary>
    private void TextFieldFocusChanged(object sender, EventArgs<bool> e)
    {
        if (e.Value)
        {
            StartKeyCapture();
        }
        else
        {
            StopKeyCapture();
        }

        ElementController.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Value);
    }

    /// <summary>
    /// Capture is allowed only for an enabled element. When it is disallowed, the field gives up
    /// first-responder status, stops any capture and clears IsFocused. A secure field has no
    /// capture and returns early.
    /// </summary>
    private void UpdateCaptureAllowed()
    {
        var allowed = Element is { IsEnabled: true };
        var captureField = Control as FormsNSTextField;

        captureField?.SetCaptureAllowed(allowed);

        if (allowed || captureField == null)
        {
            return;
        }

        var window = Control.Window;
        if (window != null && IsKeyCaptureFieldFirstResponder())
        {
            window.MakeFirstResponder(null);
        }

        if (_keyDownMonitor != null || Element?.IsFocused == true)
        {
            StopKeyCapture();
            ElementController?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }
    }

    /// <summary>
    /// The clear is queued rather than done now, so the key event being handled can finish first.
    /// </summary>
    private void OnClearNativeFocusRequested(object sender, EventArgs e)
    {
        ScheduleNativeFocusClearAfterCapturedKey();
    }

    /// <summary>
    /// While the field is being edited, the window's first responder is the field editor
    /// (CurrentEditor) rather than the field, so both are checked.
    /// </summary>
    private bool IsKeyCaptureFieldFirstResponder()
    {
        if (Control == null || Control.Window == null)
        {
            return false;
        }

        var firstResponder = Control.Window.FirstResponder;

        return firstResponder == Control
               || (Control.CurrentEditor != null && firstResponder == Control.CurrentEditor);
    }

    private void StartKeyCapture()
    {
        // Cancels any focus-clear queued before this capture session began.
        _nativeFocusClearGeneration++;
        RemoveKeyMonitor();

        (Control as FormsNSTextField)?.StopPulseBlue();

        NSObject monitor = null;
        monitor = NSEvent.AddLocalMonitorForEventsMatchingMask(
            NSEventMask.KeyDown,
            theEvent =>
            {
                // A monitor whose removal is still queued may keep firing; it passes every event
                // through untouched.
                if (!ReferenceEquals(_keyDownMonitor, monitor))
                {
                    return theEvent;
                }
                
                var fieldIsFirstResponder = IsKeyCaptureFieldFirstResponder();
                // Capture ends when focus has moved elsewhere or the element is gone or disabled.
                // The event is swallowed only if the field still holds focus, which is the
                // disabled case; otherwise it goes to its new target.
                if (!fieldIsFirstResponder
                    || Element == null
                    || Element.IsEnabled == false)
                {
                    StopKeyCapture();
                    if (Element != null)
                    {
                        ElementController.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                    }

                    return fieldIsFirstResponder ? null : theEvent;
                }

                // Only key codes present in the mapping reach validation and preview; unmapped
                // keys skip to the Delete check below.
                if(MacKeyboard.HexFdKeyMapping.TryGetValue((NSKey)theEvent.KeyCode, out var key))
                {
                    // A null predicate accepts every key; only an explicit false rejects one.
                    if (Element.KeyValidationPredicate?.Invoke(key) == false)
                    {
                        _log.Info("KeyPreviewEntry rejected key while capturing: " + key);
                        (Control as FormsNSTextField)?.FlashRed();
                        return null;
                    }

                    // Modifiers are added after validation, so the predicate sees the bare key.
                    // For example, Command+Shift on a mapped key yields key | Command | Shift.
                    if (theEvent.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask))
                    {
                        key |= FdKey.Command;
                    }

                    if (theEvent.ModifierFlags.HasFlag(NSEventModifierMask.AlternateKeyMask))
                    {
                        key |= FdKey.Alt;
                    }

                    if (theEvent.ModifierFlags.HasFlag(NSEventModifierMask.ControlKeyMask))
                    {
                        key |= FdKey.Control;
                    }

                    if (theEvent.ModifierFlags.HasFlag(NSEventModifierMask.ShiftKeyMask))
                    {
                        key |= FdKey.Shift;
                    }
                    
                    // Returning null from the monitor swallows the event, so the text field never
                    // sees a key that the element handled.
                    if (Element.PreviewKeyDown?.Invoke(key) == true)
                    {
                        return null; 
                    }
                }

                // Delete is swallowed whenever it was not handled above, so it never edits the
                // field's text.
                if (theEvent.KeyCode == (ushort)NSKey.Delete)
                {
                    return null; 
                }

                return theEvent;
            });
        _keyDownMonitor = monitor;

        (Control as FormsNSTextField)?.PulseBlue();
    }

    /// <summary>
    /// Also resets the field's reported focus, so the next focus gain is raised again even if no
    /// loss was reported.
    /// </summary>
    private void StopKeyCapture()
    {
        RemoveKeyMonitor();

        var captureField = Control as FormsNSTextField;
        captureField?.StopPulseBlue();
        captureField?.ResetFocusReport();
    }

    /// <summary>
    /// The field is nulled first, so a callback already running treats itself as stale.
    /// StopKeyCapture is reached from inside the monitor callback, so removal is posted to run
    /// after it returns, except after dispose, when it runs at once.
    /// </summary>
    private void RemoveKeyMonitor()
    {
        var monitor = _keyDownMonitor;
        _keyDownMonitor = null;

        if (monitor == null)
        {
            return;
        }

        if (_disposed)
        {
            NSEvent.RemoveMonitor(monitor);
            return;
        }

        DispatchQueue.MainQueue.DispatchAsync(() => 
        {
            NSEvent.RemoveMonitor(monitor);
        });
    }

    private void ScheduleNativeFocusClearAfterCapturedKey()
    {
        // Captures the generation, window and field now; the queued block does nothing if capture
        // restarted, the renderer was disposed, or the field moved to another window.
        var generation = _nativeFocusClearGeneration;
        var window = Control?.Window;
        var textField = Control;

        DispatchQueue.MainQueue.DispatchAsync(() =>
        {
            if (_disposed || generation != _nativeFocusClearGeneration)
            {
                return;
            }

            try
            {
                if (window == null || textField == null || textField.Window != window)
                {
                    return;
                }

                if (IsKeyCaptureFieldFirstResponder())
                {
                    window.MakeFirstResponder(null);
                }
            }
            catch(ObjectDisposedException ex)
            {
                _log.Warn("ObjectDisposedException was thrown and caught", ex);
            }
        });
    }

    /// <summary>
    /// Called from the field's FlagsChanged. It returns true only when PreviewKeyDown handled the
    /// key, which stops the base handling there. Unlike regular keys, no modifier flags are added.
    /// </summary>
    private bool OnCapsLockPressed()
    {
        if (_keyDownMonitor == null
            || !IsKeyCaptureFieldFirstResponder()
            || Element == null
            || Element.IsEnabled == false)
        {
            return false;
        }

        if (MacKeyboard.HexFdKeyMapping.TryGetValue((NSKey)57, out var key))
        {
            if (Element.KeyValidationPredicate?.Invoke(key) == false)
            {
                (Control as FormsNSTextField)?.FlashRed();
                return false;
            }

            return Element.PreviewKeyDown?.Invoke(key) == true;
        }

        return false;
    }

    private void OnEditingBegan(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Truncates to MaxLength first, so the element receives the shortened text, padding included.
    /// </summary>
    private void OnChanged(object sender, EventArgs eventArgs)
    {
        UpdateMaxLength();
        ElementController.SetValueFromRenderer(Entry.TextProperty, Control.StringValue);
    }

    /// <summary>
    /// Ending editing raises the element's Completed.
    /// </summary>
    private void OnEditingEnded(object sender, EventArgs e)
    {
        EntryController?.SendCompleted();
    }

    private void UpdateAlignment()
    {
        // Resolved against the effective flow direction; see ToNativeTextAlignment.
        Control.Alignment = ToNativeTextAlignment(Element.HorizontalTextAlignment, Element.EffectiveFlowDirection);
    }

    private void UpdateColor()
    {
        var color = Element.TextColor;

        // if the color is not set or the element is disabled then the color for the NSTextField control should be the default color
        if (color.IsDefault || !Element.IsEnabled)
        {
            Control.TextColor = _defaultTextColor;
        }
        else
        {
            Control.TextColor = color.ToNSColor();
        }
    }

    private void UpdatePassword()
    {
        if (Element.IsPassword && Control is NSSecureTextField)
            return;

        if (!Element.IsPassword && Control is not NSSecureTextField)
            return;
    }

    private void UpdateFont()
    {
        Control.Font = MacFont.ToNSFont(Element.FontFamily,
            (float)Element.FontSize,
            Element.FontAttributes);
    }

    /// <summary>
    /// The placeholder string becomes a FormattedString and then an attributed string in the
    /// element's font. A null result leaves the current placeholder in place. Disabled or
    /// default-colored placeholders use a fixed light grey (0.7, 0.7, 0.7).
    /// </summary>
    private void UpdatePlaceholder()
    {
        var formatted = (FormattedString)Element.Placeholder;
        if (formatted == null)
        {
            return;
        }

        var placeholderColor = Element.PlaceholderColor;

        var color = Element.IsEnabled && !placeholderColor.IsDefault
            ? placeholderColor
            : NSColor.FromRgba(0.7f, 0.7f, 0.7f, 1f).ToColor();

        var font = Font.OfSize(Element.FontFamily, Element.FontSize).WithAttributes(Element.FontAttributes);

        var targetPlaceholder = formatted.ToAttributed(font, color);

        Control.PlaceholderAttributedString = targetPlaceholder;
    }

    private void UpdateText()
    {
        // Non-blank text is shown with a nine-space prefix; blank text gets none.
        var addPadding = string.IsNullOrWhiteSpace(Element.Text) ? "" : "         ";
        if (Control.StringValue != Element.Text)
        {
            Control.StringValue = addPadding + Element.Text;
        }

        // While editing, the caret is placed after the last character with nothing selected.
        if (Control.CurrentEditor != null)
        {
            Control.CurrentEditor.SelectedRange = new NSRange(Control.StringValue.Length, 0);
        }
    }

    /// <summary>
    /// Leaves the nine-space prefix out of the count. For example, with MaxLength 3, "
    /// abcd" (13 chars) counts as 4 &gt; 3 and is cut to its first 12 chars, "         abc".
    /// </summary>
    private void UpdateMaxLength()
    {
        var currentControlText = Control?.StringValue;
        if(currentControlText is null || Element is null)
        {
            return;
        }

        var paddingLength = !string.IsNullOrWhiteSpace(currentControlText) && currentControlText.StartsWith("         ") ? 9 : 0;
        if (currentControlText.Length - paddingLength > Element.MaxLength)
        {
            Control.StringValue = currentControlText[..(paddingLength + Element.MaxLength)];
        }
    }

    /// <summary>
    /// Center always maps to Center. End gives Right in left-to-right and Left otherwise. Start and
    /// any other value give Left in left-to-right and Natural otherwise.
    /// </summary>
    internal static NSTextAlignment ToNativeTextAlignment(TextAlignment alignment, EffectiveFlowDirection flowDirection)
    {
        var isLeftToRight = flowDirection.IsLeftToRight();

        switch (alignment)
        {
            case TextAlignment.Center:
                return NSTextAlignment.Center;

            case TextAlignment.End:
                return isLeftToRight
                    ? NSTextAlignment.Right
                    : NSTextAlignment.Left;

            default:
                return isLeftToRight
                    ? NSTextAlignment.Left
                    : NSTextAlignment.Natural;
        }
    }

    /// <summary>
    /// Non-selectable, layer-backed text field that raises deduplicated focus changes and forwards
    /// one flags-changed key code to CapsLockPressed. It draws two transparent overlays for the red
    /// flash and the blue pulse.
    /// </summary>
    private class FormsNSTextField : NSTextField
    {
        public EventHandler<EventArgs<bool>> FocusChanged;
        public Func<bool> CapsLockPressed;

        static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The window key-status handlers are attached once; the window is kept so Dispose can
        /// detach them from the same window.
        /// </summary>
        private bool _windowEventsSet;
        private NSWindow _eventsWindow;
        private bool _disposed;
        /// <summary>
        /// Last focus value raised, used to drop repeated reports.
        /// </summary>
        private bool _reportedFocused;
        private CALayer redSublayer, blueSublayer;
        private bool _captureAllowed = true;

        public FormsNSTextField()
        {
            BackgroundColor = NSColor.Clear;
            Selectable = false;
            WantsLayer = true;

            redSublayer = new CALayer
            {
                BackgroundColor = NSColor.FromRgb(176, 28, 56).CGColor,
                Opacity = 0f,
                Frame = Frame
            };

            blueSublayer = new CALayer
            {
                BackgroundColor = NSColor.FromRgb(117, 186, 255).CGColor,
                Opacity = 0f,
                Frame = Frame,
                Name = "BlueSublayer"
            };

            // Red is added last, so a flash draws above the pulse.
            Layer.AddSublayer(blueSublayer);
            Layer.AddSublayer(redSublayer);
        }

        /// <summary>
        /// Opacity rises over 0.075 s and reverses, repeated twice: two blinks, about 0.3 s in
        /// total.
        /// </summary>
        public void FlashRed()
        {
            var flashAnimation = new CABasicAnimation
            {
                From = new NSNumber(0),
                To = new NSNumber(1),
                Duration = 0.075f,
                AutoReverses = true,
                KeyPath = "opacity",
                RepeatCount = 2,
                RemovedOnCompletion = true
            };

            redSublayer.AddAnimation(flashAnimation, "opacity");
        }

        /// <summary>
        /// One-second fade in and out that repeats until StopPulseBlue removes the animation by its
        /// key.
        /// </summary>
        public void PulseBlue()
        {
            var flashAnimation = new CABasicAnimation
            {
                From = new NSNumber(0),
                To = new NSNumber(1),
                Duration = 1,
                AutoReverses = true,
                KeyPath = "opacity",
                RepeatCount = float.PositiveInfinity,
                RemovedOnCompletion = true
            };

            blueSublayer.AddAnimation(flashAnimation, "opacity");
        }

        public void StopPulseBlue()
        {
            blueSublayer.RemoveAnimation("opacity");
        }

        /// <summary>
        /// Keeps both overlays covering the whole field as it resizes.
        /// </summary>
        public override void SetFrameSize(CGSize newSize)
        {
            base.SetFrameSize(newSize);
            redSublayer.Frame = new CGRect(0, 0, newSize.Width, newSize.Height);
            blueSublayer.Frame = new CGRect(0, 0, newSize.Width, newSize.Height);
        }

        /// <summary>
        /// A field whose capture is disallowed refuses keyboard focus.
        /// </summary>
        public override bool AcceptsFirstResponder()
        {
            return _captureAllowed;
        }

        /// <summary>
        /// When capture is re-allowed while the field already holds focus in the key window, focus
        /// is raised again, because the earlier report was forced to false.
        /// </summary>
        public void SetCaptureAllowed(bool allowed)
        {
            _captureAllowed = allowed;

            if (allowed && Window != null && Window.IsKeyWindow && Window.FirstResponder == this)
            {
                RaiseFocusChanged(true);
            }
        }

        public override bool ResignFirstResponder()
        {
            var resigned = base.ResignFirstResponder();
            if (resigned)
            {
                RaiseFocusChanged(false);
            }

            return resigned;
        }

        public override bool BecomeFirstResponder()
        {
            var becameFirstResponder = base.BecomeFirstResponder();
            if (becameFirstResponder)
            {
                RaiseFocusChanged(true);
            }

            // The handlers attach on the first gain of focus, to whatever window holds the field
            // then.
            if (!_windowEventsSet)
            {
                _windowEventsSet = true;
                _eventsWindow = Window;
                Window.DidResignKey += HandleWindowDidResignKey;
                Window.DidBecomeKey += HandleWindowDidBecomeKey;
            }

            return becameFirstResponder;
        }

        public override void DidEndEditing(NSNotification notification)
        {
            base.DidEndEditing(notification);

            // Editing can end while the field stays first responder; focus is not lost in that
            // case.
            if (Window != null && Window.FirstResponder == this)
            {
                return;
            }

            RaiseFocusChanged(false);
        }

        /// <summary>
        /// A click on a field that already has focus only re-raises focus, which matters after
        /// ResetFocusReport. Otherwise the field tries to take focus before and after the base
        /// click, ending a combo box's editing if that blocks it, and logs if it still fails.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            if (!_captureAllowed)
            {
                base.MouseDown(theEvent);
                return;
            }

            var window = Window;
            if (window != null && window.FirstResponder == this)
            {
                base.MouseDown(theEvent);
                RaiseFocusChanged(true);
                return;
            }

            // NSComboBox keeps a child line-edit as its first responder.
            if (window != null && !window.MakeFirstResponder(this) && ComboBoxHoldsFieldEditor(window))
            {
                window.EndEditingFor(null);
            }

            base.MouseDown(theEvent);

            if (window == null || window.FirstResponder == this)
            {
                return;
            }

            if (!window.MakeFirstResponder(this))
            {
                _log.Warn("KeyPreviewEntry click did not become first responder");
            }
        }

        /// <summary>
        /// True when the focused view is a field editor whose delegate is an NSComboBox.
        /// </summary>
        private static bool ComboBoxHoldsFieldEditor(NSWindow window)
        {
            return window.FirstResponder is NSTextView view
                && view.WeakDelegate is NSComboBox;
        }

        public override void FlagsChanged(NSEvent theEvent)
        {
            // The base handling runs unless CapsLockPressed returns true.
            if (theEvent.KeyCode == (ushort)57)
            {
                if (CapsLockPressed?.Invoke() != true)
                {
                    base.FlagsChanged(theEvent);
                }
            }
            else
            {
                base.FlagsChanged(theEvent);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _disposed = true;
                if (_eventsWindow != null)
                {
                    _eventsWindow.DidResignKey -= HandleWindowDidResignKey;
                    _eventsWindow.DidBecomeKey -= HandleWindowDidBecomeKey;
                    _eventsWindow = null;
                }
            }

            base.Dispose(disposing);
        }

        public void ResetFocusReport()
        {
            _reportedFocused = false;
        }

        /// <summary>
        /// Focus is raised as true only while capture is allowed. Repeated values are dropped; for
        /// example, a second true after a true raises nothing.
        /// </summary>
        private void RaiseFocusChanged(bool focused)
        {
            var reportedFocused = focused && _captureAllowed;

            if (_reportedFocused == reportedFocused)
            {
                return;
            }

            _reportedFocused = reportedFocused;
            FocusChanged?.Invoke(this, new EventArgs<bool>(reportedFocused));
        }

        private void HandleWindowDidResignKey(object sender, EventArgs args)
        {
            RaiseFocusChanged(false);
        }

        /// <summary>
        /// Focus is raised again only when the field or its field editor holds first-responder
        /// status in the window that became key.
        /// </summary>
        private void HandleWindowDidBecomeKey(object sender, EventArgs args)
        {
            try
            {
                if (Window != null)
                {
                    var currentFirstResponder = Window.FirstResponder;
                    if(currentFirstResponder == this
                        || (CurrentEditor != null && CurrentEditor == currentFirstResponder))
                    {
                        RaiseFocusChanged(true);
                    }
                }
            }
            catch(ObjectDisposedException ex)
            {
                _log.Warn("ObjectDisposedException was thrown and caught", ex);
            }
        }
    }
}
