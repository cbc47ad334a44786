/*
 * Keeps a small floating window pinned above normal windows on every Space, saves and restores its
 * position per user, and reports pointer and focus changes through events. The constructor places
 * the window and subscribes to account-setting updates, and each update re-runs
 * LoadLastKnownPosition. That method converts a saved top-left offset into Cocoa's bottom-left
 * coordinates and checks that it fits on the main screen. It then moves the window there or to a
 * default corner, raises ApplicationDidFinishLaunching with the new frame and screen, clears any
 * indicator and raises MouseLeave. The Display methods share one indicator window, creating or
 * resizing it, and the Snap methods and RemoveIndicator close it.
 */
using ApplicationControl.Core;
using AppKit;
using AVFoundation;
using Autofac;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using SelsaLia.Contracts.UI;
using SelsaLia.Core;
using SelsaLia.Core.Extensions;
using SelsaLia.Core.WelreVan;
using SelsaLia.Core.Settings;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.macOS.Lib;
using static SelsaLia.macOS.Lib.ActiveApplicationMonitor;
using log4net;
using SkiaSharp;
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace SelsaLia.macOS.UI
{
    public class PillWindow : TrackableWindow, INativeWindow
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public event EventHandler MouseEnter;
        public event EventHandler MouseLeave;
        public event EventHandler<WindowMovedEventArgs> ApplicationDidFinishLaunching;
        public event EventHandler WindowLoseFocus;
        public event EventHandler<WindowMovedEventArgs> FrameChanged;
        /// <summary>
        /// A new WindowFrame is built on each read, in Cocoa coordinates whose origin is the
        /// screen's lower-left corner, so Top holds the lower edge's Y and Bottom holds Y plus
        /// Height.
        /// </summary>
        public WindowFrame WindowFrame => new WindowFrame
        {
            Left = (float)Frame.Left,
            Top = (float)Frame.Top,
            Right = (float)Frame.Right,
            Bottom = (float)Frame.Bottom,
            Width = (float)Frame.Width,
            Height = (float)Frame.Height
        };
        public WindowFrame ScreenFrame => new WindowFrame
        {
            Left = (float)Screen.Frame.Left,
            Top = (float)Screen.Frame.Top,
            Right = (float)Screen.Frame.Right,
            Bottom = (float)Screen.Frame.Bottom,
            Width = (float)Screen.Frame.Width,
            Height = (float)Screen.Frame.Height
        };
        public WindowFrame VisibleScreenFrame => new WindowFrame
        {
            Left = (float)Screen.VisibleFrame.Left,
            Top = (float)Screen.VisibleFrame.Top,
            Right = (float)Screen.VisibleFrame.Right,
            Bottom = (float)Screen.VisibleFrame.Bottom,
            Width = (float)Screen.VisibleFrame.Width,
            Height = (float)Screen.VisibleFrame.Height
        };
        public bool IsActiveApplication => ActiveApplicationMonitor.IsActiveApplication;

        /// <summary>
        /// Set when an exit event arrives while the pointer is still within the window's bounds;
        /// the next enter event is then swallowed, so listeners see neither a leave nor an enter.
        /// </summary>
        private bool _mouseExitedIgnored;

        private nint TrackingRectId { get; set; }
        /// <summary>
        /// Holds at most one indicator window; it is null when none is shown, and DisplayIndicator
        /// resizes it rather than opening a second one.
        /// </summary>
        private NSWindow IndicatorWindow { get; set; }
        private CGPoint InitialMouseLocation { get; set; }

        public override bool CanBecomeKeyWindow => true;
        /// <summary>
        /// When false, MouseEntered and MouseExited do nothing at all, not even the base calls.
        /// </summary>
        private bool CanToggle { get; set; } = true;
        private UserSessionDetails UserSessionDetails { get; }
        private UserSettingsMonitor SettingsMonitor { get; }

        public PillWindow(UserSessionDetails userSessionDetails, UserSettingsMonitor userSettingsMonitor)
        {
            UserSessionDetails = userSessionDetails;
            SettingsMonitor = userSettingsMonitor;

            // Every account-settings update reloads the saved position with animation, so a change
            // of user or user type can move the window.
            UserSessionDetails.AccountSettingsUpdated += OnAccountSettingsUpdated;

            StyleMask = NSWindowStyle.Miniaturizable;
            BackingType = NSBackingStore.Buffered;
            Title = "SelsaLia";
            TitleVisibility = NSWindowTitleVisibility.Hidden;
            BackgroundColor = NSColor.Clear;
            IsOpaque = true;
            // Floating level keeps the window above normal windows, and CanJoinAllSpaces shows it
            // on every Space.
            Level = NSWindowLevel.Floating;
            CollectionBehavior = NSWindowCollectionBehavior.CanJoinAllSpaces;

            var screenFrame = NSScreen.MainScreen.Frame;
            // Starts 400 points left of the main screen's right edge and 400 up from its bottom,
            // at 210x54; on a 1440-wide screen the origin is (1040, 400).
            var rect = new CGRect(screenFrame.GetMaxX() - 400, screenFrame.GetMinY() + 400, 210, 54);
            SetFrame(rect, true);
            HasShadow = false;
        }

        /// <summary>
        /// Only raises ApplicationDidFinishLaunching; both move paths call it after the frame has
        /// changed.
        /// </summary>
        public void RenderInitialBackground(WindowMovedEventArgs args)
        {
            ApplicationDidFinishLaunching?.Invoke(this, args);
        }
        /// <summary>
        /// Stores the offset from the top of the main screen to the window's top edge. Example:
        /// screen height 900, frame Y 400, height 54 gives Bottom 454 and a saved top of 446.
        /// </summary>
        public void SavePositionInfo()
        {
            var windowTop = NSScreen.MainScreen.Frame.Height - Frame.Bottom;
            var data = new Point((int)Frame.Left, (int)windowTop);
            var username = UserSessionDetails.LoginName;
            _log.Info($"Pill Position Being Saved: {data}");
            // Every save records the style as "round", so a later load reads wasSquare as false.
            MachineUserSettings.Set(MachineUserSettingsKeys.PillPreviousStyle, "round");
            MachineUserSettings.Set(MachineUserSettingsKeys.PillFloatingLocation, data);
            // The shared key is always written, and the per-user key only when there is a login
            // name, so users without their own entry fall back to the last shared position.
            if (!string.IsNullOrWhiteSpace(username))
            {
                MachineUserSettings.Set(username + "_" + MachineUserSettingsKeys.PillFloatingLocation, data);
            }
        }
        public void LoadLastKnownPosition(bool animate)
        {
            UiThreadUtil.BeginInvokeIfRequired(() =>
            {
                var username = UserSessionDetails.LoginName;
                var settings = SettingsMonitor.GetSettings();
                // useGlobal needs a non-null login name, loaded settings and a UserType value of
                // "global". It is only passed through to MachineUserSettings.Get.
                var useGlobal = username != null && 
                                settings != null && 
                                settings[FdSetting.UserType].Value as string == "global";
                // This far off-screen value stays in place when nothing was saved. It then
                // converts to a Y near -24000, fails IsLocationOnScreen and leads to
                // MoveToDefaultLocation.
                var startLocation = new Point(-24000, -24000);
                // The per-user entry wins when it exists. The existence check passes false rather
                // than useGlobal.
                if (!string.IsNullOrWhiteSpace(username) &&
                    MachineUserSettings.Contains(username + "_" + MachineUserSettingsKeys.PillFloatingLocation, false))
                {
                    startLocation = MachineUserSettings.Get(username + "_" + MachineUserSettingsKeys.PillFloatingLocation, startLocation, useGlobal);
                }
                else
                {
                    startLocation = MachineUserSettings.Get(MachineUserSettingsKeys.PillFloatingLocation, startLocation, useGlobal);

                }
                var wasSquare = MachineUserSettings.Get(MachineUserSettingsKeys.PillPreviousStyle, "round", useGlobal) == "square";
                _log.Info($"Found start location: {startLocation}");
                // Inverts SavePositionInfo's conversion. With screen height 900, saved top 446 and
                // height 54, Y is 900 - 446 - 54 = 400, the original origin. Math.Abs treats a
                // negative saved Y as its magnitude.
                var macStartPosition = new Point(
                    startLocation.X,
                    (int)(Screen.Frame.Height - Math.Abs(startLocation.Y) - Frame.Height));

                var isValidStart = IsLocationOnScreen(macStartPosition, wasSquare);

                // The move decision runs off the UI thread, and every frame change goes back
                // through BeginInvoke. The equality test reads a copy of Frame taken on the UI thread.
                var currentFrame = Frame;
                Task.Run(() =>
                {
                    // CGRect.Top is the origin Y, so this compares like with like. When they
                    // match, no event fires and the indicator and MouseLeave are left as they are.
                    if (macStartPosition.X == currentFrame.Left && macStartPosition.Y == currentFrame.Top)
                    {
                        _log.Info("Pill is already in the saved position");
                        return;
                    }
                    if (isValidStart)
                    {
                        UiThreadUtil.BeginInvoke(() =>
                        {
                            // Keeps the current size and animates only when the caller asked for
                            // it.
                            SetFrame(new CGRect(macStartPosition.X, macStartPosition.Y, Frame.Width, Frame.Height), true, animate);

                            // Listeners receive the new window frame and the full screen frame
                            // after the move is applied.
                            this.RenderInitialBackground(new WindowMovedEventArgs
                            {
                                WindowPosition = new WindowFrame
                                {
                                    X = Frame.X,
                                    Y = Frame.Y,
                                    Left = Frame.Left,
                                    Top = Frame.Top,
                                    Right = Frame.Right,
                                    Bottom = Frame.Bottom,
                                    Height = Frame.Height,
                                    Width = Frame.Width
                                },
                                ScreenDimensions = new WindowFrame
                                {
                                    X = Screen.Frame.X,
                                    Y = Screen.Frame.Y,
                                    Left = Screen.Frame.Left,
                                    Top = Screen.Frame.Top,
                                    Right = Screen.Frame.Right,
                                    Bottom = Screen.Frame.Bottom,
                                    Height = Screen.Frame.Height,
                                    Width = Screen.Frame.Width
                                }
                            });
                            // Clears any edge indicator and raises MouseLeave, the same closing
                            // steps as MoveToDefaultLocation.
                            this.RemoveIndicator();
                            this.MouseLeave?.Invoke(this, EventArgs.Empty);
                        });
                    }
                    else
                    {
                        this.MoveToDefaultLocation();
                    }
                });
            });
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (CanToggle)
            {
                base.MouseEntered(theEvent);
                // An enter that follows a swallowed exit is dropped as well and the flag is reset,
                // so the pair is invisible to listeners.
                if (_mouseExitedIgnored)
                {
                    _mouseExitedIgnored = false;
                    return;
                }
                MouseEnter?.Invoke(this, null);
            }
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (CanToggle)
            {
                base.MouseExited(theEvent);
                // LocationInWindow is measured from the window's lower-left corner. For a 210x54
                // window, an exit reported at (100, 20) counts as still inside and is ignored.
                var x = theEvent.LocationInWindow.X;
                var y = theEvent.LocationInWindow.Y;
                if (x >= 0 && x < WindowFrame.Width && y >= 0 && y < WindowFrame.Height)
                {
                    _mouseExitedIgnored = true;
                    return;
                }
                MouseLeave?.Invoke(this, null);
            }
        }

        public override void ResignKeyWindow()
        {
            base.ResignKeyWindow();
            // Listeners hear of focus loss only after AppKit has finished resigning key status.
            WindowLoseFocus?.Invoke(this, null);
        }

        public void QuitApplication()
        {
            // Resolves the window manager from the container on each call and terminates only if
            // CloseAll returns true, so a refused close leaves the app running.
            var canClose = AppContainer.Container.Resolve<IWindowManager>().CloseAll();
            if (canClose)
                NSApplication.SharedApplication.Terminate(this);
        }
        public void Minimize()
        {
            this.Miniaturize(this);
        }
        public void AdjustAboveDock()
        {
            // VisibleFrame leaves out the Dock and menu bar, so the window's lower edge sits on
            // the bottom of the usable area while its X is kept.
            SetFrame(new CGRect(Frame.X, Screen.VisibleFrame.Y, Frame.Width, Frame.Height), true);
        }
        public void SnapLeft()
        {
            // Each Snap method sets the window flush against one edge of its screen's full frame,
            // keeps the other axis, then closes the indicator.
            SetFrame(new CGRect(Screen.Frame.GetMinX(), Frame.Y, Frame.Width, Frame.Height), true);
            RemoveIndicator();
        }
        public void SnapTop()
        {
            // With a bottom-left origin, the top edge needs MaxY minus the window height.
            SetFrame(new CGRect(Frame.X, Screen.Frame.GetMaxY() - Frame.Height, Frame.Width, Frame.Height), true);
            RemoveIndicator();
        }
        public void SnapRight()
        {
            SetFrame(new CGRect(Screen.Frame.GetMaxX() - Frame.Width, Frame.Y, Frame.Width, Frame.Height), true);
            RemoveIndicator();
        }
        public void SnapBottom()
        {
            SetFrame(new CGRect(Frame.X, Screen.Frame.GetMinY(), Frame.Width, Frame.Height), true);
            RemoveIndicator();
        }

        /// <summary>
        /// Does nothing when no indicator is shown. Clearing the field makes the next Display call
        /// create a fresh window.
        /// </summary>
        public void RemoveIndicator()
        {
            IndicatorWindow?.Close();
            IndicatorWindow = null;
        }
        /// <summary>
        /// Edge indicators are 40-point strips spanning a whole screen side, and corner indicators
        /// are 120-point squares. Top positions subtract from MaxY because Y grows upward.
        /// </summary>
        public void DisplayTopIndicator()
        {
            DisplayIndicator(new CGRect(Screen.Frame.GetMinX(), Screen.Frame.GetMaxY() - 40, Screen.Frame.Width, 40));
        }
        public void DisplayRightIndicator()
        {
            DisplayIndicator(new CGRect(Screen.Frame.GetMaxX() - 40, Screen.Frame.GetMinY(), 40, Screen.Frame.Height));
        }
        public void DisplayTopRightIndicator()
        {
            DisplayIndicator(new CGRect(Screen.Frame.GetMaxX() - 120, Screen.Frame.GetMaxY() - 120, 120, 120));
        }
        public void DisplayBottomIndicator()
        {
            DisplayIndicator(new CGRect(Screen.Frame.GetMinX(), Screen.Frame.GetMinY(), Screen.Frame.Width, 40));
        }
        public void DisplayBottomRightIndicator()
        {
            DisplayIndicator(new CGRect(Screen.Frame.GetMaxX() - 120, Screen.Frame.GetMinY(), 120, 120));
        }
        public void DisplayLeftIndicator()
        {
            DisplayIndicator(new CGRect(Screen.Frame.GetMinX(), Screen.Frame.GetMinY(), 40, Screen.Frame.Height));
        }
        public void DisplayBottomLeftIndicator()
        {
            DisplayIndicator(new CGRect(Screen.Frame.GetMinX(), Screen.Frame.GetMinY(), 120, 120));
        }
        public void DisplayTopLeftIndicator()
        {
            DisplayIndicator(new CGRect(Screen.Frame.GetMinX(), Screen.Frame.GetMaxY() - 120, 120, 120));
        }

        public void SetToggleable(bool flag)
        {
            CanToggle = flag;
        }

        /// <summary>
        /// A second Display call before RemoveIndicator only moves and resizes the existing
        /// indicator.
        /// </summary>
        private void DisplayIndicator(CGRect windowBounds)
        {
            if (IndicatorWindow != null)
            {
                IndicatorWindow.SetFrame(windowBounds, true);
                return;
            }

            IndicatorWindow = new NSWindow(windowBounds, NSWindowStyle.Borderless, NSBackingStore.Buffered, false)
            {
                Title = "SelsaLia",
                TitleVisibility = NSWindowTitleVisibility.Hidden,
                BackgroundColor = NSColor.Clear,
                IsOpaque = false
            };
            NSWindowController windowController = new NSWindowController(IndicatorWindow);

            // Opacity pulses from 0.1 to 0.5 over one second and back, repeating int.MaxValue
            // times.
            CABasicAnimation basicAnimation = new CABasicAnimation
            {
                From = new NSNumber(0.1),
                To = new NSNumber(0.5),
                Duration = 1,
                AutoReverses = true,
                KeyPath = "opacity",
                RepeatCount = int.MaxValue
            };

            IndicatorWindow.ContentView.WantsLayer = true;
            // The window is layer-backed with a solid blue layer sized to the content view at
            // creation time.
            IndicatorWindow.ContentView.Layer = new CALayer()
            {
                BackgroundColor = NSColor.FromRgba(30, 144, 255, 255).CGColor,
                Frame = IndicatorWindow.ContentView.Frame
            };
            IndicatorWindow.ContentView.Layer.AddAnimation(basicAnimation, "opacity");

            windowController.ShowWindow(this);
            // Ordered directly below this window's number so the indicator never covers it.
            IndicatorWindow.OrderWindow(NSWindowOrderingMode.Below, WindowNumber);
        }

        /// <summary>
        /// True only when the whole window rect at that origin fits inside the main screen's frame.
        /// On a 1440x900 screen, X 1300 with width 210 reaches 1510 and fails.
        /// </summary>
        private bool IsLocationOnScreen(Point point, bool wasSquare)
        {
            var frame = NSScreen.MainScreen.Frame;
            return frame.Contains(new CGRect(point.X, point.Y, Frame.Width, Frame.Height));
        }

        private void MoveToDefaultLocation()
        {
            UiThreadUtil.BeginInvoke(() =>
            {
                var defaultScreen = Screen.Frame;
                // Puts a 210x54 window flush with the right edge of its current screen and 54
                // points above the bottom, without animation; on a 1440-wide screen the origin is
                // (1230, 54).
                SetFrame(new CGRect(defaultScreen.GetMaxX() - 210, defaultScreen.GetMinY() + 54, 210, 54), true, false);
                this.RenderInitialBackground(new WindowMovedEventArgs
                {
                    WindowPosition = new WindowFrame
                    {
                        X = Frame.X,
                        Y = Frame.Y,
                        Left = Frame.Left,
                        Top = Frame.Top,
                        Right = Frame.Right,
                        Bottom = Frame.Bottom,
                        Height = Frame.Height,
                        Width = Frame.Width
                    },
                    ScreenDimensions = new WindowFrame
                    {
                        X = Screen.Frame.X,
                        Y = Screen.Frame.Y,
                        Left = Screen.Frame.Left,
                        Top = Screen.Frame.Top,
                        Right = Screen.Frame.Right,
                        Bottom = Screen.Frame.Bottom,
                        Height = Screen.Frame.Height,
                        Width = Screen.Frame.Width
                    }
                });
                this.RemoveIndicator();
                MouseLeave?.Invoke(this, EventArgs.Empty);
            });
        }

        private void OnAccountSettingsUpdated(object sender, EventArgs args)
        {
            // Animates so that a position change caused by new account settings is visible.
            LoadLastKnownPosition(true);
        }

        void INativeWindow.Close()
        {
            // The explicit interface member forwards to NSWindow's Close.
            base.Close();
        }
    }
}
