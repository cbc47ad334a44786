/*
 * Renders the shared MicButton element as a custom AppKit view that forwards mouse down, up, enter
 * and exit to the element's handlers and commands. The renderer creates the view once, then adds a
 * single hover tracking area once the element has a usable size. After each mouse up, if the main
 * page reports a logged-in user, focus goes back to the window or app recorded by
 * ActiveApplicationMonitor.
 */
using System;
using SelsaLia.Core.UI.Element;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using SelsaLia.Core.UI;
using SelsaLia.macOS.Lib;
using AppKit;
using log4net;
using System.Reflection;
using CoreGraphics;
using Foundation;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.MicButton), typeof(SelsaLia.macOS.UI.Renderers.MicButtonRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
	public class MicButtonRenderer : ViewRenderer<MicButton, NSView>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<MicButton> e)
		{
			base.OnElementChanged(e);

			if (Control == null) {
				SetNativeControl(new MicNSView(Element));
			}
		}

		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			// A tracking area is added only once the element is larger than 1x1 and none exists
			// yet, so later property changes don't stack duplicates; ActiveAlways keeps enter/exit
			// events coming even when the app is not active.
			if (Element.Width > 1 && Element.Height > 1 && NativeView.TrackingAreas().Length == 0) {
				var trackingArea = new NSTrackingArea(new CGRect(0,
					                       0,
					                       Element.WidthRequest,
					                       Element.HeightRequest),
					                       NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited,
					                       Control,
					                       null);

				NativeView.AddTrackingArea(trackingArea);
			}
		}

		class MicNSView : NSView
		{
			MicButton _micButton;
			ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

			public MicNSView(MicButton micButton) : base()
			{
				_micButton = micButton;
			}

			/// <summary>
			/// Returning true lets the first click act on the button even when its window is not
			/// key.
			/// </summary>
			public override bool AcceptsFirstMouse(NSEvent theEvent)
			{
				return true;
			}

			public override void MouseDown(NSEvent theEvent)
			{
				// The monitor flag is cleared before the base handler and the element's MouseDown
				// handler run.
				ActiveApplicationMonitor.CanBecomeActiveApplication = false;
				base.MouseDown(theEvent);
				_micButton.MouseDown?.Invoke(this, EventArgs.Empty);
			}

			public override void MouseUp(NSEvent theEvent)
			{
				base.MouseUp(theEvent);
				_micButton.MouseUp?.Invoke(this, EventArgs.Empty);
				_micButton.SingleTapCommand?.Execute(null);

				// Focus is handed back only for a logged-in main page: the previous window if this
				// app is active, otherwise the previous app. A disposed previous window is logged
				// and ignored.
				var mainPage = Application.Current.MainPage as SelsaLia_Core_UIPage;
				if (mainPage?.IsLoggedIn ?? false) {
					if (ActiveApplicationMonitor.IsActiveApplication) {
						try {
							ActiveApplicationMonitor.PreviousWindow?.MakeKeyAndOrderFront(null);
						} catch (ObjectDisposedException oex) {
							_log.Warn("Fd.mac attempted to make the previous window key and frontmost, but the NSWindow was disposed.", oex);
						}
					} else {
						ActiveApplicationMonitor.PreviousApp?.Activate(NSApplicationActivationOptions.ActivateIgnoringOtherWindows);
					}
				}
			}

			public override void MouseEntered(NSEvent theEvent)
			{
				NSCursor.PointingHandCursor.Set();
				_micButton.MouseEntered?.Invoke(this, EventArgs.Empty);
			}

			public override void MouseExited(NSEvent theEvent)
			{
				NSCursor.ArrowCursor.Set();
				_micButton.MouseLeaved?.Invoke(this, EventArgs.Empty);
			}
			/// <summary>
			/// Overridden with an empty body, so the base drag handling is not run.
			/// </summary>
			public override void MouseDragged(NSEvent theEvent)
			{
			}
		}
	}
}
