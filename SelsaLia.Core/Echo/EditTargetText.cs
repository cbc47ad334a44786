/*
 * Carries out text edits requested through the Echo contract on the window named by a handle. Each
 * method turns the handle into an app window through the factory, asks the text field monitor for
 * the matching text field, logs the request, then runs a positioning or selection step followed by
 * TransferText. The word-based methods first check that the existing text is present and return
 * false if it is not. Any exception is logged and reported as false, so callers only ever see a
 * success flag.
 */
using System;
using System.Reflection;
using DesktopDictation.DictationTarget;
using log4net;
using ApplicationInterfaceLib.Core;

namespace SelsaLia.Core.Echo
{
    internal class EditTargetText : global::Echo.Contract.IEditTargetText
    {
        private readonly IApplicationTextFieldMonitor _textFieldMonitor;
        private readonly IAppWindowFactory _appWindowFactory;

        public EditTargetText(IApplicationTextFieldMonitor textFieldMonitor, IAppWindowFactory appWindowFactory)
        {
            // Failing at construction means no method later has to deal with a missing dependency.
            _textFieldMonitor = textFieldMonitor ?? throw new ArgumentNullException("textFieldMonitor");
            _appWindowFactory = appWindowFactory ?? throw new ArgumentNullException("appWindowFactory");
        }

        public bool InsertTextAtDocumentBegin(string textToInsert, IntPtr windowHandle)
        {
            try
            {
                IAppWindow appWindow = _appWindowFactory.CreateAppWindow(windowHandle);
                // If the monitor returns null, the log line still formats it, the next call on
                // theApp throws, and the catch turns that into false.
                IApplicationTextField theApp = _textFieldMonitor.GetAppForWindow(appWindow);

                _log.Info($@"app={theApp} textToInsert='{textToInsert.EscapeCRLF()}' {appWindow}");

                // This differs from InsertTextAtCursorLocation only by this positioning call
                // before TransferText; InsertTextAtDocumentEnd uses MoveToEndOfDocument instead.
                theApp.MoveToBeginningOfDocument();
                theApp.TransferText(textToInsert);

                return true;
            }
            catch (Exception ex)
            {
                _log.Error(ex);

                return false;
            }
        }

        public bool InsertTextAtDocumentEnd(string textToInsert, IntPtr windowHandle)
        {
            try
            {
                IAppWindow appWindow = _appWindowFactory.CreateAppWindow(windowHandle);
                IApplicationTextField theApp = _textFieldMonitor.GetAppForWindow(appWindow);

                _log.Info($@"app={theApp} textToInsert='{textToInsert.EscapeCRLF()}' {appWindow}");

                theApp.MoveToEndOfDocument();
                theApp.TransferText(textToInsert);

                return true;
            }
            catch (Exception ex)
            {
                _log.Error(ex);

                return false;
            }
        }

        public bool InsertTextAtCursorLocation(string textToInsert, IntPtr windowHandle)
        {
            try
            {
                IAppWindow appWindow = _appWindowFactory.CreateAppWindow(windowHandle);
                IApplicationTextField theApp = _textFieldMonitor.GetAppForWindow(appWindow);

                _log.Info($@"app={theApp} textToInsert='{textToInsert.EscapeCRLF()}' {appWindow}");

                // No positioning step precedes the transfer here, unlike the document begin and
                // end variants.
                theApp.TransferText(textToInsert);

                return true;
            }
            catch (Exception ex)
            {
                _log.Error(ex);

                return false;
            }
        }

        public bool InsertTextBeforeWords(string existingText, string textToInsert, IntPtr windowHandle)
        {
            try
            {
                IAppWindow appWindow = _appWindowFactory.CreateAppWindow(windowHandle);
                IApplicationTextField theApp = _textFieldMonitor.GetAppForWindow(appWindow);

                _log.Info($@"app={theApp} existingText='{existingText.EscapeCRLF()}' textToInsert='{textToInsert.EscapeCRLF()}' {appWindow}");

                // The second argument is a fixed true in every word-based method, including
                // ReplaceText, whatever its ignoreCase value.
                if (!theApp.DoesTextExist(existingText, true))
                {
                    _log.Info("existingText not found");
                    // A missing anchor returns false without touching the field; only the log line
                    // distinguishes this from a caught exception.
                    return false;
                }

                // Anchors on the found words before the transfer; InsertTextAfterWords follows the
                // same order with InsertAfter.
                theApp.InsertBefore(existingText);
                theApp.TransferText(textToInsert);

                return true;
            }
            catch (Exception ex)
            {
                _log.Error(ex);

                return false;
            }
        }

        public bool InsertTextAfterWords(string existingText, string textToInsert, IntPtr windowHandle)
        {
            try
            {
                IAppWindow appWindow = _appWindowFactory.CreateAppWindow(windowHandle);
                IApplicationTextField theApp = _textFieldMonitor.GetAppForWindow(appWindow);

                _log.Info($@"app={theApp} existingText='{existingText.EscapeCRLF()}' textToInsert='{textToInsert.EscapeCRLF()}' {appWindow}");

                if (!theApp.DoesTextExist(existingText, true))
                {
                    _log.Info("existingText not found");
                    return false;
                }

                theApp.InsertAfter(existingText);
                theApp.TransferText(textToInsert);

                return true;
            }
            catch (Exception ex)
            {
                _log.Error(ex);

                return false;
            }
        }

        public bool ReplaceText(string existingText, string replacementText, bool replaceAll, bool ignoreCase, IntPtr windowHandle)
        {
            try
            {
                IAppWindow appWindow = _appWindowFactory.CreateAppWindow(windowHandle);
                IApplicationTextField theApp = _textFieldMonitor.GetAppForWindow(appWindow);

                _log.Info($@"app={theApp} existingText='{existingText.EscapeCRLF()}' replacementText='{replacementText.EscapeCRLF()}' replaceAll={replaceAll} ignoreCase={ignoreCase} {appWindow}");

                // This check passes a fixed true rather than ignoreCase, so it does not follow the
                // caller's case choice the way the selection loop does.
                if (!theApp.DoesTextExist(existingText, true))
                {
                    _log.Info("existingText not found");
                    return false;
                }

                // The loop below compares the selection under the same case rule as ignoreCase,
                // so a match of "Foo" for "foo" is replaced when ignoreCase is true.
                var textFound = theApp.SelectTextIgnoreCaseOverload(existingText, ignoreCase);

                // The loop ends as soon as the selection no longer equals existingText under the
                // chosen comparison. Example: existingText "foo", ignoreCase false, selection
                // "Foo": Ordinal compares unequal, so nothing is replaced.
                while (string.Equals(textFound, existingText, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
                {
                    theApp.TransferText(replacementText);

                    // Without replaceAll, at most one occurrence is replaced.
                    if (!replaceAll)
                        break;

                    textFound = theApp.SelectTextIgnoreCaseOverload(existingText, ignoreCase);
                }

                // True means existingText was found, even when the loop made no replacement.
                return true;
            }
            catch (Exception ex)
            {
                _log.Error(ex);

                return false;
            }
        }

        /// <summary>
        /// Static initialisation makes DeclaringType this class, so log entries are attributed to
        /// EditTargetText.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
