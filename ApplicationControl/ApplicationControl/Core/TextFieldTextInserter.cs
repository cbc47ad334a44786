/*
 * Inserts dictated text into a target text field. It picks the text around the caret as context,
 * lets DictationTextProcessing adjust both text and context, passes the original and adjusted
 * values to the field's InsertText2, and logs the timings. Context comes from the caller unless
 * IsLevelTwoSearchField is set; in that case GetContext reads it from the field and fills empty
 * sides from the field's virtual context. The text reported as inserted is kept and, when a
 * setting allows, used as left context if the next insertion finds none. ClearCache drops that
 * text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using ApplicationInterfaceLib.Core;
using DesktopDictation.DictationTarget;
using log4net;

namespace ApplicationControl.Core
{
    public class TextFieldTextInserter
    {
        private readonly DictationTextProcessing _dictationTextProcessing;
        private readonly bool _useLastDictationAsContextWhenSelectionIsZero;
        private string _lastDictationForApp;  // these should be stored per app, but it doesn't matter because the cache is only used when zero selection anyway which will cause this to be null for other apps
        public bool IsLevelTwoSearchField { get; set; }
        /// <summary>
        /// Default number of context words read left and right of the caret by the short InsertText
        /// overload.
        /// </summary>
        public const int LeftWordCt = 4;
        public const int RightWordCt = 2;

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public TextFieldTextInserter(DictationTextProcessing dictationTextProcessing)
        {
            _dictationTextProcessing = dictationTextProcessing;
            // Read once per instance, so changing the setting later does not affect an existing
            // inserter.
            _useLastDictationAsContextWhenSelectionIsZero = DesktopDictation.Config.AppSettings.Get(DesktopDictation.Config.SettingKeys.UseLastDictationAsContextWhenSelectionIsZero, false);
            _log.Info($"UseLastDictationAsContextWhenSelectionIsZero={_useLastDictationAsContextWhenSelectionIsZero}");
        }

        public void ClearCache()
        {
            _lastDictationForApp = null;
        }

        public InsertTextResult InsertText(IApplicationTextField targetApp, Context lastKnownContext, string text)
        {
            return InsertText(targetApp, lastKnownContext, text, LeftWordCt, RightWordCt, null, null);
        }

        public InsertTextResult InsertText(IApplicationTextField targetApp, Context lastKnownContext, string text, int leftWordCount, int rightWordCount, List<int> leftQuotes, List<int> rightQuotes)
        {
            // The caller's context is used as is unless IsLevelTwoSearchField is set, in which
            // case it is read fresh from the field with the same word counts.
            Context context = lastKnownContext;
            if (IsLevelTwoSearchField)
            {
                context = GetContext(targetApp, leftWordCount, rightWordCount);
            }

            string left = context != null ? context.Left : string.Empty;
            // Example: if the field reports no left context and the previous call inserted 'see
            // you tomorrow', left is built from that text by GetLeftContext with leftWordCount.
            if (_useLastDictationAsContextWhenSelectionIsZero && string.IsNullOrEmpty(left) && _lastDictationForApp != null)
            {
                left = _dictationTextProcessing.GetLeftContext(_lastDictationForApp, leftWordCount);
                _log.Info($"selection is unexpectedly zero, setting context to last dictation = '{left}'");
            }

            // The originals left, text and right are kept because AdjustText rewrites the new
            // copies by ref, and InsertText2 receives both versions.
            string newLeftContext = left;
            string txtToInsert = text;
            string right = context != null ? context.Right : string.Empty;
            string newRightContext = right;

            // adjust text
            Stopwatch stopwatch = Stopwatch.StartNew();
            var isSupported = targetApp.IsSupportedApp;
            _dictationTextProcessing.AdjustText(targetApp, ref newLeftContext, ref txtToInsert, ref newRightContext, leftQuotes, rightQuotes, isSupported);
            var adjustTextProcessingTime = stopwatch.ElapsedMilliseconds;

            stopwatch.Restart();
            InsertTextResult insertTextResult = targetApp.InsertText2(left, newLeftContext, text, txtToInsert, right, newRightContext, leftWordCount, rightWordCount);
            stopwatch.Stop();

            // Used only for logging; an unsupported app or a missing result context logs empty
            // strings.
            string actNewLeftContext = isSupported && insertTextResult?.Context != null ? insertTextResult.Context.Left : string.Empty;
            string actNewRightContext = isSupported && insertTextResult?.Context != null ? insertTextResult.Context.Right : string.Empty;
            string logMsg = string.Format("target={0} commandId={1} time={2}ms text='{3}' adjustedText='{4}' leftContext='{5}' rightContext='{6}' newLeftContext='{7}' newRightContext='{8}'  adjustTextProcessingTime='{9}'",
                targetApp, targetApp.Id, stopwatch.ElapsedMilliseconds, text.EscapeCRLF(), txtToInsert.EscapeCRLF(), left.EscapeCRLF(), right.EscapeCRLF(),
                actNewLeftContext.EscapeCRLF(), actNewRightContext.EscapeCRLF(), adjustTextProcessingTime);
            _log.Info(logMsg);

            // A null result or null InsertedText clears the cache, so the fallback above only ever
            // uses the previous call's result.
            _lastDictationForApp = insertTextResult?.InsertedText;
            return insertTextResult;
        }

        /// <summary>
        /// Returns an empty Context for a null target or when the field throws, but returns null
        /// when the field itself returns null.
        /// </summary>
        public Context GetContext(IApplicationTextField targetApp, int leftWordCt, int rightWordCt)
        {
            Context context = new Context();
            try
            {
                if (targetApp != null)
                {
                    var stopwatch = Stopwatch.StartNew();
                    context = targetApp.GetContext(leftWordCt, rightWordCt);
                    _log.Info(string.Format("time={0}ms", stopwatch.ElapsedMilliseconds));

                    if (context != null)
                    {

                        string virtualLeft = string.Empty;
                        // A side is replaced by the virtual context only when the real side is
                        // empty and the virtual side is not. Example: Left empty and
                        // VirtualLeftContext 'Dear' give Left 'Dear'. The right side follows the
                        // same rule.
                        if (string.IsNullOrEmpty(context.Left))
                        {
                            virtualLeft = targetApp.VirtualLeftContext;
                        }
                        if (string.IsNullOrEmpty(context.Left) && !string.IsNullOrEmpty(virtualLeft))
                        {
                            context.Left = virtualLeft;
                        }

                        string virtualRight = string.Empty;
                        if (string.IsNullOrEmpty(context.Right))
                        {
                            virtualRight = targetApp.VirtualRightContext;
                        }
                        if (string.IsNullOrEmpty(context.Right) && !string.IsNullOrEmpty(virtualRight))
                        {
                            context.Right = virtualRight;
                        }

                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
            return context;
        }

    }
}
