/*
 * Shows a NativeText element as a bordered scroll view around a SpeechBoxNativeTextView,
 * optionally with a line-number ruler. Text and selection flow both ways: text view events write
 * Text and SelectedTextRange to the element, and element property changes write back to the text
 * view. The selectionTriggeredProgrammatically flag keeps a selection set by the renderer from
 * being echoed back to the element. Scrolling clears the element's effects and redraws its
 * spell-check layer, and the ruler redraws whenever the text changes.
 */
using AppKit;
using Foundation;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.UI.Controls;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using System.Drawing;
using CoreGraphics;
using Xamarin.Forms.Internals;
using SelsaLia.macOS.Lib.UI;

namespace SelsaLia.macOS.UI.Renderers
{
    public class NativeTextRenderer : ViewRenderer<NativeText, NativeTextRenderer.SpeechBoxScrollView>
    {
        public class SpeechBoxScrollView : NSScrollView
        {
            public NSTextView TextView => _textView;

            NSTextView _textView;
            SpeechBoxRulerView _rulerView;
            NSObject _boundsObserver;

            public SpeechBoxScrollView(
                SpeechBoxNativeTextView nativeTextView,
                NativeText element,
                CoreGraphics.CGSize contentSize)
            {
                _textView = nativeTextView;
                this.Frame = new CoreGraphics.CGRect(0, 0, contentSize.Width, contentSize.Height);
                BorderType = NSBorderType.LineBorder;
                HasVerticalScroller = true;
                HasHorizontalScroller = false;
                ScrollerStyle = NSScrollerStyle.Legacy;
                AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
                DocumentView = nativeTextView;

                // The observer below fires only once the clip view posts bounds-change
                // notifications, and it is limited to this ContentView, so each scroll of this box
                // clears the element's Effects and redraws its spell-check layer.
                this.ContentView.PostsBoundsChangedNotifications = true;
                _boundsObserver = NSNotificationCenter.DefaultCenter.AddObserver(NSView.BoundsChangedNotification, obj =>
                {
                    element.Effects.Clear();
                    element.RedrawSpellCheckLayer();
                }, ContentView);
            }

            protected override void Dispose(bool disposing)
            {
                // Removing the token on dispose stops the notification center from calling a block
                // that still references the element.
                if (disposing && _boundsObserver != null)
                {
                    NSNotificationCenter.DefaultCenter.RemoveObserver(_boundsObserver);
                    _boundsObserver = null;
                }
                base.Dispose(disposing);
            }

            public void AttachRulerView()
            {
                HasVerticalRuler = true;
                RulersVisible = true;

                _rulerView = new SpeechBoxRulerView(_textView);

                // Each text change marks the ruler dirty so the numbers follow added or removed
                // lines.
                _textView.TextDidChange += (sender, e) =>
                {
                    _rulerView.NeedsDisplay = true;
                };
                
                VerticalRulerView = _rulerView;
                VerticalRulerView.NeedsDisplay = true;
            }
        }

        public class SpeechBoxRulerView : NSRulerView
        {

            public SpeechBoxRulerView(NSTextView textView) : base(textView.EnclosingScrollView, NSRulerOrientation.Vertical)
            {
                ClientView = textView;
                // 30 points wide; DrawLineNumber right-aligns each number against this width.
                RuleThickness = 30;
            }

            public override void DrawRect(CGRect dirtyRect)
            {
                DrawHashMarksAndLabels(dirtyRect);
            }

            public override void DrawHashMarksAndLabels(CGRect rect)
            {
                Xamarin.Forms.Color.WhiteSmoke.ToNSColor().Set();
                NSGraphics.RectFill(rect);
                
                if (ClientView is NSTextView nsTextView)
                {
                    NSLayoutManager layoutManager = nsTextView.LayoutManager;
                    NSTextContainer textContainer = nsTextView.TextContainer;
                    CGSize contentSize = layoutManager.GetUsedRectForTextContainer(textContainer).Size;
                    NSFont font = nsTextView.Font;

                    // Row height is ascender plus the descender's magnitude plus leading, rounded
                    // up. With ascender 12, descender -3 and leading 0 it is 15, and a used height
                    // of 100 gives 6.67, so the loop numbers rows 1 to 6. Rows are counted by
                    // height, so a wrapped paragraph gets one number per visual row.
                    var lineWidth = Math.Ceiling(font.Ascender + Math.Abs(font.Descender) + font.Leading);
                    var totalHeight = contentSize.Height - nsTextView.TextContainerInset.Height;
                    var maximumLines = (nfloat)(totalHeight / lineWidth);
                    Console.WriteLine(Math.Round((double)maximumLines));
                    for (var i = 1; i <= maximumLines; i++)
                    {
                        DrawLineNumber(i, lineWidth * (i - 1));
                    }
                }
            }

            void DrawLineNumber(int lineNumber, double atY)
            {
                
                var textView = ClientView as NSTextView;
                
                var attributes = new NSDictionary(
                    NSStringAttributeKey.Font, NSFont.FromFontName(textView.Font.FontName, textView.Font.PointSize),
                    NSStringAttributeKey.ForegroundColor, NSColor.Black);
                var stringDrawing = new NSAttributedString(lineNumber.ToString(), attributes);
                // The text view's origin in ruler coordinates; adding atY to its Y makes the
                // numbers move with the scrolled text.
                var convertedPoint = ConvertPointFromView(CGPoint.Empty, textView);
                // Right-aligns the label with a 5-point gap from the 30-point edge: a label 14
                // points wide starts at x = 11.
                var offset = 30 - (stringDrawing.Size.Width + 5);
                stringDrawing.DrawAtPoint(new CGPoint(offset, convertedPoint.Y + atY));
            }
        }

        /// <summary>
        /// Set just before the renderer changes the selection itself; the next DidChangeSelection
        /// clears it and is not copied back to the element.
        /// </summary>
        bool selectionTriggeredProgrammatically;

        protected override void OnElementChanged(Xamarin.Forms.Platform.MacOS.ElementChangedEventArgs<NativeText> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                e.NewElement.SizeChanged += NewElement_SizeChanged;

                // The text view's initial size comes from the element's current Width and Height.
                SpeechBoxNativeTextView textView = new SpeechBoxNativeTextView((float)Element.Width, (float)Element.Height);

                textView.OnKeyDown += (object sender, EventArgs _) =>
                {
                    Element.OnKeyDown();
                };

                textView.TextDidChange += (object sender, EventArgs e1) =>
                {
                    Element.Text = textView.Value;
                };


                textView.DidChangeSelection += (object sender, EventArgs e2) =>
                {
                    if (selectionTriggeredProgrammatically)
                    {
                        selectionTriggeredProgrammatically = false;
                        return;
                    }

                    // A selection made in the text view is copied into the element as start and
                    // length.
                    Element.SelectedTextRange = new NativeText.Range((int)textView.SelectedRange.Location, (int)textView.SelectedRange.Length);
                };
                
                var scroller = new SpeechBoxScrollView(textView, Element, contentSize: new CoreGraphics.CGSize(Element.Width, Element.Height));
                // ShowLineNumbers is read only here at creation; later property changes do not add
                // or remove the ruler.
                if(Element.ShowLineNumbers)
                    scroller.AttachRulerView();
                

                if (Element.Text != null)
                {
                    scroller.TextView.Value = Element.Text ?? string.Empty;
                }

                SetNativeControl(scroller);

                Control.TextView.Editable = Element.IsEnabled;

                // A font size of 0 or less keeps the text view's default font.
                if (Element.FontSize > 0)
                {
                    Control.TextView.Font = NSFont.SystemFontOfSize((nfloat)Element.FontSize);
                }
            }
        }

        void NewElement_SizeChanged(object s, EventArgs e)
        {
        }


        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == nameof(NativeText.SelectedTextRange))
            {
                // Raised before SetSelectedRange so the resulting DidChangeSelection does not
                // write the same range back into the element.
                selectionTriggeredProgrammatically = true;
                Control.TextView.SetSelectedRange(new NSRange(Element.SelectedTextRange.Start, Element.SelectedTextRange.Length));
                // Scrolls to a zero-length range at the selection start, so the start is brought
                // into view rather than the whole selection.
                Control.TextView.ScrollRangeToVisible(new NSRange(Element.SelectedTextRange.Start, 0));
            }

            if (e.PropertyName == Editor.TextProperty.PropertyName)
            {
                // Skips the write when the text view already holds this text, as when the change
                // came from its own TextDidChange handler; null Text becomes an empty string.
                if (Element.Text != Control.TextView.Value)
                {
                    Control.TextView.Value = Element.Text ?? "";
                }
            }
            else if (e.PropertyName == InputView.IsEnabledProperty.PropertyName)
            {
                Control.TextView.Editable = Element.IsEnabled;
            }
            else if (e.PropertyName == Editor.FontSizeProperty.PropertyName)
            {
                if (Element.FontSize > 0)
                {
                    Control.TextView.Font = NSFont.SystemFontOfSize((nfloat)Element.FontSize);
                }
            }
        }
    }
}
