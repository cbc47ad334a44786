using System;
using System.Reflection;
using ApplicationControl.Core.DictationHistory;
using ApplicationInterfaceLib.Core;
using DesktopDictation.DictationTarget;
using log4net;

namespace SelsaLia.Core.ScreenScraper
{
    /// <summary>
    /// Reads the text of the text editor that becomes active and commits it to the dictation
    /// history, so edits typed by hand are a history step of their own before the next command.
    /// </summary>
    public class TextEditorScreenScraper
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly HistoryStore _history;

        public TextEditorScreenScraper(IApplicationTextFieldMonitor textFieldMonitor, HistoryStore history)
        {
            _history = history;
            textFieldMonitor.ActiveAppUpdated += TextFieldMonitor_ActiveAppUpdated;
        }

        private void TextFieldMonitor_ActiveAppUpdated(IApplicationTextFieldMonitor appTextFieldMonitor, IAppWindow focusAppWin, IAppWindow dictationAppWin, IApplicationTextField activeApp)
        {
            if (activeApp == null || !HistoryStore.ShouldUseHistoryStore(activeApp))
            {
                return;
            }

            try
            {
                _history.Commit(activeApp, activeApp.GetAllText());
            }
            catch (Exception ex)
            {
                _log.Warn($"could not read the text of {activeApp}", ex);
            }
        }
    }
}
