using System;
using System.Reflection;
using DesktopDictation.DictationTarget;
using log4net;
using ResourceManagement;

namespace SelsaLia.Core.DictationTarget
{
    /// <summary>
    /// Asks the current recognizer whether words are in its vocabulary. Without a recognizer
    /// (before sign-in) nothing can be evaluated.
    /// </summary>
    public class ValidWordEvaluator : IValidWordEvaluator
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The return value says whether an answer was obtained. isWordValid means something only
        /// when it returns true, and is false otherwise.
        /// </summary>
        public bool TryEvaluate(string word, out bool isWordValid)
        {
            isWordValid = false;
            var recognizer = CommonResourceProvider.CurrentRecognizer;
            if (recognizer == null)
            {
                return false;
            }

            try
            {
                isWordValid = recognizer.isValidWordClass(word);
                return true;
            }
            catch (Exception ex)
            {
                _log.Error($"failed to evaluate word='{word}'", ex);
                return false;
            }
        }

        /// <summary>
        /// On any failure areWordsValid is null and the result is false. A null array from the
        /// recognizer also counts as failure.
        /// </summary>
        public bool TryEvaulateArray(string[] words, out bool[] areWordsValid)
        {
            areWordsValid = null;
            var recognizer = CommonResourceProvider.CurrentRecognizer;
            if (recognizer == null)
            {
                return false;
            }

            try
            {
                areWordsValid = recognizer.isValidWordClassArray(words);
                return areWordsValid != null;
            }
            catch (Exception ex)
            {
                // words may be null here; the count is then logged as 0.
                _log.Error($"failed to evaluate {words?.Length ?? 0} words", ex);
                areWordsValid = null;
                return false;
            }
        }
    }
}
