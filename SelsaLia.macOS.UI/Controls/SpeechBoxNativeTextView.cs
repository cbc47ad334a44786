/*
 * Editable text view that keeps its initial width and grows only vertically as text is added,
 * never shrinking below the given height. It raises OnKeyDown after each key press.
 */
using System;
using AppKit;
using CoreGraphics;

namespace SelsaLia.macOS.UI.Controls
{
    public class SpeechBoxNativeTextView :
        NSTextView
    {
        public SpeechBoxNativeTextView(float width, float height)
        {
            var size = new CGSize(width, height);

            AccessibilityIdentifier = "SpeechBoxTextBox";

            Editable = true;
            Selectable = true;
            MinSize = new CGSize(0, size.Height);
            MaxSize = new CGSize(float.MaxValue, float.MaxValue);
            VerticallyResizable = true;
            HorizontallyResizable = false;
            AutoresizingMask = (NSViewResizingMask.WidthSizable |
                                NSViewResizingMask.HeightSizable);
            Frame = new CGRect(0, 0, size.Width, size.Height);
        }

        public event EventHandler OnKeyDown;

        public override void KeyDown(NSEvent theEvent)
        {
            // The base handler runs first, so listeners see the text already changed by the key.
            base.KeyDown(theEvent);

            OnKeyDown?.Invoke(this, EventArgs.Empty);
        }
    }
}
