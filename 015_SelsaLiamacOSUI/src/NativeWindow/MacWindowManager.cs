/*
 * Keeps every window this UI opens in one static table keyed by a GUID string identifier, holding
 * the native window, the Xamarin.Forms page shown in it and the options it was opened with (null
 * for sheet panels and the pill window). ShowModalWindow and OpenModal build and register windows,
 * and the other public methods look windows up by identifier to close, move, resize, fade, restyle
 * or query them, several of them dispatching that work onto the main queue. The nested window
 * classes read the same table so that Escape can ask a window's page to close itself. CloseWindow
 * removes an entry once its native window is closed. The title-based methods at the end act on
 * windows found through the accessibility service instead of the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApplicationControl.Core;
using ApplicationControl.Core.Recording;
using AppKit;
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
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using Point = Xamarin.Forms.Point;
using Rectangle = Xamarin.Forms.Rectangle;

namespace SelsaLia.macOS.UI.NativeWindow
{
    public class MacWindowManager : IWindowManager, DesktopDictation.DictationTarget.IWindow
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so every manager instance and the nested window classes share one registry
        /// mapping identifier to (window, page, options). Entries are added once a window is fully
        /// configured and removed by CloseWindow or at the end of an app-modal run.
        /// </summary>
        private static readonly Dictionary<string, Tuple<NSWindow, ContentPage, ModalWindowOptions>> windowDictionary = new Dictionary<string, Tuple<NSWindow, ContentPage, ModalWindowOptions>>();

        /// <summary>
        /// Translates the shared WindowLevel enum into AppKit levels. Only these four keys exist,
        /// so the lookup in ShowModalWindow throws KeyNotFoundException for any other level.
        /// </summary>
        private static readonly Dictionary<WindowLevel, NSWindowLevel> WindowLevelDict =
            new Dictionary<WindowLevel, NSWindowLevel>
            {
                {WindowLevel.NSFloatingWindowLevel, NSWindowLevel.Floating},
                {WindowLevel.NSScreenSaverWindowLevel, NSWindowLevel.Status},
                {WindowLevel.NSTornOffMenuWindowLevel, NSWindowLevel.ModalPanel},
                {WindowLevel.NSSormalWindowLevel, NSWindowLevel.Normal}
            };
        /// <summary>
        /// The pill window passed in at construction. Its screen is used to center unparented
        /// windows, and it is the owner passed to ShowWindow for non-modal ones.
        /// </summary>
        private PillWindow _mainWindow;
        private readonly AccessibilityService _accessibilityService;

        /// <summary>
        /// Modal window that may become key. While it is key it closes its page on Escape, and
        /// while a sheet is attached it drops the Resizable style.
        /// </summary>
        private class KeyCapableWindow : ActiveApplicationMonitor.TrackableWindow
        {
            private NSObject _escKeyMonitor;

            public override bool CanBecomeKeyWindow => true;

            public KeyCapableWindow()
            {
                WeakDelegate = null;

                // Each time the window becomes key, a local key-down monitor is installed. Key
                // code 53 is Escape, and it asks the page registered under this window's
                // identifier to close. Returning the event lets it continue to the window as
                // usual.
                DidBecomeKey += (sender, e) => _escKeyMonitor = NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown, theEvent =>
                {
                    if (theEvent.KeyCode == 53 && windowDictionary.ContainsKey(Identifier))
                    {
                        (windowDictionary[Identifier].Item2 as IClosablePage)?.Close();
                    }

                    return theEvent;
                });
                // Removing the monitor on resign keeps it active only while this window is key, so
                // Escape pressed in another window of the app does not close this one.
                DidResignKey += (sender, e) =>
                {
                    if (_escKeyMonitor != null)
                    {
                        NSEvent.RemoveMonitor(_escKeyMonitor);
                    }

                };

                // While a sheet is attached the window cannot be resized. When the sheet closes,
                // CloseWindow adds Resizable back if this window's own options asked for it.
                WillBeginSheet += (sender, e) => StyleMask = StyleMask & ~NSWindowStyle.Resizable;
            }

            /// <summary>
            /// Used when a managed wrapper is created from an existing native handle. It wires the
            /// same three handlers as the default constructor.
            /// </summary>
            public KeyCapableWindow(IntPtr ptr) : base(ptr)
            {
                WeakDelegate = null;

                DidBecomeKey += (sender, e) => _escKeyMonitor = NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown, theEvent =>
                {
                    if (theEvent.KeyCode == 53 && windowDictionary.ContainsKey(Identifier))
                    {
                        (windowDictionary[Identifier].Item2 as IClosablePage)?.Close();
                    }

                    return theEvent;
                });
                DidResignKey += (sender, e) =>
                {
                    if (_escKeyMonitor != null)
                    {
                        NSEvent.RemoveMonitor(_escKeyMonitor);
                    }

                };

                WillBeginSheet += (sender, e) => StyleMask = StyleMask & ~NSWindowStyle.Resizable;
            }
        }

        /// <summary>
        /// Inherits the Escape and sheet handlers but refuses key status. ShowModalWindow uses it
        /// when options.CanBeKey is false.
        /// </summary>
        private class KeyIncapableWindow : KeyCapableWindow
        {
            public override bool CanBecomeKeyWindow => false;

            public KeyIncapableWindow()
            {
            }
        }

        /// <summary>
        /// Panel used for the sheets opened by OpenModal. It has the same Escape handling as
        /// KeyCapableWindow but does not remove Resizable when a sheet begins.
        /// </summary>
        private class KeyCapablePanel : NSPanel
        {
            private NSObject _escKeyMonitor;

            public override bool CanBecomeKeyWindow => true;

            public KeyCapablePanel(IntPtr intPtr) : base(intPtr)
            {
                DidBecomeKey += (sender, e) => _escKeyMonitor = NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown, theEvent =>
                {
                    if (theEvent.KeyCode == 53 && windowDictionary.ContainsKey(Identifier))
                    {
                        (windowDictionary[Identifier].Item2 as IClosablePage)?.Close();
                    }

                    return theEvent;
                });
                DidResignKey += (sender, e) =>
                {
                    if (_escKeyMonitor != null)
                    {
                        NSEvent.RemoveMonitor(_escKeyMonitor);
                    }
                };
            }

            public KeyCapablePanel(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation) : base(contentRect, aStyle, bufferingType, deferCreation)
            {
                WeakDelegate = null;
                DidBecomeKey += (sender, e) => _escKeyMonitor = NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown, theEvent =>
                {
                    if (theEvent.KeyCode == 53 && windowDictionary.ContainsKey(Identifier))
                    {
                        (windowDictionary[Identifier].Item2 as IClosablePage)?.Close();
                    }

                    return theEvent;
                });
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
        /// The window is cast to PillWindow, so passing any other INativeWindow implementation
        /// throws InvalidCastException here.
        /// </summary>
        public MacWindowManager(INativeWindow window, AccessibilityService accessibilityService)
        {
            _mainWindow = (PillWindow)window;
            _accessibilityService = accessibilityService;
        }

        /// <summary>
        /// Both steps run later on the main queue. StopModal makes the blocked RunModalForWindow
        /// call in ShowModalWindow return, and that method then removes the window's table entry.
        /// </summary>
        public void CloseModalWindow()
        {
            DispatchQueue.MainQueue.DispatchAsync(delegate
            {
                NSApplication.SharedApplication.StopModal();
                NSApplication.SharedApplication.ModalWindow?.Close();
            });
        }

        /// <summary>
        /// Runs asynchronously on the main queue. A null or unknown identifier is ignored, and any
        /// exception is logged as a warning instead of propagating to the caller.
        /// </summary>
        public void CloseWindow(string identifier)
        {
            DispatchQueue.MainQueue.DispatchAsync(delegate
            {
                try {
                    if (identifier != null && windowDictionary.ContainsKey(identifier))
                    {
                        var modalWindow = windowDictionary[identifier].Item1;
                        // A parent loses Resizable when a sheet begins on it (see
                        // KeyCapableWindow). It gets the style back only if the parent was itself
                        // opened with Resizable set.
                        if (modalWindow.ParentWindow?.Identifier != null && windowDictionary.ContainsKey(modalWindow.ParentWindow.Identifier)) {
                            var modalWindowOptions = windowDictionary[modalWindow.ParentWindow.Identifier].Item3;
                            if (modalWindowOptions?.Resizable == true) {
                                modalWindow.ParentWindow.StyleMask |= NSWindowStyle.Resizable;
                            }
                        }

                        // Child windows are closed through their pages' IClosablePage.Close, so
                        // each page runs its own close path. ToList copies the list first because
                        // closing a child can change ChildWindows.
                        modalWindow.ChildWindows.ToList().ForEach(childWindow =>
                        {
                            if (!string.IsNullOrEmpty(childWindow.Identifier) && windowDictionary.ContainsKey(childWindow.Identifier))
                            {
                                (windowDictionary[childWindow.Identifier].Item2 as IClosablePage)?.Close();
                            }
                        });
                        var parent = modalWindow.ParentWindow;
                        // A window shown as a sheet is ended on its parent first, so the parent
                        // leaves its sheet session before the window itself closes.
                        if (parent?.Sheets != null && parent.Sheets.Contains(modalWindow))
                        {
                            parent.EndSheet(modalWindow);
                        }
                        // The finally removes the entry even if Close throws, so the identifier no
                        // longer resolves afterwards. The exception still reaches the outer catch
                        // and is logged.
                        try {
                            modalWindow.Close();
                        }
                        finally {
                            windowDictionary.Remove(identifier);
                        }

                    }
                }
                catch (Exception ex) {
                    _log.Warn(ex);
                }
            });
        }

        /// <summary>
        /// Returns true only if every closable page agrees to close. Logout blockers are
        /// force-closed and never affect the result, and pages that do not implement IClosablePage
        /// count as closed. Because &amp;&amp; short-circuits, once one page returns false, Close
        /// is no longer called on later closable pages, though later blockers are still forced. The
        /// loop runs over a snapshot so that table changes made while pages close do not break
        /// enumeration.
        /// </summary>
        public bool CloseAll()
        {
            bool closed = true;
            windowDictionary.ToList().ForEach(item =>
            {
                if (item.Value.Item2 is IFluencyFormLogoutBlocker loglogoutPage)
                {
                    loglogoutPage.ForceClose();
                }
                else
                {
                    closed = closed && (!(item.Value.Item2 is IClosablePage closablePage) || closablePage.Close());
                }
            });
            return closed;
        }

        /// <summary>
        /// Dispatched asynchronously to the main queue. Identifiers that are not registered do
        /// nothing.
        /// </summary>
        public void MinimizeWindow(string identifier)
        {
            DispatchQueue.MainQueue.DispatchAsync(delegate
            {
                if (windowDictionary.ContainsKey(identifier))
                {
                    windowDictionary[identifier].Item1.Miniaturize(null);
                }
            });
        }

        /// <summary>
        /// Builds, positions and shows a window for page and returns its identifier. The order is:
        /// style mask, window class, hidden title-bar buttons, size limits, frame, event hooks,
        /// content view, then one of three presentations. The window becomes a child of
        /// options.Parent, is shown non-modally through a window controller, or runs app-modal, in
        /// which case this call blocks until the modal session stops.
        /// </summary>
        public string ShowModalWindow(ContentPage page, WindowFrame frame, ModalWindowOptions options)
        {
            NSWindow modalWindow;
            NSWindowStyle returnStyle;
            // Every window is titled and closable and draws its content under a transparent title
            // bar. Minimizable and Resizable add their flags to that mask.
            if (options.CustomShape)
            {
                returnStyle = NSWindowStyle.FullSizeContentView | NSWindowStyle.Titled | NSWindowStyle.Closable;
            }
            else
            {
                returnStyle = NSWindowStyle.FullSizeContentView | NSWindowStyle.Titled | NSWindowStyle.Closable;
            }
            if (options.Minimizable)
            {
                returnStyle |= NSWindowStyle.Miniaturizable;
            }
            if (options.Resizable)
            {
                returnStyle |= NSWindowStyle.Resizable;
            }

            // The GUID string becomes both the window's Identifier and its table key.
            var guid = Guid.NewGuid();
            if (options.CanBeKey)
            {
                modalWindow = new KeyCapableWindow
                {
                    Title = page.Title ?? string.Empty,
                    TitlebarAppearsTransparent = true,
                    BackgroundColor = options.BackgroundColor.ToNSColor(),
                    BackingType = NSBackingStore.Buffered,
                    Level = WindowLevelDict[options.Level],
                    StyleMask = returnStyle,
                    TitleVisibility = NSWindowTitleVisibility.Hidden,
                    IsMovable = options.Movable,
                    HasShadow = options.HasShadow,
                    IsOpaque = options.Opaque,
                    Identifier = guid.ToString()
                };
            }
            else
            {
                modalWindow = new KeyIncapableWindow()
                {
                    Title = page.Title ?? string.Empty,
                    TitlebarAppearsTransparent = true,
                    BackgroundColor = options.BackgroundColor.ToNSColor(),
                    BackingType = NSBackingStore.Buffered,
                    Level = WindowLevelDict[options.Level],
                    StyleMask = returnStyle,
                    TitleVisibility = NSWindowTitleVisibility.Hidden,
                    IsMovable = options.Movable,
                    HasShadow = options.HasShadow,
                    IsOpaque = options.Opaque,
                    Identifier = guid.ToString()
                };

            }


            // All four standard title-bar buttons are hidden, so the window shows no title-bar
            // controls even though Closable, and possibly Miniaturizable, are in its style mask.
            if (modalWindow.StandardWindowButton(NSWindowButton.ZoomButton) != null)
            {
                modalWindow.StandardWindowButton(NSWindowButton.ZoomButton).Hidden = true;
            }

            if (modalWindow.StandardWindowButton(NSWindowButton.CloseButton) != null)
            {
                modalWindow.StandardWindowButton(NSWindowButton.CloseButton).Hidden = true;
            }

            if (modalWindow.StandardWindowButton(NSWindowButton.MiniaturizeButton) != null)
            {
                modalWindow.StandardWindowButton(NSWindowButton.MiniaturizeButton).Hidden = true;
            }

            if (modalWindow.StandardWindowButton(NSWindowButton.FullScreenButton) != null)
            {
                modalWindow.StandardWindowButton(NSWindowButton.FullScreenButton).Hidden = true;
            }

            // When both minimum requests are set, the minimum and maximum content sizes are equal,
            // which fixes the window at that size. Resizable lifts the maximum to the main
            // screen's size. For example, minimums of 400x300 without Resizable give a window
            // locked at 400x300.
            if (page.MinimumWidthRequest > 0 && page.MinimumHeightRequest > 0)
            {
                modalWindow.ContentMinSize = new CGSize(page.MinimumWidthRequest, page.MinimumHeightRequest);
                modalWindow.ContentMaxSize = new CGSize(page.MinimumWidthRequest, page.MinimumHeightRequest);
                if (options.Resizable)
                {
                    modalWindow.ContentMaxSize = new CGSize(NSScreen.MainScreen.Frame.Width, NSScreen.MainScreen.Frame.Height);
                }

                


                // A negative width or height is replaced by the page's minimum size. This
                // replacement happens only when both minimums are positive.
                if (frame.Width < 0 || frame.Height < 0)
                {
                    frame.Width = page.MinimumWidthRequest;
                    frame.Height = page.MinimumHeightRequest;

                }
            }


            // Positioning has three cases. AbsolutePosition uses the frame as given. A parent
            // offsets from the parent's origin. Otherwise the frame is kept if it lies on the main
            // screen, and the window is centered on the pill window's screen if it does not.
            if (options.AbsolutePosition)
            {
                modalWindow.SetFrame(new CGRect(frame.X, frame.Y, frame.Width, frame.Height), true, true);
            }
            else if (options.Parent != null)
            {
                // options.Parent is looked up as a table key. The parent's bottom-left origin plus
                // the offsets gives this window's origin: a parent at (100, 200) with offsets 20
                // and -30 puts the window at (120, 170).
                var parentWindow = windowDictionary
                    .Where(item => item.Key == options.Parent)
                    .FirstOrDefault().Value.Item1;
                modalWindow.SetFrame(new CGRect(parentWindow.Frame.X + options.XOffsetFromWindow, parentWindow.Frame.Y + options.YOffsetFromWindow, frame.Width, frame.Height), true, true);
            }
            else
            {
                var screenFrame = _mainWindow.Screen.Frame;
                // A zero size falls back to the page's width and height requests. The value is
                // truncated to int, so sizes under 1 also count as zero.
                if ((int)frame.Width == 0)
                {
                    frame.Width = page.WidthRequest;
                }
                if ((int)frame.Height == 0)
                {
                    frame.Height = page.HeightRequest;
                }
                // Only a frame with positive X and Y that fits wholly on the main screen is kept.
                // Otherwise the window is centered: on a 1440x900 screen at origin 0, a 400x300
                // frame goes to (520, 300).
                if (frame.X > 0 && frame.Y > 0 && FrameIsInScreen(frame)) {
                    modalWindow.SetFrame(new CGRect(frame.X, frame.Y, frame.Width, frame.Height), true, true);
                } else {
                    modalWindow.SetFrame(new CGRect(screenFrame.Width / 2 - frame.Width / 2 + screenFrame.X, screenFrame.Height / 2 - frame.Height / 2 + screenFrame.Y, frame.Width, frame.Height), true, true);
                }
            }

            // The caller's callbacks are attached before the window is shown, so the first change
            // of key status is already reported.
            modalWindow.DidResignKey += options.OnKeyWindowForfeit;
            modalWindow.DidBecomeKey += options.OnWindowBecomeKey;

            // Keeps the window matched to the page's laid-out size. AppKit frames grow from the
            // bottom-left, so to keep the top edge fixed, Y is lowered by the height gain. For
            // example, with Y 500 and height 300, a page growing to 400 gives a difference of 100
            // and a new Y of 400, so the top stays at 800. ContentLayoutExpandsUp keeps Y instead,
            // so the bottom stays put and the window grows upward.
            page.SizeChanged += (sender, e) =>
            {
                try
                {
                    var currentFrame = modalWindow.Frame;
                    var difference = page.Height - currentFrame.Height;
                    if (options.ContentLayoutExpandsUp)
                    {
                        modalWindow.SetFrame(new CGRect(currentFrame.X, currentFrame.Y, page.Width, page.Height), true);
                    }
                    else
                    {
                        modalWindow.SetFrame(new CGRect(currentFrame.X, currentFrame.Y - difference, page.Width, page.Height), true);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            };


            // If no view controller can be made, an empty NSView is used so the window still has
            // content.
            var safeVc = page.CreateSafeViewController();
            modalWindow.ContentView = safeVc != null ? safeVc.View : new NSView();

            // Shared with the closure below and with the app-modal branch. It is set when the
            // window starts closing, at which point the page is also disposed if it is
            // IDisposable.
            var windowClosed = false;
            modalWindow.WillClose += (sender, e) =>
            {
                windowClosed = true;
                (page as IDisposable)?.Dispose();
            };

            // Voice field setup is wrapped in a closure that does nothing once the window has
            // closed. It captures the window and page so it can run later on the UI thread.
            Action setupInitialVoiceFieldsAndRestoreFocus = null;
            if (page is IVoiceActivated voicePage) {
                var shownWindow = modalWindow;
                var shownPage = page;
                setupInitialVoiceFieldsAndRestoreFocus = () => {
                    if (windowClosed) {
                        return;
                    }
                    FluencyFieldManager.AutoConfigure(voicePage, AppContainer.Container.Resolve<IRecordingControl>(), AppContainer.Container.Resolve<DictationResultManager>(), shownPage, shownWindow);
                };
            }

            if (options.Parent != null)
            {
                var parentWindow = windowDictionary
                    .Where(item => item.Key == options.Parent)
                    .FirstOrDefault().Value.Item1;
                parentWindow.AddChildWindow(modalWindow, NSWindowOrderingMode.Above);
            }
            else if (!options.AppModal)
            {
                var wc = new NSWindowController(modalWindow);
                wc.ShowWindow(_mainWindow);
            }
            else
            {
                // For app-modal windows, setup must run before RunModalForWindow, which blocks
                // until the session ends. The closure is then cleared so it does not run a second
                // time below.
                if (setupInitialVoiceFieldsAndRestoreFocus != null)
                {
                    setupInitialVoiceFieldsAndRestoreFocus();
                }

                windowDictionary.Add(modalWindow.Identifier, new Tuple< NSWindow, ContentPage, ModalWindowOptions>(modalWindow, page, options));
                // This call blocks until StopModal ends the session, for example from
                // CloseModalWindow.
                NSApplication.SharedApplication.RunModalForWindow(modalWindow);
                windowDictionary.Remove(modalWindow.Identifier);

                // A window closed while its modal session ran is neither shown again nor
                // registered.
                if (windowClosed)
                {
                    return guid.ToString();
                }

                setupInitialVoiceFieldsAndRestoreFocus = null;
            }


            // With Activate, the window is made key and ordered front, then the whole app is
            // brought forward on a later main-queue turn. Otherwise only Display is called,
            // without making the window key or ordering it front.
            if (options.Activate)
            {
                modalWindow.MakeKeyAndOrderFront(null);
                DispatchQueue.MainQueue.DispatchAsync(delegate
                {
                    NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
                });
            }
            else {
                modalWindow.Display();
            }

            // For child and non-modal windows, setup is queued to the UI thread so it runs after
            // the window is shown.
            if (setupInitialVoiceFieldsAndRestoreFocus != null)
            {
                UiThreadUtil.BeginInvoke(setupInitialVoiceFieldsAndRestoreFocus);
            }
            // The window is registered here; an app-modal dialog also while its modal run lasts
            // (above), so Escape and CloseWindow can find it by identifier.
            windowDictionary.Add(modalWindow.Identifier, new Tuple< NSWindow, ContentPage, ModalWindowOptions>(modalWindow, page, options));
            return modalWindow.Identifier;
        }

        /// <summary>
        /// Opens page as a sheet panel on a registered parent window and returns the panel's
        /// identifier. parentIdentifier must be in the table, or the indexer throws
        /// KeyNotFoundException. The optional callbacks fire when the panel gains or loses key
        /// status.
        /// </summary>
        public string OpenModal(ContentPage page, WindowFrame frame, string parentIdentifier, Action WindowFocused = null, Action WindowUnFocused = null)
        {

            var contentRect = new CGRect(0, 0, frame.Width, frame.Height);


            // Utility-style panel. Its size comes from frame, and the sheet decides its placement.
            var styleMask = NSWindowStyle.Utility;
            var innerTab = page.CreateViewController();
            var window = windowDictionary[parentIdentifier].Item1;
            var transaction = new KeyCapablePanel(contentRect, styleMask, NSBackingStore.Buffered, false)
            {
                ContentView = innerTab != null ? innerTab.View : new NSView(),
                Identifier = Guid.NewGuid().ToString(),
                ParentWindow = window,
                BecomesKeyOnlyIfNeeded = false,
                HidesOnDeactivate = false
            };

            transaction.DidBecomeKey += (sender, e) =>
            {
                WindowFocused?.Invoke();
            };
            transaction.DidResignKey += (sender, e) =>
            {
                WindowUnFocused?.Invoke();
            };


            // Uses the same top-edge-preserving resize as ShowModalWindow, but without the
            // expand-up option.
            page.SizeChanged += (sender, e) =>
            {
                var currentFrame = transaction.Frame;
                var difference = page.Height - currentFrame.Height;
                transaction.SetFrame(new CGRect(currentFrame.X, currentFrame.Y - difference, page.Width, page.Height), true);
            };


            // Voice fields are configured immediately, before the sheet is shown, unlike the
            // deferred setup in ShowModalWindow.
            if (page is IVoiceActivated voicePage) {
                FluencyFieldManager.AutoConfigure(voicePage, AppContainer.Container.Resolve<IRecordingControl>(), AppContainer.Container.Resolve<DictationResultManager>(), page, transaction);
            }



            transaction.WillClose += (sender, e) => (page as IDisposable)?.Dispose();


            // The completion handler is empty, so the sheet's return code is ignored. CloseWindow
            // is what ends the sheet.
            window.BeginSheet(transaction, delegate (nint returnCode) { });

            // After the sheet is attached, the panel takes key status and is moved 24 points lower
            // without redrawing.
            transaction.MakeKeyWindow();
            var transactionFrame = transaction.Frame;
            transaction.SetFrame(new CGRect(transactionFrame.X, transactionFrame.Y - 24, transactionFrame.Width, transactionFrame.Height), false);
            // Registered with null options, so when a sheet opened on this panel closes,
            // CloseWindow does not re-enable Resizable on it.
            windowDictionary.Add(transaction.Identifier, new Tuple<NSWindow, ContentPage, ModalWindowOptions>(transaction, page, null));
            return transaction.Identifier;
        }

        /// <summary>
        /// Runs synchronously, unlike several of the other setters. Unknown identifiers are
        /// ignored, and the frame is applied with display and animation.
        /// </summary>
        public void UpdateWindowPosition(string identifier, WindowFrame frame)
        {
            if (windowDictionary.ContainsKey(identifier))
            {
                windowDictionary[identifier].Item1?.SetFrame(new CGRect(frame.X, frame.Y, frame.Width, frame.Height), true, true);
            }
        }

        /// <summary>
        /// Blank identifiers return at once. The app is activated asynchronously after the window
        /// has been ordered front.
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
                DispatchQueue.MainQueue.DispatchAsync(delegate
                {
                    NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
                });
            }
        }

        /// <summary>
        /// On the main queue, replaces the window's content with a fresh view controller for page,
        /// and keeps the old content if none can be made. The table entry still holds the page the
        /// window was opened with, so GetWindowIdentifier looks up the original page.
        /// </summary>
        public void UpdateContentView(string identifier, ContentPage page)
        {
            DispatchQueue.MainQueue.DispatchAsync(delegate {
                if (windowDictionary.ContainsKey(identifier))
                {
                    var window = windowDictionary[identifier].Item1;
                    if (window != null && page != null)
                    {
                        var vc = page.CreateSafeViewController();
                        if (vc != null)
                        {
                            window.ContentView = vc.View;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Sets the window fully opaque on the main queue. Unknown identifiers are ignored.
        /// </summary>
        public void FadeInWindow(string identifier, double duration)
        {
            DispatchQueue.MainQueue.DispatchAsync(delegate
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
        /// Sets the window fully transparent on the main queue. The window stays registered and
        /// open.
        /// </summary>
        public void FadeOutWindow(string identifier, double duration)
        {
            DispatchQueue.MainQueue.DispatchAsync(delegate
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
        /// Acts as a toggle. When the page's size equals the main screen's visible frame (within
        /// float.Epsilon), the window returns to the page's minimum size and is centered. Otherwise
        /// it fills the visible frame, which excludes the menu bar and Dock.
        /// </summary>
        public void MaximizeWindow(ContentPage page, string identifier)
        {
            DispatchQueue.MainQueue.DispatchAsync(delegate
            {
                var currentScreen = NSScreen.MainScreen.VisibleFrame;
                if (windowDictionary.ContainsKey(identifier))
                {
                    var window = windowDictionary[identifier].Item1;
                    //Compare the size of the screen to the size of the page. If they are the same, meaning maximized. Let it unmaximize.
                    if (Math.Abs(page.Width - currentScreen.Width) < float.Epsilon && Math.Abs(page.Height - currentScreen.Height) < float.Epsilon)
                    {
                        //Resize window back to its minimum size
                        window.SetFrame(new CGRect(0, 0, page.MinimumWidthRequest, page.MinimumHeightRequest), true);
                        //set the window position to the center
                        window.Center();
                    }
                    else
                    {
                        window.SetFrame(NSScreen.MainScreen.VisibleFrame, true);
                    }
                }
            });
        }

        /// <summary>
        /// Closes and disposes every registered window except the pill window, leaving their
        /// entries in the table.
        /// </summary>
        private void HideOpenWindows()
        {
            foreach (var nspanel in windowDictionary.Where(item => !(item.Value.Item1 is PillWindow)))
            {
                nspanel.Value.Item1.Close();
                nspanel.Value.Item1.Dispose();

            }
        }

        /// <summary>
        /// Matches page by reference against the registered pages and returns the first matching
        /// key, or null.
        /// </summary>
        public string GetWindowIdentifier(Page page)
        {
            var windows = windowDictionary.Where(x => x.Value.Item2 == page);
            if (windows != null && windows.Any())
            {
                return windows.First().Key;
            }

            return null;
        }

        /// <summary>
        /// Returns the mouse pointer's location in screen coordinates, with the origin at the
        /// bottom-left, not a text caret.
        /// </summary>
        public Point GetScreenCaretPosition()
        {
            var point = NSEvent.CurrentMouseLocation;
            return new Xamarin.Forms.Point(point.X, point.Y);
        }

        public Point GetScreenCenterPosition()
        {
            // Half of the main screen's width and height. The screen's origin is not added.
            return new Point(NSScreen.MainScreen.Frame.Width / 2, NSScreen.MainScreen.Frame.Height / 2);
        }

        /// <summary>
        /// True only while the identifier is registered: from registration until CloseWindow, or
        /// while an app-modal run lasts.
        /// </summary>
        public bool IsWindowAlive(string identifier)
        {
            return identifier != null && windowDictionary.ContainsKey(identifier);
        }

        /// <summary>
        /// Compares the frame with the visible frame of the window's own screen. An unknown
        /// identifier throws from the indexer.
        /// </summary>
        public bool IsWindowMaximized(string identifier)
        {
            var window = windowDictionary[identifier].Item1;
            return window.Frame.Width == window.Screen.VisibleFrame.Width &&
                         window.Frame.Height == window.Screen.VisibleFrame.Height;

        }

        /// <summary>
        /// Shows page in a semitransient popover, anchored at position on the right edge within the
        /// key window's content view. Nothing happens if no view controller can be made. The
        /// popover is not registered in the table.
        /// </summary>
        public void ShowPopover(ContentPage page, Rectangle position)
        {
            var tVc = page.CreateSafeViewController();
            if (tVc != null)
            {
                var popover = new NSPopover();
                popover.SetAppearance(MacAquaAppearance.Aqua);
                popover.ContentSize = new CoreGraphics.CGSize(page.WidthRequest, page.HeightRequest);
                popover.ContentViewController = tVc;
                popover.Behavior = NSPopoverBehavior.Semitransient;
                // Animate the popover
                popover.Animates = true;
                var view = popover.ContentViewController.View;
                view.WantsLayer = true;
                view.Layer.BackgroundColor = Color.Black.ToCGColor();
                var mainWindowContentView = NSApplication.SharedApplication.KeyWindow.ContentView;
                popover.Show(position.ToRectangleF(), mainWindowContentView, NSRectEdge.MaxXEdge);
            }
        }

        /// <summary>
        /// Runs a one-button alert as a sheet on the current key window.
        /// </summary>
        public void ShowAlert(string message)
        {
            NSAlert.WithMessage("Validation", "ok", null as string, null as string, message)
                .RunSheetModal(NSApplication.SharedApplication.KeyWindow);
        }

        /// <summary>
        /// Returns a copy of the frame in AppKit screen coordinates, or null for an unknown
        /// identifier.
        /// </summary>
        public WindowFrame GetWindowFrame(string identifier)
        {
            if (identifier == null || !windowDictionary.ContainsKey(identifier))
            {
                return null;
            }

            var window = windowDictionary[identifier].Item1;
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
        /// Registers the pill window with the app's core page and no options. Add throws if its
        /// identifier is already registered.
        /// </summary>
        internal void AddPillWindow(NSWindow pillWindow)
        {
            windowDictionary.Add(pillWindow.Identifier, new Tuple<NSWindow, ContentPage, ModalWindowOptions>(pillWindow, (ContentPage)App.CorePage, null));
        }

        public Rectangle GetScreenRect()
        {
            return NSScreen.MainScreen.Frame.ToRectangle();
        }

        /// <summary>
        /// True only when the whole frame lies inside the main screen's frame.
        /// </summary>
        private bool FrameIsInScreen(WindowFrame frame) {
            return NSScreen.MainScreen.Frame.Contains(new CGRect(frame.X, frame.Y, frame.Width, frame.Height));
        }

        /// <summary>
        /// Returns the first registered page whose runtime type is exactly pageType (subclasses do
        /// not match), or null.
        /// </summary>
        public Page RetrieveExistingPageIfNotDisposed(Type pageType)
        {
            var tuple = windowDictionary.Values.FirstOrDefault(x => x.Item2.GetType() == pageType);
            if (tuple != null)
            {
                return tuple.Item2;
            }

            return null;
        }

        /// <summary>
        /// Follows the same rules as CloseAll: blockers are force-closed, other pages must agree to
        /// close, and the result turns false once any closable page refuses.
        /// </summary>
        public bool AttemptCloseAndCleanupPages()
        {
            var closed = true;
            windowDictionary.ToList().ForEach(item =>
            {
                if (item.Value.Item2 is IFluencyFormLogoutBlocker loglogoutPage)
                {
                    loglogoutPage.ForceClose();
                }
                else
                {
                    closed = closed && (!(item.Value.Item2 is IClosablePage closablePage) || closablePage.Close());
                }
            });
            return closed;
        }

        /// <summary>
        /// Finds a window by title through the accessibility service and asks the service to
        /// activate it.
        /// </summary>
        public void Activate(string title)
        {
            _log.Info("Attempting to activate window with title " + title);
            var handle = _accessibilityService.GetWindowWithTitle(title);
            _accessibilityService.ActivateWindow(handle);
        }

        /// <summary>
        /// Maps numeric show-state flags to accessibility actions, using the values noted beside
        /// each case. Returns 0 if no window has that title, and otherwise 1, including for flags
        /// that match no case and do nothing.
        /// </summary>
        public int SetState(string title, int flags)
        {
            _log.Info($"Attempting to set state {flags} on window with title {title}");
            var handle = _accessibilityService.GetWindowWithTitle(title);
            if (handle == IntPtr.Zero)
            {
                _log.Info("Set State window " + title + " handle is invalid");
                return 0;
            }

            switch (flags)
            {
                case 0://Hidden
                    _accessibilityService.HideWindow(handle);
                    break;
                case 5://Show
                    _accessibilityService.ShowWindow(handle);
                    break;
                case 6://Minimize
                    _accessibilityService.MinimizeWindow(handle);
                    break;
                case 3://Maximize
                    _accessibilityService.MaximizeWindow(handle);
                    break;
                case 9://Restore
                    _accessibilityService.RestoreWindow(handle);
                    break;
            }

            return 1;
        }

        /// <summary>
        /// Returns 0 when no window with that title is found, and 1 after asking the accessibility
        /// service to close it.
        /// </summary>
        public int Close(string title)
        {
            _log.Info("Attempting to close window with title " + title);
            var handle = _accessibilityService.GetWindowWithTitle(title);
            if (handle == IntPtr.Zero)
            {
                _log.Info("Close window " + title + " handle is invalid");
                return 0;
            }
            _log.Info("Closing window with title " + title);
            _accessibilityService.CloseWindow(handle);
            return 1;
        }
    }
}
