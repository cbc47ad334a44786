/*
 * Shows an NSPopover holding styled, word-wrapped text, using colours, font and maximum width
 * chosen by the caller. Show converts the string to an attributed string through ParseText,
 * measures it at maxWidth, and sizes the popover to the text plus a 10-point inset on each side.
 * It then places a read-only text field inside a PopoverView. After showing, it raises the popover
 * window's level, gives first responder back to the anchor view and colours the popover's frame
 * view. ParseText can turn simple markup into line breaks and light-gray spans.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using AppKit;
using CoreGraphics;
using Foundation;

namespace SelsaLia.macOS.UI.Controls
{
    public static class NSPopoverExtensions
    {
        public static void Show(this NSPopover popover, CGRect rect, NSView view, NSRectEdge preferredEdge, string str, NSColor backgroundColor, NSColor foregroundColor, NSColor borderColor, NSFont font, float maxWidth, bool parseText = false)
        {
            // A null or empty string shows nothing and leaves any popover already on screen as it
            // is.
            if (string.IsNullOrEmpty(str))
            {
                return;
            }
            
            var atributtedString = ParseText(str, font, foregroundColor, parseText);
            var inset = 10f;

            // UsesLineFragmentOrigin measures the text as wrapped lines limited to maxWidth, so
            // the height comes from the wrapping.
            var rectangle = atributtedString.BoundingRectWithSize(new CGSize(maxWidth, 0f), NSStringDrawingOptions.UsesLineFragmentOrigin | NSStringDrawingOptions.UsesFontLeading);
            CGRect popoverBounds;
            var mainSize = rectangle.Size;
            // The content size adds the inset on both sides: text measuring 200 by 40 gives a 220
            // by 60 popover.
            var size = new CGSize(rectangle.Width + inset * 2f, rectangle.Height + inset * 2f);

            rectangle = new CGRect(0, 0, size.Width, size.Height);

            // The field sits 5 points from the left and is 5 points wider and 10 points taller
            // than the measured text.
            var textField = new NSTextField(new CGRect(5, 0, mainSize.Width + 5, mainSize.Height + inset))
            {
                Bezeled = false,
                Editable = false,
                Selectable = false,
                AttributedStringValue = atributtedString,
                Font = font,
                Cell = {LineBreakMode = NSLineBreakMode.ByWordWrapping},
                TextColor = foregroundColor,
                BackgroundColor = backgroundColor,
            };

            var theme = popover.ContentViewController?.View?.Superview;

            NSView popoverView = new PopoverView(backgroundColor)
            {
                WantsLayer = true,
                Layer = {BackgroundColor = backgroundColor.CGColor},
                AutoresizingMask = (NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable)
            };

            popoverView.AddSubview(textField);
            // The background view covers the whole content rectangle and is ordered below the text
            // field.
            popoverView.AddSubview(new PopoverBackgroundView(rectangle), NSWindowOrderingMode.Below, popoverView);
            
            var viewController = new NSViewController {View = popoverView};

            popover.ContentSize = size;
            popover.ContentViewController = viewController;
            
            // With ApplicationDefined behaviour the popover does not close by itself when the user
            // clicks elsewhere, so the caller has to close it.
            popover.Animates = false;
            popover.Behavior = NSPopoverBehavior.ApplicationDefined;

            popoverBounds = rect;

            var positionReference = view;

            var popoverBoundsRect = popoverBounds;

            // If we're less than OSX 11, and we're trying to Show this on a Sheet,
            // our popover will always show anchored to the wrong view (not the sheet, but the main window),
            // as well as being the wrong size. So, calculate the right sizes manually.

            if (view.Window.ParentWindow != null && view.Window.IsSheet && NSProcessInfo.ProcessInfo.OperatingSystemVersion.Major < 11)
            {
                // Use the window frame as the view we're positioning relative to
                positionReference = view.Window.ContentView;

                // Convert the button (view) coordinates to Window frame coordinates
                popoverBoundsRect = view.ConvertRectToView(rect, view.Window.ContentView);

                // Next, we need to position ourselves based on our parent window, not our sheet. 
                    positionReference = view.Window.ParentWindow.ContentView;
                // Maps the rectangle into the parent's content view and treats the sheet as
                // horizontally centred. For example, a parent of 800 by 600, a sheet of 400 by 300
                // and a rect at (50, 100) give x 200 + 50 = 250 and y 600 - (25 + 300 - 100) =
                // 375.
                popoverBoundsRect = new CGRect(
                    ((positionReference.Frame.Width -
                      view.Window.ContentView.Frame.Width) / 2) + popoverBoundsRect.X,
                    positionReference.Frame.Height - (25 +
                                   view.Window.ContentView.Frame.Height - popoverBoundsRect.Y),
                    popoverBoundsRect.Width, popoverBoundsRect.Height);
            }

            popover.Show(popoverBoundsRect, positionReference, preferredEdge);

            // The popover's window exists only after Show has run; Status level keeps it above
            // windows at normal level.
            if (popover.ContentViewController.View != null &&
                popover.ContentViewController.View.Window != null)
            {
                popover.ContentViewController.View.Window.Level = NSWindowLevel.Status;
            }

            // Make the view the first responder again, otherwise the popover removes its highlight.
            view.BecomeFirstResponder();

            // The content view's superview is the popover's frame view, which can only be reached
            // after Show. Its layer takes the background and border colours.
            theme = popover.ContentViewController?.View?.Superview;
            if (theme != null)
            {
                theme.WantsLayer = true;
                theme.Layer.BackgroundColor = backgroundColor.CGColor;
                theme.Layer.BorderColor = borderColor.CGColor;
            }
        }

        /// <summary>
        /// Returns the text with the given font, foreground colour and a word-wrapping paragraph
        /// style. With parse set, the markup below is rewritten first.
        /// </summary>
        private static NSAttributedString ParseText(string text, NSFont font, NSColor foregroundColor, bool parse = false)
        {
            NSParagraphStyle defaultStyling;
            if (!parse)
            {
                defaultStyling = (NSParagraphStyle)NSParagraphStyle.DefaultParagraphStyle
                    .MutableCopy();
                defaultStyling.LineBreakMode = NSLineBreakMode.ByWordWrapping;
 
                return new NSMutableAttributedString(new NSAttributedString(text ?? "", font,
                    foregroundColor, null, null, null, null, 0, 0, defaultStyling, 0, null, null, false,
                    null,
                    NSLigatureType.Default, 0.0f, 0.0f, 0, 0, null, null,
                    0, null, null, false, NSTextLayoutOrientation.Horizontal, null,
                    NSSpellingState.None));
            }
            
            var plainText = text;
            var searchFor = "<LineBreak />"; //Mac doesn't support line break tag atm :/
            plainText = plainText.Replace(searchFor, "\n");
            searchFor = "<LineBreak/>"; //so we try without space then...
            plainText = plainText.Replace(searchFor, "\n");
            
            // Every pair of spaces becomes a newline, so "a  b" turns into a, newline, b. This
            // also applies to text inside spans, because it runs before the span pattern.
            searchFor = "  ";
            plainText = plainText.Replace(searchFor, "\n");
            
            // The inner group is lazy, so each match ends at the nearest closing span in the
            // text.
            searchFor = "<Span Foreground=\"(.*?)\">(((.|\\n)*?))</Span>";
            var matches = Regex.Matches(plainText, searchFor);

            var spans = new List<Tuple<string, int, int, NSColor>>();

            for (var i = 0; i < matches.Count; i++)
            {
                var oldValue = matches[i].Groups[0].Value;
                var colorName = matches[i].Groups[1].Value;
                var spanText = matches[i].Groups[2].Value;

                // Matches are handled left to right, and each replacement only changes text from
                // its own position onwards, so positions recorded for earlier spans stay valid.
                // For example, "Hi <Span Foreground="Red">there</Span>" becomes "Hi there" with a
                // span at 3 of length 5.
                var pos = plainText.IndexOf(oldValue, System.StringComparison.CurrentCultureIgnoreCase);
                if (pos > -1)
                {
                    spans.Add(new Tuple<string, int, int, NSColor>(spanText, pos, spanText.Length, NSColor.FromName(colorName)));
                    plainText = plainText.Substring(0, pos) + spanText +
                                plainText.Substring(pos + oldValue.Length);
                }
            }

            defaultStyling = (NSParagraphStyle)NSParagraphStyle.DefaultParagraphStyle
                .MutableCopy();
                defaultStyling.LineBreakMode = NSLineBreakMode.ByWordWrapping;
 
            var returnValue = new NSMutableAttributedString(new NSAttributedString(plainText ?? "", font,
                foregroundColor, null, null, null, null, 0, 0, defaultStyling, 0, null, null, false, null,
                NSLigatureType.Default, 0.0f, 0.0f, 0, 0, null, null,
                0, null, null, false, NSTextLayoutOrientation.Horizontal, null,
                NSSpellingState.None));

            // Each recorded range is coloured light gray. C# string indices and NSRange both count
            // UTF-16 units, so the offsets line up.
            foreach (var sp in spans)
            {
                returnValue.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.LightGray,
                    new NSRange(sp.Item2, sp.Item3));
            }

            return returnValue;
        }

        

        /// <summary>
        /// Adds nothing to NSView's drawing; it serves as a sized view placed beneath the popover
        /// content.
        /// </summary>
        public class PopoverBackgroundView : NSView
        {
            public PopoverBackgroundView(CGRect rect) : base(rect) { }
            public override void DrawRect(CGRect dirtyRect)
            {
                base.DrawRect(dirtyRect);
            }
        }

        public class PopoverView : NSView
        {
            private readonly NSColor _backgroundColor;
            public PopoverView(NSColor backgroundColor)
            {
                _backgroundColor = backgroundColor;
            }

            /// <summary>
            /// Once this view is in a window, adds a background view in the window content view's
            /// superview, behind that superview's other subviews, filling it and resizing with it.
            /// Nothing is added if there is no window or that superview is missing.
            /// </summary>
            public override void ViewDidMoveToWindow()
            {
                var theme = Window?.ContentView?.Superview;
                if (theme == null)
                {
                    return;
                }

                var popoverBackgroundView = new PopoverBackgroundView(theme.Bounds)
                {
                    WantsLayer = true,
                    Layer = {BackgroundColor = _backgroundColor.CGColor},
                    AutoresizingMask = (NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable)
                };
                theme.AddSubview(popoverBackgroundView, NSWindowOrderingMode.Below, theme);
                base.ViewDidMoveToWindow();
            }
        }
    }
    
}
