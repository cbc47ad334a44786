/*
 * Renders ActivityLogText as a scrollable, editable NSTextView with optional line numbers and
 * keyword styling. OnElementChanged builds the text view, wires its key, text and selection events
 * back to the Forms element, wraps it in NSTextScrollView and installs it as the native control.
 * OnElementPropertyChanged pushes selection, text and enabled state the other way. The text view
 * restyles its whole contents after each edit. Whenever the visible region scrolls, the scroll
 * view clears the element's effects and asks it to redraw its spell-check layer, and the ruler
 * numbers each row of laid-out text.
 */
using System;
using System.ComponentModel;
using AppKit;
using CoreGraphics;
using Foundation;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.UI.Renderers;
using System.Text.RegularExpressions;
using Range = SelsaLia.Core.UI.Element.ActivityLogText.Range;
using Xamarin.Forms.Internals;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using System.Linq;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.ActivityLogText), typeof(SelsaLia.macOS.UI.Renderers.ActivityLogTextRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class ActivityLogTextRenderer : ViewRenderer<ActivityLogText, ActivityLogTextRenderer.NSTextScrollView>
    {
        /// <summary>
        /// Set just before the renderer changes the native selection, so the next
        /// DidChangeSelection is consumed instead of echoing the range back into
        /// Element.SelectedTextRange.
        /// </summary>
        bool selectionTriggeredProgrammatically;

        protected override void OnElementChanged(ElementChangedEventArgs<ActivityLogText> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                e.NewElement.SizeChanged += NewElement_SizeChanged;
                var nativeTextView = new ActivityLogNativeTextView((float)Element.Width, (float)Element.Height);
                nativeTextView.OnKeyDown += (sender, _) => Element.OnKeyDown();
                // Every native edit copies the full text to Element.Text; the Text branch of
                // OnElementPropertyChanged compares before writing back, which stops this round
                // trip from repeating.
                nativeTextView.TextDidChange += (sender, e1) => Element.Text = nativeTextView.Value;
                nativeTextView.DidChangeSelection += (sender, e2) =>
                {
                    if (selectionTriggeredProgrammatically)
                    {
                        selectionTriggeredProgrammatically = false;
                    }
                    else
                    {
                        // Native location and length become the element's Range; selecting 5
                        // characters starting at offset 12 gives Range(12, 5).
                        Element.SelectedTextRange = new ActivityLogText.Range((int)nativeTextView.SelectedRange.Location, (int)nativeTextView.SelectedRange.Length);
                    }
                };

                var nsTextScrollView = new NSTextScrollView(nativeTextView, Element, new CGSize(Element.Width, Element.Height));
                if (Element.ShowLineNumbers)
                {
                    nsTextScrollView.AttachRulerView();
                }

                // Load text value initially
                nsTextScrollView.TextView.Value = Element.Text ?? string.Empty;

                // Configure the control and subscribe to event handlers
                SetNativeControl(nsTextScrollView);

                // Editable mirrors IsEnabled here and again whenever IsEnabled changes.
                Control.TextView.Editable = Element.IsEnabled;

            }
        }
        void NewElement_SizeChanged(object s, EventArgs e)
        {
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == nameof(ActivityLogText.SelectedTextRange))
            {
                // The flag has to be set before SetSelectedRange, which can raise
                // DidChangeSelection; the zero-length range at Start then scrolls the selection
                // start into view.
                selectionTriggeredProgrammatically = true;
                Control.TextView.SetSelectedRange(new NSRange(Element.SelectedTextRange.Start, Element.SelectedTextRange.Length));
                Control.TextView.ScrollRangeToVisible(new NSRange(Element.SelectedTextRange.Start, 0));
            }
            else if (e.PropertyName == Xamarin.Forms.Editor.TextProperty.PropertyName)
            {
                // A write happens only when the native text differs, so the echo of a native edit
                // does not replace the view's contents.
                if (Element.Text != Control.TextView.Value)
                    Control.TextView.Value = Element.Text ?? "";
            }
            else if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
            {
                Control.TextView.Editable = Element.IsEnabled;
            }
        }

        /// <summary>
        /// Native text view that grows vertically with its content, raises OnKeyDown after normal
        /// key handling, and restyles its text after each edit.
        /// </summary>
        public class ActivityLogNativeTextView : NSTextView
        {
            public ActivityLogNativeTextView(float width, float height)
            {
                var minSize = new CGSize(width, height);
                AccessibilityIdentifier = "ActivityLogTextBox";
                this.Editable = true;
                this.Selectable = true;
                // Minimum width 0 and the element's height as minimum height; with horizontal
                // resizing off and an unbounded MaxSize, the view only grows downward as lines are
                // added.
                this.MinSize = new CGSize(0, minSize.Height);
                this.MaxSize = new CGSize(float.MaxValue, float.MaxValue);
                this.VerticallyResizable = true;
                this.HorizontallyResizable = false;
                this.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
                this.Frame = new CGRect(0, 0, minSize.Width, minSize.Height);
                TextStorage.DidProcessEditing += TextStorage_DidProcessEditing;

            }


            /// <summary>
            /// Runs after every edit and scans the entire text again, so styling also reaches text
            /// set through Element.Text. The strings are regular expressions: the listed labels
            /// match literally, and "STEP.*:" runs from STEP to the last colon on the same line, so
            /// "STEP 2: Open: File" bolds "STEP 2: Open:".
            /// </summary>
            private void TextStorage_DidProcessEditing(object sender, NSTextStorageEventArgs e)
            {
                var textStorage = sender as NSTextStorage;
                if (textStorage != null)
                {
                    string[] keywords = { "Command:", "Group:", "Availability:", "Process Name:", "Window title:", "Published status:" };
                    keywords.ForEach(x => BoldDebugKeyWords(textStorage, x));
                    var stepRegex = "STEP.*:";
                    BoldDebugKeyWords(textStorage, stepRegex);
                    var stepComplete = "Step complete";
                    ApplyForeGroundColor(textStorage, stepComplete, NSColor.SystemGreenColor);
                    var aborted = "Aborted";
                    ApplyForeGroundColor(textStorage, aborted, NSColor.SystemRedColor);
                    var stepError = "Error:";
                    ApplyForeGroundColor(textStorage, stepError, NSColor.SystemRedColor);
                    var running = "running...";
                    ApplyForeGroundColor(textStorage, running, NSColor.SystemGrayColor);
                    var stepSkipped = "Step skipped";
                    ApplyForeGroundColor(textStorage, stepSkipped, NSColor.SystemOrangeColor);
                }
            }

            private void ApplyForeGroundColor(NSTextStorage textStorage, string str, NSColor color)
            {
                // .NET string indexes and NSString ranges both count UTF-16 code units, so match
                // positions map directly onto NSRange.
                foreach (var result in Regex.Matches(textStorage.MutableString.ToString(), str))
                {
                    var match = result as Match;
                    textStorage.AddAttribute(NSStringAttributeKey.ForegroundColor, color, new NSRange(match.Index, match.Length));
                }
            }
            private void BoldDebugKeyWords(NSTextStorage textStorage, string str)
            {
                foreach (var result in Regex.Matches(textStorage.MutableString.ToString(), str))
                {
                    var match = result as Match;
                    textStorage.ApplyFontTraits(NSFontTraitMask.Bold, new NSRange(match.Index, match.Length));
                }
            }

            public event EventHandler OnKeyDown;

            public override void KeyDown(NSEvent theEvent)
            {
                // Base handling runs first, so the text view has already processed the key when
                // OnKeyDown fires.
                base.KeyDown(theEvent);

                OnKeyDown?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Scroll view that hosts the text view as its document view, with a vertical scroller and
        /// an optional vertical ruler for line numbers.
        /// </summary>
        public class NSTextScrollView : NSScrollView
        {
            NSTextView _textView;
            NSTextRulerView _rulerView;
            NSObject _boundsObserver;
            public NSTextView TextView => _textView;

            public NSTextScrollView(ActivityLogNativeTextView nativeTextView, ActivityLogText element, CGSize contentSize)
            {
                _textView = nativeTextView;
                Frame = new CGRect(0, 0, contentSize.Width, contentSize.Height);
                BorderType = NSBorderType.LineBorder;
                HasVerticalScroller = true;
                HasHorizontalScroller = false;
                AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
                DocumentView = nativeTextView;
                // Bounds-change notifications have to be on for the observer below to fire when
                // the content scrolls.
                ContentView.PostsBoundsChangedNotifications = true;
                // Observes bounds changes of this scroll view's content view only.
                _boundsObserver = NSNotificationCenter.DefaultCenter.AddObserver(NSView.BoundsChangedNotification, delegate (NSNotification obj)
                {
                    element.Effects.Clear();
                    element.RedrawSpellCheckLayer();
                }, ContentView);
            }
            /// <summary>
            /// Unregisters the bounds observer on explicit disposal; clearing the token keeps a
            /// second Dispose from removing it again.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing && _boundsObserver != null)
                {
                    NSNotificationCenter.DefaultCenter.RemoveObserver(_boundsObserver);
                    _boundsObserver = null;
                }
                base.Dispose(disposing);
            }
            /// <summary>
            /// Runs after construction, when the text view's EnclosingScrollView is already this
            /// view, which the ruler's constructor reads. Each text change marks the ruler for
            /// redraw so the numbers keep up with added lines.
            /// </summary>
            public void AttachRulerView()
            {
                HasVerticalRuler = true;
                RulersVisible = true;
                _rulerView = new NSTextRulerView(_textView);
                _textView.TextDidChange += (object sender, EventArgs e) => { _rulerView.NeedsDisplay = true; };
                VerticalRulerView = _rulerView;
                VerticalRulerView.NeedsDisplay = true;
            }
        }

        public class NSTextRulerView : NSRulerView
        {
            /// <summary>
            /// Ruler width in points; also the right edge that the numbers are aligned to.
            /// </summary>
            const float RULE_THICKNESS = 30f;

            public NSTextRulerView(NSTextView textView) : base(textView.EnclosingScrollView, NSRulerOrientation.Vertical)
            {
                ClientView = textView;
                RuleThickness = RULE_THICKNESS;
            }

            public override void DrawRect(CGRect dirtyRect)
            {
                DrawHashMarksAndLabels(dirtyRect);
            }

            public override void DrawHashMarksAndLabels(CGRect rect)
            {
                // Draws a background of white.
                Color rulerBackgroundColor = Color.WhiteSmoke;

                rulerBackgroundColor.ToNSColor().Set();

                NSGraphics.RectFill(rect);

                if (ClientView is NSTextView textView)
                {
                    var layoutManager = textView.LayoutManager;
                    var container = textView.TextContainer;
                    Console.WriteLine(textView.String);
                    var font = textView.Font;
                    var usedRect = layoutManager.GetUsedRectForTextContainer(container).Size;

                    double ribbonHeight = Math.Ceiling(font.Ascender + Math.Abs(font.Descender) + font.Leading);

                    var num = (usedRect.Height - textView.TextContainerInset.Height) / ribbonHeight;
                    Console.WriteLine(Math.Round(num));
                    for (int i = 1; i <= num; ++i)
                    {
                        DrawLineNumber(i, ribbonHeight * (i - 1));
                    }
                }
            }

            private void DrawLineNumber(int lineNumber, double atY)
            {
                var textView = ClientView as NSTextView;
                NSDictionary attributes = new NSDictionary(NSStringAttributeKey.Font, AppKit.NSFont.FromFontName(textView.Font.FontName, textView.Font.PointSize),
                    NSStringAttributeKey.ForegroundColor, NSColor.Black
                    );

                var lineNumString = new NSAttributedString(lineNumber.ToString(), attributes);
                // Converting the text view's origin into ruler coordinates picks up the scroll
                // offset, so the numbers move with the text.
                CGPoint localPos = ConvertPointFromView(CGPoint.Empty, textView);
                // Right-aligns with a 5-point gap: a 12-point-wide label sits at x = 30 − 17 = 13.
                nfloat xPosition = RULE_THICKNESS - (lineNumString.Size.Width + 5);
                CGPoint pos = new CGPoint(xPosition, localPos.Y + atY);
                lineNumString.DrawAtPoint(pos);
            }
        }

    }
}
