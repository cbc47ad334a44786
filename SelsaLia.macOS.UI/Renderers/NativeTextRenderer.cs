/*
 * Hosts a NativeText element in an AppKit text view inside a scroll view, optionally with a
 * line-number ruler. OnElementChanged builds the native views and wires native key presses, text
 * edits and user selection changes back to the element. OnElementPropertyChanged pushes element
 * changes to selection, text and enabled state the other way. Each direction guards against
 * echoing the other's update. Scrolling the text clears the element's Effects and asks it to
 * redraw its spell-check layer.
 */
using System;
using System.ComponentModel;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.UI.Controls;
using CoreGraphics;
using SelsaLia.macOS.UI.Renderers;
using AppKit;
using Foundation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: ExportRenderer (typeof(NativeText), typeof(NativeTextRenderer))]

namespace SelsaLia.macOS.UI.Renderers
{
	public class NativeTextRenderer : ViewRenderer<NativeText, NativeTextRenderer.SpeechBoxScrollView>
	{
		/// <summary>
		/// Set just before the renderer applies a selection itself, so the DidChangeSelection event
		/// that follows is skipped once instead of being written back to the element.
		/// </summary>
		private bool selectionTriggeredProgrammatically;

		protected override void OnElementChanged (ElementChangedEventArgs<NativeText> e)
		{
			base.OnElementChanged (e);

			if (e.NewElement != null) {

				e.NewElement.SizeChanged += NewElement_SizeChanged;					
				// The native view starts at the element's current size; the scroll view gets the
				// same size below and then resizes with its superview.
				var nativeTextView = new SpeechBoxNativeTextView ((float)Element.Width,(float)Element.Height);

				nativeTextView.OnKeyDown += (object sender, EventArgs e1) => {
					Element.OnKeyDown();
				};

				nativeTextView.TextDidChange += (object sender, EventArgs e1) => {
					Element.Text = nativeTextView.Value;
				};

				nativeTextView.DidChangeSelection += (object sender, EventArgs e1) => {
					if (selectionTriggeredProgrammatically)
					{
						selectionTriggeredProgrammatically = false;
						return;
					}
					Element.SelectedTextRange = new NativeText.Range ((int)nativeTextView.SelectedRange.Location, (int)nativeTextView.SelectedRange.Length);
				}; 

				var scrollView = new SpeechBoxScrollView (nativeTextView, Element, 
					new CGSize (Element.Width, Element.Height));
				
				if (Element.ShowLineNumbers) {
					scrollView.AttachRulerView ();
				}

				if (Element.Text != null) {
					// The element's initial text is copied into the new native view.
					scrollView.TextView.Value = Element.Text;
				}

				SetNativeControl (scrollView);
				// Editability follows IsEnabled at creation and again on every later IsEnabled
				// change.
				Control.TextView.Editable = Element.IsEnabled;
			}
		}

		void NewElement_SizeChanged (object s, EventArgs e)
		{
		}

		protected override void OnElementPropertyChanged (object sender, PropertyChangedEventArgs e)
		{  
			base.OnElementPropertyChanged (sender, e);

			if (e.PropertyName == NativeText.SelectedTextRangeProperty.PropertyName) {
				selectionTriggeredProgrammatically = true;
				Control.TextView.SetSelectedRange (new NSRange((nint)Element.SelectedTextRange.Start, (nint)Element.SelectedTextRange.Length));
				// Scrolling to a zero-length range at the selection start keeps the start visible
				// even when the selection is longer than the view.
				Control.TextView.ScrollRangeToVisible (new NSRange (((nint)Element.SelectedTextRange.Start), (nint)0));
			} else if (e.PropertyName == NativeText.TextProperty.PropertyName) {
				// Typed text has already reached the element through TextDidChange; this
				// comparison stops the same value being written back into the view. A null element
				// text clears the view.
				if (Element.Text != Control.TextView.Value) {
					Control.TextView.Value = Element.Text ?? "";
				}
			} else if (e.PropertyName == NativeText.IsEnabledProperty.PropertyName) {
				Control.TextView.Editable = Element.IsEnabled;
			}

		}

		public class SpeechBoxScrollView : NSScrollView
		{
			private NSTextView _textView;
			private SpeechBoxRulerView _rulerView;
			private NSObject _boundsObserver;
			public NSTextView TextView {
				get {
					return _textView;
				}
					
			}

			public SpeechBoxScrollView (SpeechBoxNativeTextView nativeTextView, NativeText element, CGSize contentSize)
			{
				_textView = nativeTextView;
				Frame = new CGRect (0, 0, contentSize.Width, contentSize.Height);
				BorderType = NSBorderType.LineBorder;
				HasVerticalScroller = true;
				HasHorizontalScroller = false;
				ScrollerStyle = NSScrollerStyle.Legacy;
				AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
				DocumentView = nativeTextView;
				// Without this the content view posts no bounds-change notifications, so the
				// observer below would never run on scroll.
				ContentView.PostsBoundsChangedNotifications = true;

				// Only this scroll view's content view is observed; the returned token is kept so
				// Dispose can unregister it.
				_boundsObserver = NSNotificationCenter.DefaultCenter.AddObserver (NSView.BoundsChangedNotification,(obj) => 
				{
					element.Effects.Clear();
					element.RedrawSpellCheckLayer();
				}, ContentView);		

			}

			protected override void Dispose (bool disposing)
			{
				if (disposing && _boundsObserver != null) {
					NSNotificationCenter.DefaultCenter.RemoveObserver (_boundsObserver);
					_boundsObserver = null;
				}
				base.Dispose (disposing);
			}

			/// <summary>
			/// Must run after the text view has become the document view, because the ruler's
			/// constructor reads the text view's enclosing scroll view. Each text change marks the
			/// ruler for redraw so the numbers keep up with the text.
			/// </summary>
			public void AttachRulerView ()
			{
				HasVerticalRuler = true;
				RulersVisible = true;
				_rulerView = new SpeechBoxRulerView (_textView);
				_textView.TextDidChange += (object sender, EventArgs e) => {
					_rulerView.NeedsDisplay = true;
				};
				VerticalRulerView = _rulerView;
				VerticalRulerView.NeedsDisplay = true;
			}
		}

		public class SpeechBoxRulerView : NSRulerView
		{
			public SpeechBoxRulerView (NSTextView textView) : base (textView.EnclosingScrollView, NSRulerOrientation.Vertical)
			{
				ClientView = textView;
				// Matches the 30 used to right-align numbers in DrawLineNumber.
				RuleThickness = 30;
			}

			public override void DrawRect (CGRect dirtyRect)
			{
				DrawHashMarksAndLabels (dirtyRect);
			}

			public override void DrawHashMarksAndLabels (CGRect rect)
			{
				Color.WhiteSmoke.ToNSColor ().Set ();
				NSGraphics.RectFill (rect);

				var textView = ClientView as NSTextView;
				if (textView != null) {
					var layoutManager = textView.LayoutManager;
					var textContainer = textView.TextContainer;
					Console.WriteLine (textView.String);
					var font = textView.Font;

					var totalTextSize = layoutManager.GetUsedRectForTextContainer (textContainer).Size;
					double lineHeight = Math.Ceiling (font.Ascender + Math.Abs (font.Descender) + font.Leading);
					// Lines are counted by height, so each wrapped visual row gets its own number.
					// Example: used height 64, inset 0, ascender 12, descender -3.5 and leading 0
					// give lineHeight 16 and lineCount 4, so numbers 1 to 4 are drawn at offsets
					// 0, 16, 32 and 48. A fraction such as 4.5 still draws 4.
					double lineCount = (totalTextSize.Height - textView.TextContainerInset.Height) / lineHeight;

					Console.WriteLine (Math.Round (lineCount));

					for (int i = 1; i <= lineCount; i++) {
						DrawLineNumber (i, lineHeight * (i - 1));  
					}
				}
			}

			void DrawLineNumber (int lineNumber, double atY)
			{
				var textView = ClientView as NSTextView;
				var font = textView.Font;

				var attributes = new NSDictionary (NSStringAttributeKey.Font, NSFont.FromFontName (textView.Font.FontName, textView.Font.PointSize), NSStringAttributeKey.ForegroundColor, NSColor.Black);
				var stringToDraw = new NSAttributedString (lineNumber.ToString (), attributes);

				// The text view's origin in ruler coordinates, so the numbers move with the text
				// as it scrolls.
				var pt = ConvertPointFromView (CGPoint.Empty, textView);

				// Right-aligns the label with a 5-point gap inside the 30-point ruler; a label 12
				// wide is drawn at x 13.
				var drawX = (nfloat)30 - (stringToDraw.Size.Width + 5);
				stringToDraw.DrawAtPoint (new CGPoint ((double)drawX, (double)pt.Y + atY));
			}
		}
	}
}
