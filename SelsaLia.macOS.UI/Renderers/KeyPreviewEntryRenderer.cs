/*
 * Renders a KeyPreviewEntry as an AppKit text field that captures key presses instead of only
 * typing them. While the field has focus, a local key-down monitor maps each pressed NSKey to an
 * FdKey through MacKeyboard.HexFdKeyMapping. It adds modifier flags to that key, checks it with
 * the element's KeyValidationPredicate and hands it to PreviewKeyDown. Caps Lock comes the same
 * way through FlagsChanged. The nested FormsNSTextField reports focus changes, shows a blue pulse
 * while focused and a red flash when a key is rejected. Element properties are pushed into the
 * control on creation and on each matching property change.
 */
using System;
using System.ComponentModel;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using SelsaLia.Core.UI.Element.Mapping;
using SelsaLia.macOS.Lib;
using SelsaLia.macOS.UI.Renderers;
using log4net;
using WelreVan.Common;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.Mapping.KeyPreviewEntry), typeof(SelsaLia.macOS.UI.Renderers.KeyPreviewEntryRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class KeyPreviewEntryRenderer : ViewRenderer<KeyPreviewEntry, NSTextField>
    {
        /// <summary>
        /// Makes sure the unhooking in Dispose runs at most once.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// The control's own text colour, taken right after creation, before any UpdateColor call;
        /// used whenever the element's colour is default or the element is disabled.
        /// </summary>
        private NSColor _defaultTextColor;
        /// <summary>
        /// Token from AddLocalMonitorForEventsMatchingMask; set when the non-password field gains
        /// focus, and removed on focus loss and in Dispose.
        /// </summary>
        private NSObject eventMonitor;

        private IElementController ElementController => Element;

        private IEntryController EntryController => Element;

        protected override void OnElementChanged(ElementChangedEventArgs<KeyPreviewEntry> e)
        {
            base.OnElementChanged(e);

            // The native control is made only once; IsPassword is read only here, so it fixes the
            // control type for the renderer's lifetime. An NSSecureTextField has no FocusChanged
            // or CapsLockPressed hooks, so no key monitor or pulse is ever set up for it.
            if (Control == null) {
                NSTextField textBox;

                if (e.NewElement.IsPassword) {
                    textBox = new NSSecureTextField();
                } else {
                    var keyPreviewEntry = new FormsNSTextField();
                    keyPreviewEntry.FocusChanged += TextFieldFocusChanged;
                    keyPreviewEntry.CapsLockPressed += OnCapsLockPressed;
                    textBox = keyPreviewEntry;
                }

                // The default colour is read after SetNativeControl and before the first
                // UpdateColor, so it is the control's unchanged colour.
                SetNativeControl(textBox);
                _defaultTextColor = textBox.TextColor;

                textBox.Changed += OnChanged;
                textBox.EditingBegan += OnEditingBegan;
                textBox.EditingEnded += OnEditingEnded;
            }

            // Every property is pushed once into the control, including the ones that a property
            // change would send one at a time below.
            if (e.NewElement != null) {
                UpdatePlaceholder();
                UpdateText();
                UpdateColor();
                UpdateFont();
				UpdateAlignment();
                UpdateMaxLength();
                UpdatePreviewKeyDown();
            }
        }

        /// <summary>
        /// Each property name runs only the update that reads it; the base renderer is called last.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Entry.PlaceholderProperty.PropertyName ||
                e.PropertyName == Entry.PlaceholderColorProperty.PropertyName) {
                UpdatePlaceholder();
            } else if (e.PropertyName == Entry.IsPasswordProperty.PropertyName) {
                UpdatePassword();
            } else if (e.PropertyName == Entry.TextProperty.PropertyName) {
                UpdateText();
            } else if (e.PropertyName == Entry.TextColorProperty.PropertyName) {
                UpdateColor();
            } else if (e.PropertyName == Entry.HorizontalTextAlignmentProperty.PropertyName) {
                UpdateAlignment();
            } else if (e.PropertyName == Entry.FontAttributesProperty.PropertyName) {
                UpdateFont();
            } else if (e.PropertyName == Entry.FontFamilyProperty.PropertyName) {
                UpdateFont();
            } else if (e.PropertyName == Entry.FontSizeProperty.PropertyName) {
                UpdateFont();
            } else if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName) {
                // Both UpdateColor and UpdatePlaceholder read IsEnabled, so a change to it needs
                // both.
                UpdateColor();

                // if the control is disabled then we may need to update the Placeholder color
                UpdatePlaceholder();
            } else if (e.PropertyName == VisualElement.FlowDirectionProperty.PropertyName) {
                UpdateAlignment();
            } else if (e.PropertyName == InputView.MaxLengthProperty.PropertyName) {
                UpdateMaxLength();
            } else if (e.PropertyName == KeyPreviewEntry.PreviewKeyDownProperty.PropertyName) {
                UpdatePreviewKeyDown();
            }

            base.OnElementPropertyChanged(sender, e);
        }

        protected override void SetBackgroundColor(Color color)
        {
            if (Control == null) {
                return;
            }

            // A default colour becomes fully clear, not the platform's default field background.
            Control.BackgroundColor = color == Color.Default ? NSColor.Clear : color.ToNSColor();
            base.SetBackgroundColor(color);
        }

        protected override void Dispose(bool disposing)
        {
            // The monitor is removed first so that no key event can reach a disposed renderer.
            if (disposing && !_disposed) {
                _disposed = true;

                if (eventMonitor != null)
                {
                    NSEvent.RemoveMonitor(eventMonitor);
                    eventMonitor = null;
                }

				if (Control != null)
                {
                    Control.EditingBegan -= OnEditingBegan;
                    Control.Changed -= OnChanged;
                    Control.EditingEnded -= OnEditingEnded;

                    // Only FormsNSTextField had the focus and Caps Lock handlers attached in
                    // OnElementChanged.
                    switch (Control)
                    {
                        case FormsNSTextField formsNSTextField:
                            formsNSTextField.FocusChanged -= TextFieldFocusChanged;
                            formsNSTextField.CapsLockPressed -= OnCapsLockPressed;
                            break;
                    }
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// FormsNSTextField can report focus gain more than once in a row (BecomeFirstResponder, a
        /// click, the window becoming key). Any earlier monitor is therefore removed before a new
        /// one is added, so only one is ever registered. The element's IsFocused is set last in
        /// both branches.
        /// </summary>
        private void TextFieldFocusChanged(object sender, EventArgs<bool> e)
        {
            if (e.Value)
            {
                if (eventMonitor != null)
                {
                    NSEvent.RemoveMonitor(eventMonitor);
                }

                eventMonitor = NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown, FunctionKeyPressed);

                ((FormsNSTextField)Control).PulseBlue();
            }
            else
            {
                if (eventMonitor != null)
                {
                    NSEvent.RemoveMonitor(eventMonitor);
                    eventMonitor = null;
                }

                ((FormsNSTextField) Control).StopPulseBlue();
            }

            ElementController.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Value);
        }

        /// <summary>
        /// Returns true when the key was consumed, which makes FlagsChanged skip its base call. The
        /// check reads as (!result) ?? false. A null predicate gives null, so nothing is rejected.
        /// A predicate returning false gives true: the field flashes red, false is returned and the
        /// base method runs.
        /// </summary>
        private bool OnCapsLockPressed()
        {
            if (MacKeyboard.HexFdKeyMapping.ContainsKey(NSKey.CapsLock)) {
                var portalKey = MacKeyboard.HexFdKeyMapping[NSKey.CapsLock];
                if (!Element.KeyValidationPredicate?.Invoke(portalKey) ?? false) {
                    ((FormsNSTextField)Control).FlashRed();

                    return false;
                }

                // With no PreviewKeyDown handler the key counts as not consumed.
                return Element.PreviewKeyDown?.Invoke(portalKey) ?? false;
            }

            return false;
        }

        /// <summary>
        /// Monitor callback: returning null swallows the key-down event, returning theEvent lets it
        /// go on to the field. Only enabled elements and keys found in the mapping are turned into
        /// FdKeys.
        /// </summary>
        private NSEvent FunctionKeyPressed(NSEvent theEvent)
        {
            if (Element.IsEnabled && MacKeyboard.HexFdKeyMapping.ContainsKey((NSKey) theEvent.KeyCode)) {
                var portalKey = MacKeyboard.HexFdKeyMapping[(NSKey) theEvent.KeyCode];
                if (!Element.KeyValidationPredicate?.Invoke(portalKey) ?? false) {
                    ((FormsNSTextField)Control).FlashRed();

                    return null;
                }

                // Modifiers are ORed in as flags, so for example Command plus a mapped key yields
                // that key | InternalRightCmd, whichever side's modifier was pressed.
                if (theEvent.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask)) {
                    portalKey |= ApplicationInterfaceLib.Core.FdKey.InternalRightCmd;
                }
                if (theEvent.ModifierFlags.HasFlag(NSEventModifierMask.AlternateKeyMask)) {
                    portalKey |= ApplicationInterfaceLib.Core.FdKey.InternalRightOption;
                }
                if (theEvent.ModifierFlags.HasFlag(NSEventModifierMask.ControlKeyMask)) {
                    portalKey |= ApplicationInterfaceLib.Core.FdKey.InternalRightControl;
                }
                if (theEvent.ModifierFlags.HasFlag(NSEventModifierMask.ShiftKeyMask)) {
                    portalKey |= ApplicationInterfaceLib.Core.FdKey.InternalRightShift;
                }

                // A consumed key clears the window's first responder, so the field stops editing
                // and the event is swallowed.
                if (Element.PreviewKeyDown?.Invoke(portalKey) ?? false) {
                    Control.Window?.MakeFirstResponder(null);

                    return null;
                }
            }

            // Key code 51 is swallowed even when it is not mapped or not consumed; every other
            // event that gets here is passed on.
            if (theEvent.KeyCode == 51) {
                return null;
            }

            return theEvent;
        }

        private void OnEditingBegan(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Truncation runs before the text is copied, so the element never gets text over the
        /// limit. The copied value keeps UpdateText's padding, so when UpdateText runs for this
        /// change, Control.StringValue equals Element.Text and the control is left untouched.
        /// </summary>
        private void OnChanged(object sender, EventArgs eventArgs)
        {
            UpdateMaxLength();
            ElementController.SetValueFromRenderer(Entry.TextProperty, Control.StringValue);
        }

        private void OnEditingEnded(object sender, EventArgs e)
        {
            // Each end of editing reports Completed to the element.
            EntryController?.SendCompleted();
        }

        private void UpdateAlignment()
        {
            Control.Alignment = ToNativeTextAlignment(Element.HorizontalTextAlignment,
                                                     ((IVisualElementController)Element).EffectiveFlowDirection);
        }

        private void UpdateColor()
        {
            var textColor = Element.TextColor;

            // Disabled fields always show the captured default colour, whatever TextColor says.
            if (textColor.IsDefault || !Element.IsEnabled) {
                Control.TextColor = _defaultTextColor;
            } else {
                Control.TextColor = textColor.ToNSColor();
            }
        }

        private void UpdatePassword()
        {
            if (Element.IsPassword && Control is NSSecureTextField) {
                return;
            }

            if (!Element.IsPassword && Control is NSSecureTextField) {
            }
        }

        private void UpdateFont()
        {
            // The NSFont is rebuilt from family, size and attributes together, so a change to any
            // one of them goes through this same method.
            Control.Font = Font.OfSize(Element.FontFamily, Element.FontSize)
                               .WithAttributes(Element.FontAttributes)
                               .ToNSFont();
        }

        private void UpdatePlaceholder()
        {
            // The string placeholder is converted to a FormattedString; when that yields null the
            // current placeholder is left as it is.
            var formatted = (FormattedString) Element.Placeholder;
            if (formatted == null) {
                return;
            }

            Color color = Element.PlaceholderColor;
            // A disabled field, or a default placeholder colour, falls back to the fixed colour
            // built here in place of PlaceholderColor.
            var adjustedColor = (Element.IsEnabled && !color.IsDefault) ? color : NSColor.FromRgba(0.7f, 0.7f, 0.7f, 1f).ToColor();
            var font = Font.OfSize(Element.FontFamily, Element.FontSize).WithAttributes(Element.FontAttributes);
            Control.PlaceholderAttributedString = formatted.ToAttributed(font, adjustedColor);
        }

        /// <summary>
        /// Non-blank text is shown after nine spaces: "F5" becomes nine spaces plus "F5", 11
        /// characters. Blank or null text gets no padding.
        /// </summary>
        private void UpdateText()
        {
            var padding = "";

            if (!string.IsNullOrWhiteSpace(Element.Text)) {
                padding = "         ";
            }

            // Element text without padding never equals the padded control value, so the control
            // is rewritten, with the same padded result.
            if (Control.StringValue != Element.Text) {
                Control.StringValue = padding + Element.Text;
            }

            // NOTE: if we don't set the selection, we end up with the cursor at the beginning of the text
            if (Control.CurrentEditor != null) {
                // A zero-length range at the end of the string puts the caret after the last
                // character.
                Control.CurrentEditor.SelectedRange = new NSRange(Control.StringValue.Length, 0 );
            }
        }

        private void UpdateMaxLength()
        {
            var currentControlText = Control?.StringValue;
            // When Control or Element is null the lifted comparison is false, so nothing is
            // truncated. The nine leading spaces UpdateText adds do not count.
            var paddingLength = !string.IsNullOrWhiteSpace(currentControlText) && currentControlText.StartsWith("         ") ? 9 : 0;
            // Example: MaxLength 3 and control text of nine spaces plus "ABCD" (13 characters). 13
            // - 9 = 4 > 3, so Substring(0, 12) keeps the padding plus "ABC". Text of only spaces
            // counts as unpadded.
            if (currentControlText?.Length - paddingLength > Element?.MaxLength) {
                Control.StringValue = currentControlText.Substring(0, paddingLength + Element.MaxLength);
            }
        }

        private void UpdatePreviewKeyDown()
        {
            // Only FormsNSTextField has a PreviewKeyDown field to set; the secure field gets
            // nothing.
            switch (Control) {
                case FormsNSTextField formsTextField:
                    formsTextField.PreviewKeyDown = Element.PreviewKeyDown;
                    break;
            }
        }

        /// <summary>
        /// Maps a Forms alignment to AppKit. Center is always Center. End is Right in left-to-right
        /// and Left otherwise. Start, and any other value, is Left in left-to-right and Natural
        /// otherwise.
        /// </summary>
        internal static NSTextAlignment ToNativeTextAlignment(TextAlignment alignment,
                                                              EffectiveFlowDirection flowDirection)
        {
            bool isLTR = flowDirection.IsLeftToRight();

            switch (alignment) {
                case TextAlignment.Center:
                    return NSTextAlignment.Center;
                case TextAlignment.End:
                    return isLTR ? NSTextAlignment.Right : NSTextAlignment.Left;
                default:
                    return isLTR ? NSTextAlignment.Left : NSTextAlignment.Natural;
            }
        }

        /// <summary>
        /// Text field that reports focus through FocusChanged, hands Caps Lock to CapsLockPressed,
        /// and draws feedback on two overlay layers kept the size of the field.
        /// </summary>
        class FormsNSTextField : NSTextField
        {
            public Func<ApplicationInterfaceLib.Core.FdKey, bool> PreviewKeyDown;
            private bool _windowEventsSet;
            private NSWindow _eventsWindow;
            private bool _disposed;

            /// <summary>
            /// Raised from ResignFirstResponder, BecomeFirstResponder, DidEndEditing and the window
            /// key events, so the same value can arrive several times in a row.
            /// </summary>
            public EventHandler<EventArgs<bool>> FocusChanged;
            public Func<bool> CapsLockPressed;
            private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            CALayer redSublayer;
            CALayer blueSublayer;

            /// <summary>
            /// Text selection is turned off and the field is layer-backed so that Layer exists for
            /// the sublayers. Both overlays start fully transparent and take the frame the field
            /// has at construction; SetFrameSize resizes them later.
            /// </summary>
            public FormsNSTextField()
            {
                BackgroundColor = NSColor.Clear;
                Selectable = false;

                WantsLayer = true;

                redSublayer = new CALayer
                {
                    BackgroundColor = NSColor.FromRgb(176, 28, 56).CGColor,
                    Opacity = 0,
                    Frame = Frame
                };

                blueSublayer = new CALayer
                {
                    BackgroundColor = NSColor.FromRgb(117, 186, 255).CGColor,
                    Opacity = 0,
                    Frame = Frame,
                    Name = "BlueSublayer"
                };

                Layer.AddSublayer(blueSublayer);
                // Added after the blue layer, so the red flash is drawn above the pulse.
                Layer.AddSublayer(redSublayer);
            }

            public void FlashRed()
            {
                // Opacity goes 0 to 1 in 0.075 s and back, twice, which is about 0.3 s in all; the
                // animation is then removed and the layer is transparent again.
                CABasicAnimation opacityAnimation = new CABasicAnimation
                {
                    From = new NSNumber(0),
                    To = new NSNumber(1),
                    Duration = 0.075f,
                    AutoReverses = true,
                    KeyPath = "opacity",
                    RepeatCount = 2,
                    RemovedOnCompletion = true
                };

                redSublayer.AddAnimation(opacityAnimation, "opacity");
            }

            public void PulseBlue()
            {
                // One-second fade up and back that repeats until StopPulseBlue removes it under
                // the same "opacity" key; adding it again replaces any running pulse.
                CABasicAnimation opacityAnimation = new CABasicAnimation
                {
                    From = new NSNumber(0),
                    To = new NSNumber(1),
                    Duration = 1f,
                    AutoReverses = true,
                    KeyPath = "opacity",
                    RepeatCount = float.PositiveInfinity,
                    RemovedOnCompletion = true
                };

                blueSublayer.AddAnimation(opacityAnimation, "opacity");
            }

            public void StopPulseBlue()
            {
                blueSublayer.RemoveAnimation("opacity");
            }

            /// <summary>
            /// Keeps both overlays covering the whole field after every resize.
            /// </summary>
            public override void SetFrameSize(CGSize newSize)
            {
                base.SetFrameSize(newSize);
                redSublayer.Frame = new CGRect(0, 0, newSize.Width, newSize.Height);
                blueSublayer.Frame = new CGRect(0, 0, newSize.Width, newSize.Height);
            }

            private bool _acceptsFirstResponder = true;

            public override bool AcceptsFirstResponder()
            {
                return _acceptsFirstResponder;
            }

            public override bool ResignFirstResponder()
            {
                // Loss of focus is reported whatever the base call returns.
                bool result = base.ResignFirstResponder();
                FocusChanged?.Invoke(this, new EventArgs<bool>(false));

                return result;
            }

            public override bool BecomeFirstResponder()
            {
                bool result = base.BecomeFirstResponder();
                // Gain is reported only when AppKit accepted the field as first responder.
                if (result)
                {
                    FocusChanged?.Invoke(this, new EventArgs<bool>(true));
                }

                _acceptsFirstResponder = true;

                // The window's key events are hooked on the first call only. That window is kept
                // so Dispose can unhook from it even if the field later has another window.
                if (!_windowEventsSet)
                {
                    _windowEventsSet = true;
                    _eventsWindow = Window;
                    Window.DidResignKey += HandleWindowDidResignKey;
                    Window.DidBecomeKey += HandleWindowDidBecomeKey;
                }

                return result;
            }

            public override void DidEndEditing(NSNotification notification)
            {
                base.DidEndEditing(notification);

                // If some other text field begins editing before this one has ended, it will hand
                // 'FirstResponder' duties to that new text field, before calling DidEndEdit on
                // this one... Which would would signal that we've lost focus and would launch
                // the dropdown, without that 'FirstResponder' call.

                // So, if it looks like someone claimed 'FirstResponder' on their way out, then
                // we don't claim any sort of FocusChanged event...
                if (CurrentEditor == Window.FirstResponder)
                {
                    return;
                }

                FocusChanged?.Invoke(this, new EventArgs<bool>(false));
            }

            public override void MouseDown(NSEvent theEvent)
            {
                base.MouseDown(theEvent);
                // Each click calls BecomeFirstResponder again, so a successful click re-raises
                // FocusChanged(true), which restarts the monitor and the pulse.
                BecomeFirstResponder();
            }

            public override void FlagsChanged(NSEvent theEvent)
            {
                switch (theEvent.KeyCode)
                {
                    case 57:                   // case 57 is the Caps Lock key
                        {
                            // A missing handler counts as not consumed.
                            var capsLockPreviewConsumed = CapsLockPressed?.Invoke() ?? false;

                            if (!capsLockPreviewConsumed)  // If the Caps Lock preview was not Consumed, run the base method.
                            {
                                base.FlagsChanged(theEvent);
                            }

                            break;
                        }
                    default:
                        {
                            base.FlagsChanged(theEvent);
                        }
                        break;
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && !_disposed)
                {
                    _disposed = true;
                    // Only set when BecomeFirstResponder hooked a window.
                    if (_eventsWindow != null)
                    {
                        _eventsWindow.DidResignKey -= HandleWindowDidResignKey;
                        _eventsWindow.DidBecomeKey -= HandleWindowDidBecomeKey;
                        _eventsWindow = null;
                    }
                }
                base.Dispose(disposing);
            }

            /// <summary>
            /// When the window stops being key, focus loss is reported without changing the first
            /// responder.
            /// </summary>
            private void HandleWindowDidResignKey(object sender, EventArgs args)
            {
                FocusChanged?.Invoke(this, new EventArgs<bool>(false));
            }

            private void HandleWindowDidBecomeKey(object sender, EventArgs args)
            {

                try
                {
                    // Focus is reported again only if this field's editor is still the window's
                    // first responder.
                    if ( CurrentEditor == Window.FirstResponder )
                    {
                        FocusChanged?.Invoke(this, new EventArgs<bool>(true));
                    }
                }
                catch (ObjectDisposedException e)
                {
                    _log.Warn(@"ObjectDisposedException was thrown and caught", e);
                }
            }
        }
    }
}
