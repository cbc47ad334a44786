/*
 * Lets the user pick a point on screen. Start shows a translucent overlay over the window under
 * the pointer, or over the visible frame of the pointer's screen when no window matches, plus a
 * small window hosting the given page. It then follows the pointer through local and global
 * mouse-move monitors. Each move runs ShowOverlay and then ShowOverlayWindow, which refits the
 * overlay and writes the pointer's position inside it, the window title and the origin-relative
 * coordinates into the page. Key-down monitors feed CaptureResult, where one key cancels and the
 * spacebar confirms; either one closes both windows, removes the four monitors and raises
 * CoordinatesCaptured.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using AppKit;
using ApplicationControl.Core;
using ApplicationInterfaceLib.Core.Macros;
using CoreGraphics;
using CoreVideo;
using Foundation;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.Pages.MacroEditor;
using log4net;
using ObjCRuntime;
using Xamarin.Forms;
using CGPoint = CoreGraphics.CGPoint;
using CGRect = CoreGraphics.CGRect;
using CGSize = CoreGraphics.CGSize;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using XamPoint = Xamarin.Forms.Point;
using XamSize = Xamarin.Forms.Size;
using Xamarin.Forms.Platform.MacOS;
using System.Linq;

namespace SelsaLia.macOS.UI.Controls
{
    public class MouseCapture : IMouseCapture
    {
        private ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Translucent light-blue overlay covering the bounds being measured; created on first use
        /// by ShowOverlayWindow and reused until CaptureResult closes and nulls it.
        /// </summary>
        private NSWindow _nsWindow;
        /// <summary>
        /// Borderless window hosting the page's view next to the pointer; it has the same lifetime
        /// as _nsWindow.
        /// </summary>
        private NSWindow _coordsWindow;

        /// <summary>
        /// Handles returned by the NSEvent monitor calls in Start, kept so Cleanup can remove each
        /// one.
        /// </summary>
        private NSObject
            _localMonitorForMouse,
            _globalMonitorForMouse,
            _localMonitorForKeyDown,
            _globalMonitorForKeyDown;

        /// <summary>
        /// Set by Start and read on every move; ShowOverlayWindow writes the measured values into
        /// the page.
        /// </summary>
        private CoordinatesWindowPage _page;
        private CoordinatesOrigin _origin;

        /// <summary>
        /// Native call returning an array of per-window info dictionaries; ShowOverlay takes
        /// ownership of the returned reference.
        /// </summary>
        [DllImport("/System/Library/Frameworks/QuartzCore.framework/QuartzCore",
            EntryPoint = "CGWindowListCopyWindowInfo")]
        private static extern IntPtr CGWindowListCopyWindowInfo(
            UInt32 option, // SEE HEADER: CGWindowListOption 
            uint relativeToWindow);

        /// <summary>
        /// Divisors for the reported coordinates; both are 1, so the values pass through unchanged.
        /// </summary>
        internal static float systemDpiX => 1;
        internal static float systemDpiY => 1;

        /// <summary>
        /// Raised once per capture, with null on cancel and with the filled page on confirm.
        /// </summary>
        public event EventHandler<CoordinatesWindowPage> CoordinatesCaptured;

        /// <summary>
        /// Must run before any monitor fires, because the handlers read _page and _origin. The
        /// first overlay is drawn from the current event before the monitors exist, so it appears
        /// before the mouse moves.
        /// </summary>
        public void Start(CoordinatesWindowPage page, CoordinatesOrigin origin)
        {          
            UiThreadUtil.Invoke(() =>
            {
                _page = page;
                _origin = origin;
                var currentEvent = NSApplication.SharedApplication.CurrentEvent;
                ShowOverlay(currentEvent.WindowNumber, currentEvent.LocationInWindow, NSEvent.CurrentMouseLocation);

                 // The local monitor sees moves over this app's windows and must return the event
                 // so dispatch continues; the global one sees moves over other apps and cannot
                 // alter them.
                 _localMonitorForMouse = NSEvent.AddLocalMonitorForEventsMatchingMask(
                     NSEventMask.MouseMoved,
                     (NSEvent theEvent) =>
                     {
                         ShowOverlay(theEvent.WindowNumber, theEvent.LocationInWindow,
                             NSEvent.CurrentMouseLocation);
                         return theEvent;
                     });

                 _globalMonitorForMouse = NSEvent.AddGlobalMonitorForEventsMatchingMask(
                     NSEventMask.MouseMoved,
                     (NSEvent theEvent) =>
                     {
                         ShowOverlay(theEvent.WindowNumber, theEvent.LocationInWindow,
                             NSEvent.CurrentMouseLocation);
                     }
                 );

                 // CaptureResult's return value decides whether a key meant for this app is
                 // delivered (unhandled keys) or swallowed (null for the two handled keys); the
                 // global wrapper discards it.
                 _localMonitorForKeyDown = NSEvent.AddLocalMonitorForEventsMatchingMask(
                NSEventMask.KeyDown,
                CaptureResult);

                _globalMonitorForKeyDown = NSEvent.AddGlobalMonitorForEventsMatchingMask(
               NSEventMask.KeyDown,
               (NSEvent theEvent) =>
               {
                   CaptureResult(theEvent);
               }
            );
          });
        }

        /// <summary>
        /// Restores the arrow cursor on every key press, even one that ends nothing; ShowOverlay
        /// sets the crosshair again on the next move.
        /// </summary>
        private NSEvent CaptureResult(NSEvent theEvent)
        {
            NSCursor.ArrowCursor.Set();

            // Key code 53 cancels. The windows are closed and nulled so a later Start builds fresh
            // ones, then the monitors are removed and listeners get a null page.
            if (theEvent.KeyCode == 53)
            {
                _nsWindow?.Close();
                _nsWindow = null;
                _coordsWindow?.Close();
                _coordsWindow = null;
                Cleanup();
                CoordinatesCaptured?.Invoke(this, null);
                return null;
            }

            //spacebar
            if (theEvent.KeyCode == 49)
            {
                // Confirming does the same teardown but hands listeners the page holding the last
                // values written by ShowOverlayWindow.
                _nsWindow?.Close();
                _nsWindow = null;
                _coordsWindow?.Close();
                _coordsWindow = null;
                Cleanup();
                CoordinatesCaptured?.Invoke(this, _page);
                return null;
            }

            return theEvent;
        }

        /// <summary>
        /// Removes the four monitors. An exception from any removal is rethrown to the outer block,
        /// which logs it, so Cleanup does not throw into the key handler.
        /// </summary>
        private void Cleanup()
        {
            try
            {        
            try
            {
                NSEvent.RemoveMonitor(_localMonitorForMouse);
            }
            catch (Exception e)
            {
                throw e;
            }

            try
            {
                NSEvent.RemoveMonitor(_globalMonitorForMouse);
            }
                    catch (Exception e)
                    {
                        throw e;
                    }

            try
            {
                NSEvent.RemoveMonitor(_localMonitorForKeyDown);
            }
                    catch (Exception e)
                    {
                        throw e;
                    }

            try
            {
                NSEvent.RemoveMonitor(_globalMonitorForKeyDown);
            }
                    catch (Exception e)
                    {
                        throw e;
                    }
           }
            catch (Exception e)
            {
            _log.Error("Cleanup exception on mouse capture", e);
            }
            

        }

        /// <summary>
        /// Finds the target area for one pointer position. The mouse location counts Y from the
        /// bottom while window-list bounds count it from the top, so the pointer's Y is flipped
        /// against the first screen's height: on a first screen 900 high, Y=100 becomes 800.
        /// </summary>
        private void ShowOverlay(nint windowNumber, CGPoint point, CGPoint currentMouseLocation)
        {
            NSCursor.CrosshairCursor.Set();
            _log.Info("------------ Show Overlay Start ------------------");

            // Each entry is one window's info dictionary; the options value goes to the native
            // call as it stands.
            var arr = Runtime.GetNSObject<NSArray>(CGWindowListCopyWindowInfo(1, 1), true);

            var showOverlayWindow = false;
            for (nuint idx = 0; idx <= (arr.Count - 1); idx++)
            {
                var dict = arr.GetItem<NSDictionary>(idx);
                _log.Info(dict.ToString());

                // Only layer-0 windows are tested, so windows on other layers, including the
                // status-level overlay windows, are passed over.
                if (dict["kCGWindowLayer"] == NSNumber.FromNInt(0))
                {
                    var boundsInfo = dict["kCGWindowBounds"] as NSDictionary;
                    float x = ((NSNumber) boundsInfo["X"]).FloatValue;
                    float y = ((NSNumber) boundsInfo["Y"]).FloatValue;
                    float width = ((NSNumber) boundsInfo["Width"]).FloatValue;
                    float height = ((NSNumber) boundsInfo["Height"]).FloatValue;

                    var windowBounds = new CGRect(x, y, width, height);
                    // The first listed window containing the flipped pointer wins, and its bounds
                    // and name go to ShowOverlayWindow.
                    if (windowBounds.Contains(new CGPoint(currentMouseLocation.X,
                            NSScreen.Screens.First().Frame.GetMaxY() - currentMouseLocation.Y)))
                    {
                        _log.Info("Found Window");
                        ShowOverlayWindow(point, currentMouseLocation, windowBounds, dict["kCGWindowName"]?.ToString(), true);
                        showOverlayWindow = true;
                        break;
                    }
                }
            }

            // With no match, the overlay covers the visible frame of the pointer's screen, which
            // already counts Y from the bottom, so app is false to skip the flip.
            if (!showOverlayWindow)
            {
                _log.Info("Overlay window");
                ShowOverlayWindow(point, currentMouseLocation, CurrentScreen.VisibleFrame, "", false);
            }

            _log.Info("------------ Show Overlay End ------------------");
        }

        /// <summary>
        /// locationInWindow serves only as scratch space; point is the pointer in screen
        /// coordinates. For window bounds (app true) Y is flipped to count from the bottom: on a
        /// first screen 900 high, a window at Y=100 that is 300 high ends at 400, so its Y becomes
        /// 500.
        /// </summary>
        private void ShowOverlayWindow(CGPoint locationInWindow, CGPoint point, CGRect bounds, string windowTitle,
            bool app = true)
        {
            if (app)
            {
                bounds.Y = NSScreen.Screens.First().Frame.GetMaxY() - (bounds.GetMaxY());
            }

            CGRect windowFrame = new CGRect(bounds.X, bounds.Y, bounds.Width, bounds.Height);

            // Built once per capture and reused across moves; after that only its frame changes.
            if (_nsWindow == null)
            {
                _nsWindow = new NSWindow();
                _nsWindow.StyleMask = NSWindowStyle.Borderless;
                _nsWindow.BackgroundColor = Color.LightBlue.ToNSColor();
                _nsWindow.IsOpaque = true;
                _nsWindow.AlphaValue = 0.4f;
                _nsWindow.ContentView = new NSView();
                _nsWindow.Level = NSWindowLevel.Status;

                var windoController = new NSWindowController(_nsWindow);
                windoController.ShowWindow(_nsWindow);
            }

            // Hosts the page's view; this first frame is replaced at the end of the method.
            if (_coordsWindow == null)
            {
                _coordsWindow = new NSWindow();
                _coordsWindow.StyleMask = NSWindowStyle.Borderless;
                _coordsWindow.IsOpaque = true;
                _coordsWindow.ContentViewController = _page.CreateViewController();
                _coordsWindow.SetFrame(
                    new CGRect((double) bounds.X, (double) bounds.Y, _page.WidthRequest, _page.HeightRequest), true);
                var windoController = new NSWindowController(_coordsWindow);
                windoController.ShowWindow(_coordsWindow);
            }

            _nsWindow.SetFrame(windowFrame, true);
            _nsWindow.ContentView.Frame = new CGRect(x: 0, y: 0, width: windowFrame.Width, height: windowFrame.Height);

            _log.Info("Point: " + point);
            _log.Info("Frame: " + windowFrame);

            // Pointer position inside the overlay, measured from its top-left: for frame
            // (500,500,400,300) and pointer (600,700), X is 100 and Y is 300 - 200 = 100.
            locationInWindow.X = point.X - windowFrame.X;
            locationInWindow.Y = point.Y - windowFrame.Y;

            locationInWindow.Y = bounds.Height - locationInWindow.Y;

            _page.ActualX = (double)(locationInWindow.X / systemDpiX);
            _page.ActualY = (double)(locationInWindow.Y / systemDpiY);
            _page.WindowTitle = windowTitle;

            _log.Info($"X: {_page.ActualX}, Y: {_page.ActualY}");
            _log.Info($"PtX: {point.X}, PtY: {point.Y}");

            // Converts the top-left based position to the chosen origin using the overlay size;
            // the doubles are truncated to int here.
            Point rel = ActionMouse.TranslateToRelativeCoords(_origin,
                new Size((int)bounds.Width, (int)bounds.Height), 
                new Point((int)_page.ActualX, (int)_page.ActualY));

            _page.OverlaySize = new Size((int)bounds.Width, (int)bounds.Height);
            _page.RelativeX = (rel.X / systemDpiX).ToString();
            _page.RelativeY = (rel.Y / systemDpiY).ToString();

            var currentMouseLocationPoint = NSEvent.CurrentMouseLocation;

            // Puts the coordinates window's top-right corner at the pointer, so it trails below
            // and to the left of the cursor.
            if (_coordsWindow != null)
            {
                _coordsWindow.SetFrame(
                    new CGRect((double) currentMouseLocationPoint.X - _page.WidthRequest,
                        (double) currentMouseLocationPoint.Y - _page.HeightRequest,
                        _page.WidthRequest, _page.HeightRequest), true);
            }
        }

        /// <summary>
        /// Screen whose frame contains the pointer, or the main screen when none does.
        /// </summary>
        private NSScreen CurrentScreen
        {
            get
            {
                CGPoint point = NSEvent.CurrentMouseLocation;
                NSScreen result = NSScreen.MainScreen;
                foreach (NSScreen current in NSScreen.Screens)
                {
                    if (current.Frame.Contains(point))
                    {
                        result = current;
                        break;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Adapter for callers using Xamarin types: size and point are truncated to int for
        /// ActionMouse, and the result is converted back.
        /// </summary>
        public XamPoint TranslateToRelativeCoords(CoordinatesOrigin origin, XamSize size, XamPoint point)
        {
            var p = ActionMouse.TranslateToRelativeCoords(origin, new Size((int)size.Width, (int)size.Height),
                new Point((int)point.X, (int)point.Y));
            return new XamPoint(p.X, p.Y);
        }
    }
}
