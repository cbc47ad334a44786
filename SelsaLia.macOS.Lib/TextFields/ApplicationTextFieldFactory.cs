/*
 * Chooses the text-field wrapper used to dictate into a window by trying sources in a fixed order.
 * First comes the remote application manager, then a web-socket control, then a native text
 * control found by the control factory, and last the application default. Each step runs only
 * while no earlier step produced a field. The first two can also be switched off by settings that
 * default to enabled.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using ApplicationControl.Core;
using ApplicationControl.Core.Remote;
using ApplicationInterfaceLib.Core;
using DesktopDictation;
using DesktopDictation.Config;
using DesktopDictation.DictationTarget;
using DesktopDictation.InsertTextAlternative;
using SelsaLia.macOS.Lib.TextControls;
using log4net;

namespace SelsaLia.macOS.Lib.TextFields
{
    public class ApplicationTextFieldFactory : IApplicationTextFieldFactory
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly TextControlFactory _textControlFactory;
        private readonly IKeyboard _keyboard;
        private readonly IClipboard _clipboard;
        private readonly ICaret _caret;
        private readonly IFocusTracker _focusTracker;
        private readonly DictationTextProcessing _dtp;
        private readonly RemoteAppManager _remoteApps;
        private readonly IWebSocketServer _webSocketServer;

        public ApplicationTextFieldFactory(
        TextControlFactory textControlFactory,
        IKeyboard keyboard,
                IClipboard clipboard,
                ICaret caret,
                IFocusTracker focusTracker,
                DictationTextProcessing dtp,
                RemoteAppManager remoteAppManager,
                IWebSocketServer webSocketServer)
        {
            _textControlFactory = textControlFactory;
            _keyboard = keyboard;
            _clipboard = clipboard;
            _caret = caret;
            _focusTracker = focusTracker;
            _dtp = dtp;
            _remoteApps = remoteAppManager;
            _webSocketServer = webSocketServer;
        }

        public IApplicationTextField GetInstance(IAppWindow appWin, string controlId = "")
        {
            IApplicationTextField itf = null;

            var sw = new Stopwatch();
            var metrics = new Dictionary<string, long>();

            // The Mac key sender declines every other insertion method, so the web-socket control
            // inserts through the browser extension.
            IKeySender keySender = new KeySender();

            // This step needs both a manager and the setting. Any exception is swallowed, leaving
            // itf null so the web-socket step is tried, and the timing is recorded only on
            // success.
            if (_remoteApps != null && AppSettings.Get(SettingKeys.RemoteHandlerEnabled, defaultValue: true))
            {
                try
                {
                    sw.Restart();
                    itf = _remoteApps.GetInstance(appWin);
                    metrics["Remote"] = sw.ElapsedMilliseconds;
                } catch
                {
                }
            }

            // The web-socket control is wrapped by ApplicationTextField.GetInstance. If that
            // yields null, control falls through to the native lookup below.
            if (itf == null && _webSocketServer != null && AppSettings.Get(SettingKeys.WebSocketHandlerEnabled, defaultValue: true))
            {
                _log.Debug("to call TextControlWebSocket.GetInstance()");
                sw.Restart();
                itf = ApplicationTextField.GetInstance(TextControlWebSocket.GetInstance(appWin, _webSocketServer, _keyboard, keySender), appWin, _clipboard, _keyboard, _focusTracker, _caret, _dtp);
                metrics["WebSocket"] = sw.ElapsedMilliseconds;
            }

            if (itf == null)
            {
                // The window is replaced by the speech box editor's resolution before the lookup,
                // so both branches below work on the resolved window, not the caller's.
                appWin = _textControlFactory.ResolveSpeechBoxEditor(appWin);

                ITextControl ctrl = _textControlFactory.GetTextControl(appWin);

                // With no recognizable text control, the application default wrapper is used;
                // unlike the other wrappers, it receives no focus tracker.
                if (ctrl == null)
                {
                    _log.Debug("to call ApplicationDefault.GetInstance()");
                    itf = ApplicationDefault.GetInstance(appWin, _keyboard, _clipboard, _caret, _dtp);
                } else
                {
                    _log.Debug("to call ApplicationTextField.GetInstance()");
                    itf = ApplicationTextField.GetInstance(ctrl, appWin, _clipboard, _keyboard, _focusTracker, _caret, _dtp);
                }
            }

            return itf;
        }
    }
}
