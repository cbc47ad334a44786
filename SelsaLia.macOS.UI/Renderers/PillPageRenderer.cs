/*
 * Sizes and places the window that hosts the pill page, and keeps a mouse enter/exit tracking area
 * on the page's native view. When the first element is attached, the renderer subscribes to its
 * property changes. A "Window" change resizes the window to the tray state and creates or rebuilds
 * the tracking area. "ResizeWindowForMicro" and "ResizeWindowForMacro" move the window to micro or
 * macro width against the left side or the right edge. IsMicro holds the last chosen width mode,
 * so later content resizes keep that width while the tray is closed.
 */
using System;
using AppKit;
using ApplicationControl.Core;
using Foundation;
using CoreGraphics;
using SelsaLia.Core.UI;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using SelsaLia.macOS.UI.Renderers;

[assembly: ExportRenderer(typeof(SelsaLia_Core_UIPage), typeof(PillPageRenderer))]

namespace SelsaLia.macOS.UI.Renderers
{
	public class PillPageRenderer : PageRenderer
	{
		/// <summary>
		/// False until the first "Window" change adds a tracking area; after that, later changes
		/// replace the area only when the window size no longer matches it.
		/// </summary>
		bool HasTrackingArea;
		/// <summary>
		/// Set by the micro and macro resize handlers and read by ResizeViewForContent to pick the
		/// closed-tray width; it is left unchanged when the page is neither near left nor near
		/// right.
		/// </summary>
		bool IsMicro;
		NSTrackingArea CurrentTrackingArea;

		public PillPageRenderer() : base()
		{
			ElementChanged += HandleElementChanged;
		}

		CGRect GradientRect => new CGRect(0, 0, Page.MacroModeWidth, Page.PillBodyHeight);
		SelsaLia_Core_UIPage Page => Element as SelsaLia_Core_UIPage;
		/// <summary>
		/// Pill body rectangle in screen coordinates, where AppKit's y axis points up. With the
		/// tray above, the pill sits at the window's bottom; otherwise it sits at its top. Example:
		/// window frame (100, 200, w, 400), PillBodyHeight 50, MacroModeWidth 300 gives (100, 200,
		/// 300, 50) with the tray above, else (100, 550, 300, 50).
		/// </summary>
		CGRect PillRect => Page.TrayIsAbove ? new CGRect(NativeView.Window.Frame.GetMinX(), NativeView.Window.Frame.GetMinY(), (nfloat)Page.MacroModeWidth, (nfloat)Page.PillBodyHeight) : new CGRect(NativeView.Window.Frame.GetMinX(), NativeView.Window.Frame.GetMaxY() - (nfloat)Page.PillBodyHeight, (nfloat)Page.MacroModeWidth, (nfloat)Page.PillBodyHeight);

		void HandleElementChanged(object source, VisualElementChangedEventArgs args)
		{
			// The handler is attached only when there was no previous element, so a later element
			// swap does not attach another one.
			if (args.OldElement is null)
			{
				Element.PropertyChanged += (sender, e) =>
				{
					if (e.PropertyName == "Window")
					{
						// The window is resized first, so the tracking checks below see its new
						// frame.
						ResizeViewForContent();
						if (!HasTrackingArea)
						{
							// The renderer is the tracking owner, so mouse entered and exited
							// events for the view's frame are sent to it.
							CurrentTrackingArea = new NSTrackingArea(NativeView.Frame, NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited, this, null);
							NativeView.AddTrackingArea(CurrentTrackingArea);
							HasTrackingArea = true;
						}
						else if((int)NativeView.Window.Frame.Height != CurrentTrackingArea.Rect.Height ||
						        NativeView.Window.Frame.Width != CurrentTrackingArea.Rect.Width)
						{
							// The old area is removed before a new one is built at macro width and
							// full window height, so the two areas never stack.
							NativeView.RemoveTrackingArea(CurrentTrackingArea);
							var trackingRect = NativeView.Frame;
							trackingRect.Width = (nfloat)Page.MacroModeWidth;
							trackingRect.Height = NativeView.Window.Frame.Height;
							CurrentTrackingArea = new NSTrackingArea(trackingRect, NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited, this, null);
							NativeView.AddTrackingArea(CurrentTrackingArea);
							NativeView.UpdateTrackingAreas();
						}
					}
					if (e.PropertyName == "ResizeWindowForMicro")
					{
						if (Page.TrayIsAbove)
						{
							if (Page.NearLeft)
							{
								// The left-side case keeps the pill's origin and only narrows the
								// window.
								NativeView.Window.SetFrame(new CGRect(PillRect.X, PillRect.Y, (nfloat)Page.MicroModeWidth, (nfloat)Page.PillWindowHeightWithNoTray), true, true);
								IsMicro = true;
							}
							else if (Page.NearRight)
							{
								// Right alignment uses the screen's right edge: a screen max X of
								// 1440 with MicroModeWidth 60 puts the window at x 1380.
								NativeView.Window.SetFrame(new CGRect(NativeView.Window.Screen.Frame.GetMaxX() - (nfloat)Page.MicroModeWidth,
								                                    PillRect.Y,
								                                    (nfloat)Page.MicroModeWidth,
								                                    (nfloat)Page.PillWindowHeightWithNoTray), true, true);
								IsMicro = true;
							}
						}
						else
						{
							if (Page.NearLeft)
							{
								// With the tray below, the y origin is 10 points under the pill's
								// own y.
								NativeView.Window.SetFrame(new CGRect(PillRect.X, PillRect.Y - 10, (nfloat)Page.MicroModeWidth, (nfloat)Page.PillWindowHeightWithNoTray), true, true);
								IsMicro = true;
							}
							else if (Page.NearRight)
							{
								NativeView.Window.SetFrame(new CGRect(NativeView.Window.Screen.Frame.GetMaxX() - (nfloat)Page.MicroModeWidth,
								                                    PillRect.Y - 10,
								                                    (nfloat)Page.MicroModeWidth,
								                                    (nfloat)Page.PillWindowHeightWithNoTray), true, true);
								IsMicro = true;
							}
						}
					}
					if (e.PropertyName == "ResizeWindowForMacro")
					{
						if (Page.TrayIsAbove)
						{
							if (Page.NearLeft)
							{
								NativeView.Window.SetFrame(new CGRect(PillRect.X, PillRect.Y, (nfloat)Page.MacroModeWidth, (nfloat)Page.PillWindowHeightWithNoTray), true, true);
								IsMicro = false;
							}
							else if (Page.NearRight)
							{
								// Macro width is anchored to the window's current right edge: max
								// X 1440 with MacroModeWidth 300 gives x 1140.
								NativeView.Window.SetFrame(new CGRect(NativeView.Window.Frame.GetMaxX() - (nfloat)Page.MacroModeWidth,
								                                    PillRect.Y,
								                                    (nfloat)Page.MacroModeWidth,
								                                    (nfloat)Page.PillWindowHeightWithNoTray), true, true);
								IsMicro = false;
							}
						}
						else
						{
							if (Page.NearLeft)
							{
								NativeView.Window.SetFrame(new CGRect(PillRect.X, PillRect.Y - 10, (nfloat)Page.MacroModeWidth, (nfloat)Page.PillWindowHeightWithNoTray), true, true);
								IsMicro = false;
							}
							else if (Page.NearRight)
							{
								NativeView.Window.SetFrame(new CGRect(NativeView.Window.Frame.GetMaxX() - (nfloat)Page.MacroModeWidth,
								                                    PillRect.Y - 10,
								                                    (nfloat)Page.MacroModeWidth,
								                                    (nfloat)Page.PillWindowHeightWithNoTray), true, true);
								IsMicro = false;
							}
						}
					}
				};
			}
		}

		void ResizeViewForContent()
		{
			// All frame changes are marshalled through UiThreadUtil.Invoke.
			UiThreadUtil.Invoke(() =>
			{
				if (Page.TrayIsOpen)
				{
					if (Page.TrayIsAbove)
					{
						// With the tray above, the bottom-left corner stays fixed and the window
						// grows upward to the tray height.
						NativeView.Window.SetFrame(new CGRect(PillRect.X,
						                                    PillRect.Y,
						                                    NativeView.Frame.Width,
						                                    (nfloat)Page.PillWindowHeightWithTray), true);
					}
					else
					{
						// With the tray below, y is chosen so the pill's top edge stays put: pill
						// Y 550, height 50 and tray height 400 give y 200, and the window top
						// stays at 600.
						NativeView.Window.SetFrame(new CGRect(PillRect.X, 
						                                    PillRect.Y - (nfloat)Page.PillWindowHeightWithTray + PillRect.Height, 
						                                    NativeView.Frame.Width, 
						                                    (nfloat)Page.PillWindowHeightWithTray), true);
					}
				}
				else
				{
					if (Page.TrayIsAbove)
					{
						// IsMicro stays set until the page resizes for macro width, as in the
						// tray-below branch.
						if (IsMicro)
						{
							// With the tray closed and above, the window keeps its current origin
							// and only its width and height change.
							NativeView.Window.SetFrame(new CGRect(NativeView.Window.Frame.X,
							                                    NativeView.Window.Frame.Y,
							                                    (nfloat)Page.MicroModeWidth,
							                                    (nfloat)Page.PillWindowHeightWithNoTray), true);
						}
						else
						{
							NativeView.Window.SetFrame(new CGRect(NativeView.Window.Frame.X,
							                                    NativeView.Window.Frame.Y,
							                                    PillRect.Width,
							                                    (nfloat)Page.PillWindowHeightWithNoTray), true);
						}
					}
					else
					{
						if (IsMicro)
						{
							// With the tray below, the closed window is placed 10 points under the
							// pill's y, the same offset the resize handlers use.
							NativeView.Window.SetFrame(new CGRect(PillRect.X,
							                                    PillRect.Y - (nfloat)10,
							                                    (nfloat)Page.MicroModeWidth,
							                                    (nfloat)Page.PillWindowHeightWithNoTray), true);
						}
						else
						{
							NativeView.Window.SetFrame(new CGRect(PillRect.X,
							                                    PillRect.Y - (nfloat)10,
							                                    PillRect.Width,
							                                    (nfloat)Page.PillWindowHeightWithNoTray), true);
						}
					}
				}
			});
		}
	}
}
