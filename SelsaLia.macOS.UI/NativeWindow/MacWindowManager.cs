/*
 * Hosts Xamarin.Forms pages in native AppKit windows, sheet panels and popovers, and acts on
 * windows found by title through an accessibility service. Every window it opens goes into one
 * static registry keyed by identifier string. The close, minimize, move, fade, content and query
 * methods look windows up there, so a window only answers them once it has been added.
 * ShowModalWindow and OpenModal register new windows, AddPillWindow registers the pill window, and
 * CloseWindow unregisters them. The nested window classes read the same registry, so key code 53
 * closes the page their window hosts, and several methods post their work to the main dispatch
 * queue and return before it runs.
 */
using AppKit;
using ApplicationControl.Core.Recording;
using Autofac;
using CoreFoundation;
using CoreGraphics;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Pages;
using SelsaLia.macOS.Lib;
using Foundation;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI.NativeWindow
{
    public class MacWindowManager : IWindowManager, DesktopDictation.DictationTarget.IWindow
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The pill window given at construction: centred windows are placed on its screen, and
        /// non-modal top-level windows are shown with it as the ShowWindow sender.
        /// </summary>
        private PillWindow _mainWindow;
        private readonly AccessibilityService _accessibilityService;

        /// <summary>
        /// Numeric state codes accepted by SetState; only 0, 3, 5, 6 and 9 lead to an action, and
        /// the rest are accepted without effect.
        /// </summary>
        private const int SHOW_WINDOW_HIDE = 0;
        private const int SHOW_WINDOW_NORMAL = 1;
        private const int SHOW_WINDOW_SHOW_MINIMIZED = 2;
        private const int SHOW_WINDOW_MAXIMIZE = 3;
        private const int SHOW_WINDOW_SHOW_NOACTIVATE = 4;
        private const int SHOW_WINDOW_SHOW = 5;
        private const int SHOW_WINDOW_MINIMIZE = 6;
        private const int SHOW_WINDOW_RESTORE = 9;

        /// <summary>
        /// Window that always accepts key status. While it is key, a local key-down monitor closes
        /// the page registered for this window's Identifier when key code 53 arrives. The monitor
        /// is added on DidBecomeKey and removed on DidResignKey, so it only acts while this window
        /// holds key status.
        /// </summary>
        private class KeyCapableWindow : ActiveApplicationMonitor.TrackableWindow
        {
            /// <summary>
            /// Token returned by AddLocalMonitorForEventsMatchingMask, kept so the same monitor can
            /// be removed when the window resigns key.
            /// </summary>
            private NSObject _escKeyMonitor;

            public override Boolean CanBecomeKeyWindow
            {
                get
                {
                    return true;
                }
            }

            public KeyCapableWindow() : base()
            {
                this.WeakDelegate = null;

                this.DidBecomeKey += (sender, e) =>
                {
                    _escKeyMonitor = NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown, (theEvent) =>
                    {
                        // Only key code 53 is acted on; the page is closed only if it implements
                        // IClosablePage, and a window whose Identifier is not registered does
                        // nothing.
                        if (theEvent.KeyCode == 53)
                        {
                            if (windowDictionary.ContainsKey(this.Identifier))
                            {
                                (windowDictionary[this.Identifier].Item2 as IClosablePage)?.Close();
                            }
                        }

                        // Returning the event rather than null lets it continue through normal
                        // dispatch, so the window's own key handling still receives it.
                        return theEvent;
                    });
                };

                this.DidResignKey += (sender, e) =>
                {
                    // Null until the window has become key at least once.
                    if (_escKeyMonitor != null)
                    {
                        NSEvent.RemoveMonitor(_escKeyMonitor);
                    }
                };

                this.WillBeginSheet += (sender, e) =>
                {
                    // While a sheet is attached, the window loses Resizable. CloseWindow adds it
                    // back when the sheet's window closes, but only if this window was registered
                    // with options whose Resizable is true.
                    StyleMask = StyleMask & ~NSWindowStyle.Resizable;
                };
            }

            /// <summary>
            /// Handle-based constructor; attaches the same three handlers as the parameterless one,
            /// so a window wrapped from an existing native handle behaves the same way.
            /// </summary>
            public KeyCapableWindow(IntPtr ptr) : base(ptr)
            {
                this.WeakDelegate = null;

                this.DidBecomeKey += (sender, e) =>
                {
                    _escKeyMonitor = NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown, (theEvent) =>
                    {
                        if (theEvent.KeyCode == 53)
                        {
                            if (windowDictionary.ContainsKey(this.Identifier))
                            {
                                (windowDictionary[this.Identifier].Item2 as IClosablePage)?.Close();
                            }
                        }

                        return theEvent;
                    });
                };

                this.DidResignKey += (sender, e) =>
                {
                    if (_escKeyMonitor != null)
                    {
                        NSEvent.RemoveMonitor(_escKeyMonitor);
                    }
                };

                this.WillBeginSheet += (sender, e) =>
                {
                    StyleMask = StyleMask & ~NSWindowStyle.Resizable;
                };
            }
        }

        /// <summary>
        /// Refuses key status, so DidBecomeKey does not fire for it, and the inherited key-code
        /// monitor is never installed; ShowModalWindow uses it when options.CanBeKey is false.
        /// </summary>
        private class KeyIncapableWindow : KeyCapableWindow
        {
            public override Boolean CanBecomeKeyWindow
            {
                get
                {
                    return false;
                }
            }

            public KeyIncapableWindow() : base() { }
        }

        /// <summary>
        /// NSPanel counterpart used for the sheets opened by OpenModal. It has the same key-code 53
        /// monitor but no WillBeginSheet handler.
        /// </summary>
        private class KeyCapablePanel : NSPanel
        {
            private NSObject _escKeyMonitor;

            public override Boolean CanBecomeKeyWindow
            {
                get
                {
                    return true;
                }
            }

            public KeyCapablePanel(IntPtr intPtr) : base(intPtr)
            {
                DidBecomeKey += (sender, e) =>
                {
                    _escKeyMonitor = NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown, (theEvent) =>
                    {
                        if (theEvent.KeyCode == 53)
                        {
                            if (windowDictionary.ContainsKey(this.Identifier))
                            {
                                (windowDictionary[this.Identifier].Item2 as IClosablePage)?.Close();
                            }
                        }

                        return theEvent;
                    });
                };

                DidResignKey += (sender, e) =>
                {
                    if (_escKeyMonitor != null)
                    {
                        NSEvent.RemoveMonitor(_escKeyMonitor);
                    }
                };
            }

            /// <summary>
            /// Constructor used by OpenModal; the content rectangle only supplies the size, since
            /// BeginSheet positions the sheet.
            /// </summary>
            public KeyCapablePanel(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation) : base(contentRect, aStyle, bufferingType, deferCreation)
            {
                this.WeakDelegate = null;
                DidBecomeKey += (sender, e) =>
                {
                    _escKeyMonitor = NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown, (theEvent) =>
                    {
                        if (theEvent.KeyCode == 53)
                        {
                            if (windowDictionary.ContainsKey(this.Identifier))
                            {
                                (windowDictionary[this.Identifier].Item2 as IClosablePage)?.Close();
                            }
                        }

                        return theEvent;
                    });
                };

                DidResignKey += (sender, e) =>
                {
                    if (_escKeyMonitor != null)
                    {
                        NSEvent.RemoveMonitor(_escKeyMonitor);
                    }
                };
            }
        }

        /// <summary>
        /// A non-null window that is not a PillWindow makes this cast throw InvalidCastException.
        /// </summary>
        public MacWindowManager(INativeWindow window, AccessibilityService accessibilityService)
        {
            _mainWindow = (PillWindow)window;
            _accessibilityService = accessibilityService;
        }

        /// <summary>
        /// Stops the application's current modal loop, which lets RunModalForWindow in
        /// ShowModalWindow return and unregister the window, then closes the modal window. Both
        /// calls are queued to the main queue, where AppKit work must run.
        /// </summary>
        public void CloseModalWindow()
        {
            DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                NSApplication.SharedApplication.StopModal();
                NSApplication.SharedApplication.ModalWindow?.Close();
            });
        }

        /// <summary>
        /// Closes a registered window on the main queue and ignores unknown identifiers. First the
        /// parent regains Resizable if its options allow it. Then every child window with a
        /// registered page is asked to close through IClosablePage, and finally the window closes
        /// and its entry is removed. Exceptions are logged as warnings, and the entry then stays in
        /// the registry.
        /// </summary>
        public void CloseWindow(string identifier)
        {
            DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                try
                {
                    // The null check must come first, because Dictionary.ContainsKey throws on a
                    // null key.
                    if (identifier != null && windowDictionary.ContainsKey(identifier))
                    {
                        NSWindow window = windowDictionary[identifier].Item1;

                        if (window.ParentWindow != null && window.ParentWindow.Identifier != null && windowDictionary.ContainsKey(window.ParentWindow.Identifier))
                        {
                            var resizable = windowDictionary[window.ParentWindow.Identifier].Item3?.Resizable;
                            // resizable is a bool? from the null-conditional access; a parent
                            // registered with null options, such as the pill window or a sheet
                            // panel, keeps its current style.
                            if (resizable != null && (bool)resizable)
                            {
                                window.ParentWindow.StyleMask = window.ParentWindow.StyleMask | NSWindowStyle.Resizable;
                            }
                        }

                        // ToList takes a snapshot, so the loop runs over the children attached at
                        // this moment, even if closing a page changes them.
                        window.ChildWindows.ToList().ForEach(childWindow =>
                        {
                            if (!string.IsNullOrEmpty(childWindow.Identifier) && windowDictionary.ContainsKey(childWindow.Identifier))
                            {
                                var page = windowDictionary[childWindow.Identifier].Item2 as IClosablePage;
                                page?.Close();
                            }
                        });

                        window.Close();
                        windowDictionary.Remove(identifier);
                    }
                }
                catch (Exception e)
                {
                    _log.Warn(e);
                }
            });
        }

        /// <summary>
        /// Runs synchronously on the calling thread, in registry enumeration order, over a snapshot
        /// of the registry. Pages implementing IFluencyFormLogoutBlocker are force-closed and do
        /// not affect the result, and pages without IClosablePage count as closed. Because
        /// &amp;&amp; short-circuits, after the first Close returning false no later closable page
        /// is asked. Example: A's Close returns false and B is closable, so B is skipped and the
        /// result is false; a blocker after A is still force-closed.
        /// </summary>
        public bool CloseAll()
        {
            bool closed = true;
            windowDictionary.ToList().ForEach(item =>
            {
                if (item.Value.Item2 is IFluencyFormLogoutBlocker)
                {
                    ((IFluencyFormLogoutBlocker)item.Value.Item2).ForceClose();
                }
                else {
                    closed = closed && (!(item.Value.Item2 is IClosablePage) || ((IClosablePage)item.Value.Item2).Close());
                }
            });

            return closed;
        }

        /// <summary>
        /// The lookup happens inside the queued block, so a window unregistered before the block
        /// runs is skipped.
        /// </summary>
        public void MinimizeWindow(string identifier)
        {
            DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                if (windowDictionary.ContainsKey(identifier))
                {
                    windowDictionary[identifier].Item1.Miniaturize(null);
                }
            });
        }

        /// <summary>
        /// Static, so every MacWindowManager instance and every nested window class shares one
        /// registry keyed by the window's Identifier string. Item1 is the native window, Item2 the
        /// page it hosts, Item3 the options it was opened with (null for sheets and the pill
        /// window). Entries are removed by CloseWindow, and an AppModal window's when its modal
        /// loop ends; a non-modal window closed any other way stays listed.
        /// </summary>
        private static readonly Dictionary<string, Tuple<NSWindow, ContentPage, ModalWindowOptions>> windowDictionary = new Dictionary<string, Tuple<NSWindow, ContentPage, ModalWindowOptions>>();

        /// <summary>
        /// The mapping raises each level one step: Alert opens at Floating, Floating at Status,
        /// PopUpMenu at ModalPanel, Modal at MainMenu (above ModalPanel) and TopToAll at
        /// ScreenSaver, the highest. Every WindowLevel is listed.
        /// </summary>
        private static readonly Dictionary<WindowLevel, NSWindowLevel> WindowLevelDict = new Dictionary<SelsaLia.Core.UI.NativeWindow.WindowLevel, AppKit.NSWindowLevel>()
        {
            {WindowLevel.Alert, NSWindowLevel.Floating},
            {WindowLevel.Floating, NSWindowLevel.Status},
            {WindowLevel.PopUpMenu, NSWindowLevel.ModalPanel},
            {WindowLevel.Modal, NSWindowLevel.MainMenu},
            {WindowLevel.TopToAll, NSWindowLevel.ScreenSaver},
            {WindowLevel.Normal, NSWindowLevel.Normal}
        };

        /// <summary>
        /// Builds, positions and shows a borderless-looking window for the page and returns its new
        /// GUID identifier. The window is registered at the end, except that an AppModal window is
        /// registered only while its modal loop runs.
        /// </summary>
        public string ShowModalWindow(ContentPage page, WindowFrame frame, ModalWindowOptions options)
        {
            NSWindow window;

            NSWindowStyle nSWindowStyle;
            if (options.CustomShape)
            {
                nSWindowStyle = NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.FullSizeContentView;
            }
            else
            {
                nSWindowStyle = NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.FullSizeContentView;
            }
            // Minimize and resize abilities come only from the options; the base style keeps a
            // title bar with full-size content, so the page draws under the transparent, hidden
            // title.
            if (options.Minimizable)
            {
                nSWindowStyle |= NSWindowStyle.Miniaturizable;
            }
            if (options.Resizable)
            {
                nSWindowStyle |= NSWindowStyle.Resizable;
            }

            // This GUID string becomes the window's Identifier, its registry key and the value
            // returned to the caller.
            var windowId = Guid.NewGuid();

            // CanBeKey picks the subclass: a KeyIncapableWindow never takes keyboard focus and
            // never installs the key-code monitor. Both branches set the same properties, with the
            // level mapped through WindowLevelDict, which throws for a level it does not list.
            if (options.CanBeKey)
            {
                window = new KeyCapableWindow()
                {
                    Title = page.Title ?? String.Empty,
                    TitlebarAppearsTransparent = true,
                    BackgroundColor = options.BackgroundColor.ToNSColor(),
                    BackingType = NSBackingStore.Buffered,
                    Level = WindowLevelDict[options.Level],
                    StyleMask = nSWindowStyle,
                    TitleVisibility = NSWindowTitleVisibility.Hidden,
                    IsMovable = options.Movable,
                    HasShadow = options.HasShadow,
                    IsOpaque = options.Opaque,
                    Identifier = windowId.ToString()
                };
            }
            else
            {
                window = new KeyIncapableWindow()
                {
                    Title = page.Title ?? String.Empty,
                    TitlebarAppearsTransparent = true,
                    BackgroundColor = options.BackgroundColor.ToNSColor(),
                    BackingType = NSBackingStore.Buffered,
                    Level = WindowLevelDict[options.Level],
                    StyleMask = nSWindowStyle,
                    TitleVisibility = NSWindowTitleVisibility.Hidden,
                    IsMovable = options.Movable,
                    HasShadow = options.HasShadow,
                    IsOpaque = options.Opaque,
                    Identifier = windowId.ToString()
                };
            }

            // Each standard title-bar button is hidden when present, leaving no visible title-bar
            // buttons.
            if (window.StandardWindowButton(NSWindowButton.FullScreenButton) != null)
            {
                window.StandardWindowButton(NSWindowButton.FullScreenButton).Hidden = true;
            }
            if (window.StandardWindowButton(NSWindowButton.MiniaturizeButton) != null)
            {
                window.StandardWindowButton(NSWindowButton.MiniaturizeButton).Hidden = true;
            }
            if (window.StandardWindowButton(NSWindowButton.CloseButton) != null)
            {
                window.StandardWindowButton(NSWindowButton.CloseButton).Hidden = true;
            }
            if (window.StandardWindowButton(NSWindowButton.ZoomButton) != null)
            {
                window.StandardWindowButton(NSWindowButton.ZoomButton).Hidden = true;
            }

            // With both minimums set, the content size is fixed to the minimum unless Resizable is
            // set, which raises the maximum to the main screen's size. A negative frame width or
            // height is replaced by the minimums. Example: a frame of -1×-1 with a minimum of
            // 400×300 becomes 400×300.
            if (page.MinimumWidthRequest > 0 && page.MinimumHeightRequest > 0)
            {
                window.ContentMinSize = new CGSize(page.MinimumWidthRequest, page.MinimumHeightRequest);
                window.ContentMaxSize = new CGSize(page.MinimumWidthRequest, page.MinimumHeightRequest);
                if (options.Resizable)
                {
                    window.ContentMaxSize = new CGSize(NSScreen.MainScreen.Frame.Width, NSScreen.MainScreen.Frame.Height);
                }

                if (frame.Width < 0 || frame.Height < 0)
                {
                    frame.Width = page.MinimumWidthRequest;
                    frame.Height = page.MinimumHeightRequest;
                }
            }

            // There are three positioning cases. AbsolutePosition uses the frame as given. A
            // Parent, which must be a registered identifier, places the window at the parent's
            // origin plus the offsets. Otherwise the window is centred on the pill window's
            // screen, unless the frame has positive X and Y and lies wholly on the main screen.
            if (options.AbsolutePosition)
            {
                window.SetFrame(new CGRect(frame.X, frame.Y, frame.Width, frame.Height), true, true);
            }
            else if (options.Parent != null)
            {
                var parentWindow = windowDictionary.Where(item => item.Key == options.Parent).FirstOrDefault().Value.Item1;

                var origin = parentWindow.Frame;
                // Offsets are added in AppKit screen coordinates, which have a bottom-left origin,
                // so a positive YOffsetFromWindow moves the window up. Example: parent at (100,
                // 200) with offsets (10, -30) gives an origin of (110, 170).
                window.SetFrame(new CGRect(origin.X + options.XOffsetFromWindow, origin.Y + options.YOffsetFromWindow, frame.Width, frame.Height), true, true);
            }
            else
            {
                var screen = _mainWindow.Screen.Frame;

                // A zero width or height falls back to the page's requested size; the int cast
                // truncates, so values with magnitude below 1 also count as zero.
                if ((int)frame.Width == 0)
                {
                    frame.Width = page.WidthRequest;
                }
                if ((int)frame.Height == 0)
                {
                    frame.Height = page.HeightRequest;
                }

                if (frame.X > 0 && frame.Y > 0 && FrameIsInScreen(frame))
                {
                    window.SetFrame(new CGRect(frame.X, frame.Y, frame.Width, frame.Height), true, true);
                }
                else
                {
                    // Centring example: a screen at (0, 0) sized 1440×900 with a frame of 400×300
                    // gives the origin (720 - 200, 450 - 150) = (520, 300). Adding screen.X and
                    // screen.Y keeps the window on a screen that does not start at zero.
                    window.SetFrame(new CGRect((screen.Width / 2) - frame.Width / 2 + screen.X, (screen.Height / 2) - frame.Height / 2 + screen.Y, frame.Width, frame.Height), true, true);
                }
            }

            window.DidResignKey += options.OnKeyWindowForfeit;
            window.DidBecomeKey += options.OnWindowBecomeKey;

            // Keeps the window sized to the page. With the bottom-left origin, keeping Y grows the
            // window upward, while subtracting the growth from Y keeps the top edge fixed.
            // Example: the window is at Y=500 with height 300 and the page grows to 360, so the
            // expansion is 60. With ContentLayoutExpandsUp the window keeps Y=500; otherwise Y
            // becomes 440.
            page.SizeChanged += (sender, e) =>
            {
                try
                {
                    var origin = window.Frame;
                    var newExpansion = page.Height - origin.Height;

                    if (options.ContentLayoutExpandsUp)
                    {
                        window.SetFrame(new CGRect(origin.X, origin.Y, page.Width, page.Height), true);
                    }
                    else
                    {
                        window.SetFrame(new CGRect(origin.X, origin.Y - newExpansion, page.Width, page.Height), true);
                    }
                }
                catch (Exception ex)
                {
                    // A failed resize is written to the console and does not reach the page's
                    // event source.
                    Console.WriteLine(ex.Message);
                }
            };

            // Voice-activated pages get their fields wired to the recording control and dictation
            // result manager, both resolved from the app container, together with this native
            // window.
            if (page is IVoiceActivated)
            {
                FluencyFieldManager.AutoConfigure((IVoiceActivated)page, AppContainer.Container.Resolve<IRecordingControl>(), AppContainer.Container.Resolve<DictationResultManager>(), page, window);
            }

            var controller = page.CreateSafeViewController();

            // A null controller leaves an empty NSView as the content, so the window still opens.
            window.ContentView = controller?.View ?? new NSView();

            // The page is disposed when its window closes if it implements IDisposable; this
            // handler does not touch the registry entry.
            window.WillClose += (sender, e) =>
            {
                (page as IDisposable)?.Dispose();
            };

            // A child window moves with its parent and is ordered above it, and the parent must
            // already be registered. A top-level non-modal window is shown through a new window
            // controller. The AppModal branch below blocks this call until the modal session ends.
            if (options.Parent != null)
            {
                var parentWindow = windowDictionary.Where(item => item.Key == options.Parent).FirstOrDefault().Value.Item1;
                parentWindow.AddChildWindow(window, NSWindowOrderingMode.Above);
            }
            else if (!options.AppModal)
            {
                NSWindowController windowController = new NSWindowController(window);
                windowController.ShowWindow(_mainWindow);

            }
            else
            {
                // The window is registered while the modal session runs. RunModalForWindow blocks
                // until StopModal, after which the window is being closed, so it is unregistered
                // and not shown again.
                windowDictionary.Add(window.Identifier, new Tuple<NSWindow, ContentPage, ModalWindowOptions>(window, page, options));
                NSApplication.SharedApplication.RunModalForWindow(window);
                windowDictionary.Remove(window.Identifier);
                // The returned identifier is already unregistered, so IsWindowAlive reports false
                // for it, and the activation and registration steps below are skipped.
                return window.Identifier;
            }

            // Activate makes the window key and brings the whole application forward; otherwise
            // the window is only redrawn, and focus stays where it was.
            if (options.Activate)
            {
                window.MakeKeyAndOrderFront(null);
                NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            }
            else
            {
                window.Display();
            }

            // Registration comes last, so registry lookups and the key-code monitor do not see
            // this window until here; Dictionary.Add throws on a duplicate key, which a fresh GUID
            // avoids.
            windowDictionary.Add(window.Identifier, new Tuple<NSWindow, ContentPage, ModalWindowOptions>(window, page, options));
            return window.Identifier;
        }

        /// <summary>
        /// Opens the page as a sheet panel on a registered parent window and returns the panel's
        /// new identifier. An unknown parentIdentifier throws KeyNotFoundException. The optional
        /// callbacks run as the panel gains or loses key status.
        /// </summary>
        public string OpenModal(ContentPage page, WindowFrame frame, string parentIdentifier, Action WindowFocused = null, Action WindowUnFocused = null)
        {
            CGRect rect = new CGRect(0, 0, frame.Width, frame.Height);
            NSWindowStyle nSWindowStyle = NSWindowStyle.Utility;

            var controller = page.CreateViewController();

            var window = windowDictionary[parentIdentifier].Item1;

            var panel = new KeyCapablePanel(rect, nSWindowStyle, NSBackingStore.Buffered, false)
            {
                ContentView = controller?.View ?? new NSView(),
                Identifier = Guid.NewGuid().ToString(),
                ParentWindow = window,
                BecomesKeyOnlyIfNeeded = false,
                HidesOnDeactivate = false
            };

            panel.DidBecomeKey += (sender, e) =>
            {
                WindowFocused?.Invoke();
            };

            panel.DidResignKey += (sender, e) =>
            {
                WindowUnFocused?.Invoke();
            };

            // The sheet follows the page's size with its top edge held fixed: it grows downward by
            // the height gained.
            page.SizeChanged += (sender, e) =>
            {
                var origin = panel.Frame;
                var newExpansion = page.Height - origin.Height;
                panel.SetFrame(new CGRect(origin.X, origin.Y - newExpansion, page.Width, page.Height), true);
            };

            if (page is IVoiceActivated)
            {
                FluencyFieldManager.AutoConfigure((IVoiceActivated)page, AppContainer.Container.Resolve<IRecordingControl>(), AppContainer.Container.Resolve<DictationResultManager>(), page, panel);
            }

            panel.WillClose += (sender, e) =>
            {
                (page as IDisposable)?.Dispose();
            };

            // BeginSheet attaches the panel to the parent, and a KeyCapableWindow parent drops
            // Resizable at this point; the completion handler does nothing.
            window.BeginSheet(panel, (returnCode) =>
            {
                return;
            });
            // Making the panel key installs its key-code monitor and directs typing to the sheet.
            panel.MakeKeyWindow();

            var panelFrame = panel.Frame;
            // Shifts the sheet 24 points down from where BeginSheet placed it, without
            // redisplaying.
            panel.SetFrame(new CGRect(panelFrame.X, panelFrame.Y - 24, panelFrame.Width, panelFrame.Height), false);

            // Registered with null options, so closing a child of this panel through CloseWindow
            // never changes the panel's style.
            windowDictionary.Add(panel.Identifier, new Tuple<NSWindow, ContentPage, ModalWindowOptions>(panel, page, null));
            return panel.Identifier;
        }

        /// <summary>
        /// Runs on the calling thread, unlike the queued methods; unknown identifiers are ignored,
        /// and the frame is applied as given, in bottom-left-origin screen coordinates.
        /// </summary>
        public void UpdateWindowPosition(string identifier, WindowFrame frame)
        {
            if (windowDictionary.ContainsKey(identifier))
            {
                windowDictionary[identifier].Item1?.SetFrame(new CGRect(frame.X, frame.Y, frame.Width, frame.Height), true, true);
            }
        }

        /// <summary>
        /// Blank identifiers return early. A registered window becomes key and moves to the front,
        /// and the application is activated above other applications.
        /// </summary>
        public void MakeWindowFrontAndKey(string identifier)
        {
            if (string.IsNullOrWhiteSpace(identifier))
            {
                return;
            }

            if (windowDictionary.ContainsKey(identifier))
            {
                windowDictionary[identifier].Item1?.MakeKeyAndOrderFront(null);
                NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            }
        }

        /// <summary>
        /// Builds a new view for the page on the main queue and swaps it in as the window's
        /// content; a null window, null page or null controller leaves the content unchanged.
        /// </summary>
        public void UpdateContentView(string identifier, ContentPage page)
        {
            DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                if (windowDictionary.ContainsKey(identifier))
                {
                    var window = windowDictionary[identifier].Item1;
                    if (window != null && page != null)
                    {
                        var controller = page.CreateSafeViewController();

                        if (controller != null)
                        {
                            window.ContentView = controller.View;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Sets alpha to fully opaque on the main queue, so a window made invisible by
        /// FadeOutWindow shows again.
        /// </summary>
        public void FadeInWindow(string identifier, double duration)
        {
            DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                if (windowDictionary.ContainsKey(identifier))
                {
                    var window = windowDictionary[identifier].Item1;
                    if (window != null)
                    {
                        window.AlphaValue = 1.0f;
                    }
                }
            });
        }

        /// <summary>
        /// Sets alpha to 0; the window stays open and registered, just invisible.
        /// </summary>
        public void FadeOutWindow(string identifier, double duration)
        {
            DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                if (windowDictionary.ContainsKey(identifier))
                {
                    var window = windowDictionary[identifier].Item1;
                    if (window != null)
                    {
                        window.AlphaValue = 0.0f;
                    }
                }
            });
        }

        /// <summary>
        /// Toggles between the main screen's visible frame and the page's minimum size. If the page
        /// already matches the visible frame within float.Epsilon, the window shrinks to the
        /// minimum and is centred; otherwise it fills the visible frame. Example: a visible frame
        /// of 1440×875 and a page of 1440×875 restores the minimum; any other page size maximizes.
        /// </summary>
        public void MaximizeWindow(ContentPage page, string identifier)
        {
            DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                var visible = NSScreen.MainScreen.VisibleFrame;

                if (windowDictionary.ContainsKey(identifier))
                {
                    var window = windowDictionary[identifier].Item1;

                    if (Math.Abs(page.Width - visible.Width) < float.Epsilon && Math.Abs(page.Height - visible.Height) < float.Epsilon)
                    {
                        window.SetFrame(new CGRect(0, 0, page.MinimumWidthRequest, page.MinimumHeightRequest), true);
                        window.Center();
                    }
                    else
                    {
                        window.SetFrame(NSScreen.MainScreen.VisibleFrame, true);
                    }
                }
            });
        }

        private void HideOpenWindows()
        {
            foreach (KeyValuePair<string, Tuple<NSWindow, ContentPage, ModalWindowOptions>> item in windowDictionary.Where(item => !(item.Value.Item1 is PillWindow)))
            {
                item.Value.Item1.Close();
                item.Value.Item1.Dispose();
            }
        }

        /// <summary>
        /// Matches pages by reference, takes the first match in registry enumeration order, and
        /// returns null when the page is not registered.
        /// </summary>
        public string GetWindowIdentifier(Page page)
        {
            var existingPage = windowDictionary.Where(x => x.Value.Item2 == page);

            return existingPage != null && existingPage.Any() ? existingPage.First().Key : null;
        }

        /// <summary>
        /// Reports the current mouse pointer location in AppKit screen coordinates, with the origin
        /// at the bottom-left.
        /// </summary>
        public Xamarin.Forms.Point GetScreenCaretPosition()
        {
            var position = NSEvent.CurrentMouseLocation;

            return new Xamarin.Forms.Point(position.X, position.Y);
        }

        public Xamarin.Forms.Point GetScreenCenterPosition()
        {
            // Half the main screen's width and height, for example (720, 450) on a 1440×900
            // screen.
            return new Xamarin.Forms.Point(NSScreen.MainScreen.Frame.Width / 2, NSScreen.MainScreen.Frame.Height / 2);
        }

        public bool IsWindowAlive(string identifier)
        {
            // False for null; otherwise true while the window is registered, which ends at
            // CloseWindow or when an AppModal session returns.
            return identifier != null ? windowDictionary.ContainsKey(identifier) : false;
        }

        /// <summary>
        /// The identifier must be registered, or KeyNotFoundException is thrown. The check needs an
        /// exact match of width and height against the visible frame of the window's own screen.
        /// </summary>
        public bool IsWindowMaximized(string identifier)
        {
            var window = windowDictionary[identifier].Item1;

            if (window.Frame.Width == window.Screen.VisibleFrame.Width && window.Frame.Height == window.Screen.VisibleFrame.Height)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shows the page in a semitransient popover anchored at position inside the current key
        /// window's content view, on its right edge; a key window must exist, and a null controller
        /// shows nothing.
        /// </summary>
        public void ShowPopover(ContentPage page, Xamarin.Forms.Rectangle position)
        {
            var controller = page.CreateSafeViewController();

            if (controller != null)
            {
                var popover = new NSPopover
                {
                    ContentSize = new CGSize(page.WidthRequest, page.HeightRequest),
                    ContentViewController = controller,
                    Behavior = NSPopoverBehavior.Semitransient,
                    Animates = true,
                };

                var popoverView = popover.ContentViewController.View;
                popoverView.WantsLayer = true;
                popoverView.Layer.BackgroundColor = Xamarin.Forms.Color.Black.ToCGColor();

                var nsView = NSApplication.SharedApplication.KeyWindow.ContentView;

                popover.Show(position.ToRectangleF(), nsView, NSRectEdge.MaxXEdge);
            }
        }

        public void ShowAlert(string message)
        {
            // The alert has a fixed message text and a single default button, with the caller's
            // message as the informative text, and it is shown as a sheet on the key window.
            var alert = NSAlert.WithMessage("Validation", "ok", null, null, message);
            alert.RunSheetModal(NSApplication.SharedApplication.KeyWindow);
        }

        /// <summary>
        /// Returns null for a null or unregistered identifier, or for an entry without a window;
        /// otherwise it returns a copy of the frame in AppKit screen coordinates.
        /// </summary>
        public WindowFrame GetWindowFrame(string identifier)
        {
            if (identifier == null)
            {
                return null;
            }

            if (!windowDictionary.ContainsKey(identifier))
            {
                return null;
            }

            var window = windowDictionary.Where(item => item.Key == identifier).FirstOrDefault().Value.Item1;

            if (window == null)
            {
                return null;
            }

            return new WindowFrame
            {
                X = window.Frame.X,
                Y = window.Frame.Y,
                Width = window.Frame.Width,
                Height = window.Frame.Height
            };
        }

        /// <summary>
        /// Looks up a window by title through the accessibility service and activates it; no value
        /// tells the caller whether a window was found.
        /// </summary>
        public void Activate(string title)
        {
            _log.Info("Attempting to activate window with title " + title);

            var windowPtr = _accessibilityService.GetWindowWithTitle(title);
            _accessibilityService.ActivateWindow(windowPtr);
        }

        /// <summary>
        /// Returns 0 when the title lookup gives a zero handle and 1 otherwise. That includes codes
        /// 1, 2 and 4, which do nothing, and any unlisted code. Example: SetState("Report", 6) asks
        /// the service to minimize the window titled Report and returns 1.
        /// </summary>
        public int SetState(string title, int flags)
        {
            _log.Info($"Attempting to set state {flags} on window with title {title}");

            var windowPtr = _accessibilityService.GetWindowWithTitle(title);
            if (windowPtr == IntPtr.Zero)
            {
                _log.Info("Set State window " + title + " handle is invalid");
                return 0;
            }

            switch (flags)
            {
                case SHOW_WINDOW_HIDE: //hide window
                    _accessibilityService.HideWindow(windowPtr);
                    break;

                case SHOW_WINDOW_SHOW: //show window
                    _accessibilityService.ShowWindow(windowPtr);
                    break;

                case SHOW_WINDOW_MINIMIZE: //minimize window
                    _accessibilityService.MinimizeWindow(windowPtr);
                    break;

                case SHOW_WINDOW_MAXIMIZE: //maximize window
                    _accessibilityService.MaximizeWindow(windowPtr);
                    break;

                case SHOW_WINDOW_RESTORE: //restore window
                    _accessibilityService.RestoreWindow(windowPtr);
                    break;

                case SHOW_WINDOW_NORMAL:
                    //not supported on macOS
                    break;
                case SHOW_WINDOW_SHOW_MINIMIZED:
                    //not supported on macOS
                    break;
                case SHOW_WINDOW_SHOW_NOACTIVATE:
                    //not supported on macOS
                    break;
            }

            return 1;
        }

        /// <summary>
        /// Uses the same 0/1 convention as SetState: 0 when the title lookup gives a zero handle,
        /// else 1 after asking the service to close that window.
        /// </summary>
        public int Close(string title)
        {
            _log.Info("Attempting to close window with title " + title);

            var windowPtr = _accessibilityService.GetWindowWithTitle(title);
            if (windowPtr == IntPtr.Zero)
            {
                _log.Info("Close window " + title + " handle is invalid");
                return 0;
            }

            _log.Info("Closing window with title " + title);
            _accessibilityService.CloseWindow(windowPtr);

            return 1;
        }

        /// <summary>
        /// Registers the pill window with the app's core page and null options, so the key-code
        /// monitor, CloseAll and the lookups include it. Dictionary.Add throws for a duplicate or
        /// null Identifier, so each pill window can be added only once.
        /// </summary>
        internal void AddPillWindow(NSWindow pillWindow)
        {
            windowDictionary.Add(
                pillWindow.Identifier,
                new Tuple<NSWindow, ContentPage, ModalWindowOptions>(
                    pillWindow,
                    (ContentPage)App.CorePage,
                    null)
            );
        }

        public Xamarin.Forms.Rectangle GetScreenRect()
        {
            // The main screen's frame in AppKit coordinates, converted to a Xamarin.Forms
            // rectangle.
            return NSScreen.MainScreen.Frame.ToRectangle();
        }

        /// <summary>
        /// True only when the whole rectangle lies inside the main screen's frame. Example: on a
        /// 1440×900 main screen, the frame (1200, 100, 400, 300) reaches x=1600 and fails, so
        /// ShowModalWindow centres the window instead.
        /// </summary>
        private bool FrameIsInScreen(WindowFrame frame)
        {
            return NSScreen.MainScreen.Frame.Contains(new CGRect(frame.X, frame.Y, frame.Width, frame.Height));
        }

        /// <summary>
        /// Returns the first registered page whose exact runtime type equals pageType, or null if
        /// none does; a subclass of pageType does not match.
        /// </summary>
        public Xamarin.Forms.Page RetrieveExistingPageIfNotDisposed(Type pageType)
        {
            return windowDictionary.Values.FirstOrDefault(x => x.Item2.GetType() == pageType)?.Item2;
        }

        /// <summary>
        /// Gives the same result as CloseAll, in registry enumeration order. Blockers are always
        /// force-closed, and once a Close returns false, no later closable page is asked. Example:
        /// A's Close returns true and B's returns false, so a closable C is not asked and the
        /// result is false.
        /// </summary>
        public bool AttemptCloseAndCleanupPages()
        {
            bool closed = true;

            windowDictionary.ToList().ForEach(item =>
                {
                    if (item.Value.Item2 is IFluencyFormLogoutBlocker)
                    {
                        ((IFluencyFormLogoutBlocker)item.Value.Item2).ForceClose();
                    }
                    else if (closed)
                    {
                        var closableView = item.Value.Item2 as IClosablePage;
                        // A page that does not implement IClosablePage counts as closed.
                        closed = (closableView == null || closableView.Close());
                    }
                    else
                    {
                        closed = false;
                    }
                }
            );

            return closed;
        }
    }
}
