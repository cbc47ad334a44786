using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using log4net;
using System.Reflection;
using ApplicationControl.Core;
using ApplicationInterfaceLib.Core;
using Autofac;
using AppKit;
using CoreFoundation;
using CoreGraphics;
using Foundation;
using SelsaLia.Core.ButtonMapping.HotKey;
using SelsaLia.Core.UI;
using System.Threading;
using System.Linq;

namespace SelsaLia.macOS.Lib
{
    /// <summary>
    /// Global hot keys through two session event taps, one for key down and flag changes, one for
    /// key up. Each tap runs its own thread with its own CFRunLoop, and they are created on the
    /// first registration.
    /// </summary>
    public class MacOSHotKeyManager : IHotKeyManager, IAdvancedModeIndicator
    {
        private const string CoreGraphicsLib = "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics";

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        static object runLoopLock = new object();
        private CFRunLoop downCfRunLoop;
        private CFRunLoop upCfRunLoop;

        /// <summary>
        /// Static, so it is shared by every instance and read by the static tap callbacks.
        /// </summary>
        private static readonly List<HotKeyDefinition> hotKeys = new List<HotKeyDefinition>();

        private CFMachPort machPortDown;
        private CFRunLoopSource downRunLoopSource;
        private CFRunLoopSource upRunLoopSource;

        private static readonly Dictionary<FdKey, CGEventFlags> ModifierFlagsDictionary = new Dictionary<FdKey, CGEventFlags>
        {
            {FdKey.ShiftModifier, CGEventFlags.MaskShift},
            {FdKey.ControlModifier, CGEventFlags.MaskControl},
            {FdKey.AltModifier, CGEventFlags.MaskAlternate},
            {FdKey.WinModifier, CGEventFlags.MaskCommand}
        };

        [DllImport(CoreGraphicsLib)]
        private static extern int CGEventGetIntegerValueField(IntPtr eventRef, int cgEventField);
        
        public event PreviewHotKeyDownDelegate PreviewHotKeyDown;
        public event HotKeyDownDelegate HotKeyDown;
        public event HotKeyUpDelegate HotKeyUp;

        public VirtualKey GetHotKeyBy(string hotKeyId)
        {
            return null;
        }

        public HotKeyDefinition RegisterHotKey(VirtualKey hotKey, string hotKeyDescription = "")
        {
            var createdHotKey = new HotKeyDefinition(Guid.NewGuid().ToString(), 0, hotKey, hotKeyDescription);

            lock (runLoopLock)
            {
                // The taps are created only once. If creating one fails, a later registration
                // tries again because its run loop source is still null.
                if (downRunLoopSource == null)
                {
                    _log.Info("Creating CGEvent hot key tap listener");
                    //The “active” event taps (HeadInsertEventTap, TailAppendEventTap) can filter (modify or discard) events before delivery.

                    machPortDown = CGEvent.CreateTap(CGEventTapLocation.Session,
                        CGEventTapPlacement.HeadInsertEventTap, CGEventTapOptions.Default,
                        CGEventMask.KeyDownMask | CGEventMask.FlagsChangedMask, KeyDownMethod,
                        new IntPtr());

                    // Creating a tap fails when the process lacks Accessibility permission. The
                    // hot key is still added to the list but will never fire.
                    if (machPortDown == null)
                    {
                        _log.Error("Failed to instantiate tap - Hot keys will not work - Does the application have Accessibility Enabled?");
                    }
                    else
                    {
                        CGEvent.TapEnable(machPortDown);

                        downRunLoopSource = machPortDown.CreateRunLoopSource();
                        var thread = new Thread(() =>
                        {
                            downCfRunLoop = CFRunLoop.Current;
                            downCfRunLoop.AddSource(downRunLoopSource, CFRunLoop.ModeDefault);
                            // Run blocks for the life of the run loop, so this thread exists only
                            // to service the tap.
                            downCfRunLoop.Run();
                        });
                        thread.Start();
                    }
                }

                if (upRunLoopSource == null)
                {
                    _log.Info("Creating CGEvent hot key tap listener for key up");
                    var machPortUp = CGEvent.CreateTap(CGEventTapLocation.Session,
                        CGEventTapPlacement.HeadInsertEventTap, CGEventTapOptions.Default,
                        CGEventMask.KeyUpMask, KeyUpMethod,
                        new IntPtr());

                    if (machPortUp == null)
                    {
                        _log.Error("Failed to instantiate tap up - Hot keys will not work - Does the application have Accessibility Enabled?");
                    }
                    else
                    {
                        CGEvent.TapEnable(machPortUp);

                        upRunLoopSource = machPortUp.CreateRunLoopSource();
                        var thread = new Thread(() =>
                        {
                            upCfRunLoop = CFRunLoop.Current;
                            upCfRunLoop.AddSource(upRunLoopSource, CFRunLoop.ModeDefault);
                            upCfRunLoop.Run();
                        });
                        thread.Start();
                    }
                }

                hotKeys.Add(createdHotKey);
                _log.Info($"Tracking hot key for key: {createdHotKey.VirtualKey.Key}");
            }

            return createdHotKey;
        }

        public void UnregisterAllHotKeys()
        {
            // This and UnregisterHotKey change the list without taking runLoopLock, while the tap
            // threads iterate over it.
            hotKeys.Clear();
            _log.Info("Unregistered all hot keys");
        }

        public bool UnregisterHotKey(string hotKeyId)
        {
            var hotKey = hotKeys.Find(hk => hk.Id == hotKeyId);

            if (hotKey == null)
                return false;

            return hotKeys.Remove(hotKey);
        }

        public bool IsAdvancedModeEvent()
        {
            var modifierFlags = NSApplication.SharedApplication.CurrentEvent.ModifierFlags;
            if ((modifierFlags & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask)
            {
                _log.Info("Click event is with shift. This is advanced mode event");
                return true;
            }

            return false;
        }

        internal void InvokeKeyDown(VirtualKey virtualKey)
        {
            PreviewHotKeyDown?.Invoke(new PreviewHotKeyDownEventArgs(virtualKey));
            HotKeyDown?.Invoke(new HotKeyDownEventArgs(virtualKey));
        }

        internal void InvokeKeyUp(VirtualKey virtualKey)
        {
            HotKeyUp?.Invoke(new HotKeyUpEventArgs(virtualKey));
        }

        /// <summary>
        /// The match is exact. Every mapped modifier must be present exactly when it is required,
        /// so Shift+F1 does not fire a hot key registered as F1.
        /// </summary>
        private static bool ModifierFlagsMatch(FdKey requiredModifiers, CGEventFlags presentFlags)
        {
            bool matches = true;

            ModifierFlagsDictionary.Keys.ToList().ForEach(key =>
            {
                if (requiredModifiers.HasFlag(key))
                {
                    matches &= presentFlags.HasFlag(ModifierFlagsDictionary[key]);
                }
                else
                {
                    matches &= !presentFlags.HasFlag(ModifierFlagsDictionary[key]);
                }
            });

            return matches;
        }

        private static IntPtr KeyDownMethod(IntPtr tapProxyEvent, CGEventType eventType, IntPtr eventRef, IntPtr userInfo)
        {
            try
            {
                var ptr = eventRef;
                // Reads field 9 of the event, the key code that is compared with the
                // FdKeyHexMapping values.
                int keyDownCode = CGEventGetIntegerValueField(eventRef, 9);
                var theEvent = new CGEvent(eventRef);

                if (hotKeys != null)
                {
                    // Once a hot key matches, ptr becomes zero and the rest of the loop is
                    // skipped, so at most one handler runs per event.
                    hotKeys.ForEach
                    (
                        delegate (HotKeyDefinition hk)
                        {
                            if (ptr == IntPtr.Zero)
                                return;

                            if (!MacKeyboard.FdKeyHexMapping.ContainsKey(hk.VirtualKey.KeyWithoutModifiers))
                            {
                                _log.Warn($"Key {hk.VirtualKey.KeyWithoutModifiers} is not in FdKeyHexMapping");
                                return;
                            }
                            if (((int)MacKeyboard.FdKeyHexMapping[hk.VirtualKey.KeyWithoutModifiers]) == keyDownCode && ModifierFlagsMatch(hk.VirtualKey.Modifiers, theEvent.Flags))
                            {
                                // Handlers run on the thread pool so the tap callback returns
                                // quickly. The manager is resolved from the container because this
                                // callback is static.
                                ThreadPool.QueueUserWorkItem(delegate(object state)
                                {
                                    (AppContainer.Container.Resolve<IHotKeyManager>() as MacOSHotKeyManager).InvokeKeyDown(hk.VirtualKey);
                                });
                                ptr = IntPtr.Zero;
                            }
                        }
                    );
                }

                // Returning zero swallows the matched key so the focused application never sees
                // it. Any other event passes through unchanged.
                return ptr;
            }
            catch (Exception e)
            {
                _log.Error("Keydown capture failed: " + e.Message + " -> " + e.StackTrace);
                // On any error the original event is passed through, so a failure does not block
                // keyboard input.
                return eventRef;
            }
        }

        private static IntPtr KeyUpMethod(IntPtr tapProxyEvent, CGEventType eventType, IntPtr eventRef, IntPtr userInfo)
        {
            try
            {
                var ptr = eventRef;
                int keyUpCode = CGEventGetIntegerValueField(eventRef, 9);
                var theEvent = new CGEvent(eventRef);

                if (hotKeys != null)
                {
                    hotKeys.ForEach
                    (
                        delegate (HotKeyDefinition hk)
                        {
                            if (ptr == IntPtr.Zero)
                                return;

                            if (!MacKeyboard.FdKeyHexMapping.ContainsKey(hk.VirtualKey.KeyWithoutModifiers))
                                return;

                            if (((int)MacKeyboard.FdKeyHexMapping[hk.VirtualKey.KeyWithoutModifiers]) == keyUpCode && ModifierFlagsMatch(hk.VirtualKey.Modifiers, theEvent.Flags))
                            {
                                ThreadPool.QueueUserWorkItem(delegate(object state)
                                {
                                    (AppContainer.Container.Resolve<IHotKeyManager>() as MacOSHotKeyManager).InvokeKeyUp(hk.VirtualKey);
                                });
                                ptr = IntPtr.Zero;
                            }
                        }
                    );
                }

                return ptr;
            }
            catch (Exception e)
            {
                _log.Error("Keyup capture failed: " + e.Message + " -> " + e.StackTrace);
                return eventRef;
            }
        }
    }
}
