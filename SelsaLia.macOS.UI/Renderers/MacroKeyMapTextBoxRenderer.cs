/*
 * Renders MacroKeyMapTextBox as a KeyStrokeTextField inside a scroll view with a horizontal
 * scroller. While the field has focus, a local KeyUp monitor passes keys found in HexFdKeyMapping
 * to the field when the element is enabled. The monitor is removed when focus is lost and on
 * dispose. When the text is at least as wide as WidthRequest, the field's frame widens so the
 * scroll view can scroll. Editing commands from the text view go to the field's InsertCommand
 * through KeyStrokeTextFieldDelegate.
 */
using System;
using AppKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using SelsaLia.Core.UI.Element;
using WelreVan.Common;
using Foundation;
using CoreGraphics;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.MacroKeyMapTextBox), typeof(SelsaLia.macOS.UI.Renderers.MacroKeyMapTextBoxRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    [Register("PaddingTextFieldCell")]
    public class PaddingTextFieldCell : NSTextFieldCell
    {
        /// <summary>
        /// Returns a rectangle with the same origin and size as the base drawing rectangle.
        /// </summary>
        public override CGRect DrawingRectForBounds(CGRect theRect)
        {
            var newRect = base.DrawingRectForBounds(theRect);
            return new CGRect(newRect.X, newRect.Y, newRect.Width, newRect.Height);
        }
    }


    public class KeyStrokeTextFieldDelegate : NSTextFieldDelegate
    {
        public override bool DoCommandBySelector(NSControl control, NSTextView textView, ObjCRuntime.Selector commandSelector)
        {
            var commandText = commandSelector.Name;

            // The control is cast to KeyStrokeTextField; a true result tells AppKit the command
            // was handled, so the text view skips its default action.
            return ((control as KeyStrokeTextField).InsertCommand(commandText));
        }
    }

    public class MacroKeyMapTextBoxRenderer : ViewRenderer<MacroKeyMapTextBox, NSView>
    {
		KeyStrokeTextField _textField;
		/// <summary>
		/// The token for the active key monitor; null when none is installed, and at most one is
		/// active.
		/// </summary>
		NSObject eventMonitor;

		private IElementController ElementController => Element as IElementController;

		protected override void OnElementChanged(ElementChangedEventArgs<MacroKeyMapTextBox> e) 
		{
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                _textField = new KeyStrokeTextField(Element);
                _textField.LineBreakMode = NSLineBreakMode.Clipping;
                _textField.PlaceholderString = Element.Placeholder;
                // The field starts at the requested width, at a fixed height of 25.
                _textField.Frame = new CoreGraphics.CGRect(0, 0, Element.WidthRequest, 25);
				_textField.StringValue = Element.Text ?? "";
                _textField.FocusChanged += TextFieldFocusChanged;

                var scrollView = new NSScrollView();
                scrollView.HasHorizontalScroller = true;
                scrollView.HasVerticalScroller = false;
                scrollView.AutohidesScrollers = true;
                scrollView.ScrollerStyle = NSScrollerStyle.Legacy;
                scrollView.BorderType = NSBorderType.NoBorder;
				// As the document view, a field wider than the scroll view can be scrolled
				// sideways.
				scrollView.DocumentView = _textField;

                SetNativeControl(scrollView);

            }
        }

		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (e.PropertyName == Entry.TextProperty.PropertyName)
			{
                _textField.Text = Element.Text ?? "";
				_textField.StringValue = Element.Text ?? "";

                // With WidthRequest 200, text 250 wide takes its width from GetSizeRequest, and
                // text 150 wide resets the frame to 200, so the field shrinks back.
                if(_textField.AttributedStringValue.Size.Width >= Element.WidthRequest)
				{
                    var sizeRequest = _textField.GetSizeRequest(double.MaxValue, _textField.Frame.Height, Element.WidthRequest);
                    _textField.Frame = new CoreGraphics.CGRect(0, 0, sizeRequest.Request.Width, 25);
                } else
				{
                    _textField.Frame = new CoreGraphics.CGRect(0, 0, Element.WidthRequest, 25);
				}
			} else if (e.PropertyName == Entry.PlaceholderProperty.PropertyName)
			{
                _textField.PlaceholderString = Element.Placeholder;
			}
            else if (e.PropertyName == MacroKeyMapTextBox.HasErrorsProperty.PropertyName)
			{
                _textField.WantsLayer = true;
                // The border turns red on errors and transparent otherwise, with a fixed width of
                // 1.5.
                _textField.Layer.BorderColor = Element.HasErrors ? Color.Red.ToCGColor() : Color.Transparent.ToCGColor();
                _textField.Layer.BorderWidth = 1.5f;
                _textField.NeedsDisplay = true;
            }
		}

		private void TextFieldFocusChanged(object sender, EventArgs<bool> eventArgs)
		{
			NSCursor.ArrowCursor.Set();
            ElementController?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, eventArgs.Value);

			// Any earlier monitor is removed first, so repeated focus changes never leave two
			// installed.
			if (eventMonitor != null)
			{
				NSEvent.RemoveMonitor(eventMonitor);
				eventMonitor = null;
			}

            if (eventArgs.Value)
			{
				eventMonitor = NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyUp, (theEvent) =>
				{                    
					if(Element.IsEnabled && SelsaLia.macOS.Lib.MacKeyboard.HexFdKeyMapping.ContainsKey((NSKey)theEvent.KeyCode)){
						((Control as NSScrollView).DocumentView as KeyStrokeTextField).KeyUp(theEvent);
					}                    
					// Returning null drops every key-up event from normal dispatch while the field
					// has focus, including keys that were not forwarded.
					return null;
				});
			}
        }

		protected override void Dispose(bool disposing)
		{
			// The monitor is removed here too, since it would otherwise stay installed after the
			// renderer is gone.
			if (disposing && eventMonitor != null)
			{
				NSEvent.RemoveMonitor(eventMonitor);
				eventMonitor = null;
			}
			base.Dispose(disposing);
		}
	}
}
