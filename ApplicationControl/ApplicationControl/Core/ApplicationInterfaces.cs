/*
 * Shared contracts for keyboard output, low-level key and mouse hooks, and macro audio markers,
 * together with the options enum and delegates they use. IKeyboard sends text, keys and common
 * shortcuts. IUserActivityHook raises key and mouse events after Start, and IAudioMarkerUtilizer
 * pairs a request event with a reached callback.
 */
using ApplicationControl.Core.NotificationDisplay;
using ApplicationInterfaceLib.Core;
using ApplicationInterfaceLib.Core.Macros;
using DesktopDictation;
using FDScriptingContract.Interactions;
using System;
using System.Collections.Generic;

namespace ApplicationControl.Core
{
    using Macros;
    using DictationTarget;

    #region Interfaces - Candidates to move to their own files

        #region Keyboard
        /// <summary>
        /// Numbers are pinned explicitly, so code that stores or compares them keeps working if
        /// members are reordered.
        /// </summary>
        public enum SendKeyOptions
        {
            None = 0,
            PressMultipleTimes = 1,
            HoldDown = 2,
            Release = 3
        }

        public interface IKeyboard
        {
            void SendText(string text, int postSendKeysDelay = 0);
            /// <summary>
            /// Delay parameters default to -1 here, while postSendKeysDelay defaults to 0 in
            /// SendText; what -1 means is left to the implementation.
            /// </summary>
            void SendKeys(FdKey keys, SendKeyOptions options = SendKeyOptions.None, int count = 1, int customDelay = -1, int postSendKeysDelay = -1);
            void SendKeys(List<FdKey> keys, SendKeyOptions options = SendKeyOptions.None, int count = 1, int customDelay = -1, int postSendKeysDelay = -1);
            void SendKeys(string keys, int customDelay = -1, int postSendKeysDelay = -1);
            /// <summary>
            /// Builds the string form of a key list without sending it, using the same options and
            /// count as SendKeys.
            /// </summary>
            string GetKeysString(List<FdKey> keys, SendKeyOptions options = SendKeyOptions.None, int count = 1);


            void SendBoldKeys(int customDelay = -1, int postSendKeysDelay = -1);
            void SendItalicKeys(int customDelay = -1, int postSendKeysDelay = -1);
            void SendUnderlineKeys(int customDelay = -1, int postSendKeysDelay = -1);
            void SendCopyKeys(int customDelay = -1, int postSendKeysDelay = -1);
            void SendCutKeys(int customDelay = -1, int postSendKeysDelay = -1);
            void SendPasteKeys(int customDelay = -1, int postSendKeysDelay = -1);
            void SendScrollUpKeys(int customDelay = -1, int postSendKeysDelay = -1);
            void SendScrollDownKeys(int customDelay = -1, int postSendKeysDelay = -1);
            /// <summary>
            /// Only shortcut helper with a required argument, ct, ahead of the delay parameters.
            /// </summary>
            void SendDeleteKey(int ct, int customDelay = -1, int postSendKeysDelay = -1);
            void SendSelectAllKeys(int customDelay = -1, int postSendKeysDelay = -1);
            void SendUndoKeys(int customDelay = -1, int postSendKeysDelay = -1);

            void SendCapsLockOn();
            void SendCapsLockOff();
            bool IsCapsLockOn();
        }
        #endregion

        #region Keyboard/Mouse Hook
        public delegate void FdKeyEventHandler(object sender, FdKeyEventArgs e);

        public interface IUserActivityHook : IDisposable
        {
            event FdKeyEventHandler KeyDown;
            event FdKeyPressEventHandler KeyPress;
            event FdKeyEventHandler KeyUp;
            event FdMouseEventHandler OnMouseActivity;

            /// <summary>
            /// Separate flags let either hook be installed without the other.
            /// </summary>
            void Start(bool installMouseHook, bool installKeyboardHook);
            void Stop();
        }
        #endregion

        #region Macro Event Handling
        public delegate void AddAudioMarkerHandler(MacroExecutionDetails macroExecutionDetails);
        /// <summary>
        /// Both the request event and AudioMarkerReached carry MacroExecutionDetails.
        /// </summary>
        public interface IAudioMarkerUtilizer
        {
            event AddAudioMarkerHandler AudioMarkerRequested;

            void AudioMarkerReached(MacroExecutionDetails macroExecutionDetails);
        }
        #endregion

    #endregion Interfaces

}
