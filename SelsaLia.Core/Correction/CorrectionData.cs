using System.Collections.Generic;
using ApplicationInterfaceLib.Core;
using DesktopDictation.DictationTarget;

namespace SelsaLia.Core.Correction
{
    /// <summary>
    /// One correction of the text selected in the target application: the selection and the
    /// words around it when the correction starts, and what the user chose in the correction
    /// dialog. InsertOrCancelCorrection then writes the choice back.
    /// </summary>
    public class CorrectionData
    {
        private readonly DictationTextProcessing _textProcessing;

        public CorrectionData(IApplicationTextField targetApp, IAppWindow targetAppWin, DictationTextProcessing textProcessing)
        {
            TargetApp = targetApp;
            TargetAppWin = targetAppWin;
            _textProcessing = textProcessing;

            Context context = targetApp.GetContext(DictationTextProcessing.DefaultLeftWordCount, DictationTextProcessing.DefaultRightWordCount);
            OriginalText = context.Selected;
            LeftContext = context.Left;
            RightContext = context.Right;
        }

        public IApplicationTextField TargetApp { get; }

        public IAppWindow TargetAppWin { get; }

        public string OriginalText { get; }

        public string LeftContext { get; }

        public string RightContext { get; }

        public string CorrectedText { get; set; }

        public bool Bold { get; set; }

        public bool Italic { get; set; }

        public bool Underline { get; set; }

        /// <summary>
        /// Words the user marked to add to the dictionary; null when there are none.
        /// </summary>
        public IEnumerable<string> AddToDictionary { get; set; }

        /// <summary>
        /// False when the user cancelled the correction.
        /// </summary>
        public bool InsertIntoTargetApp { get; set; }

        /// <summary>
        /// Replaces the selection with the corrected text, adjusted to the text around it, and
        /// applies the chosen styles to it. A cancelled correction leaves the text as it is.
        /// </summary>
        public void InsertOrCancelCorrection()
        {
            if (!InsertIntoTargetApp)
            {
                return;
            }

            string text = CorrectedText ?? string.Empty;
            _textProcessing.AdjustText(TargetApp, ref text);
            TargetApp.TransferText(text);

            if (!(Bold || Italic || Underline) || string.IsNullOrEmpty(text))
            {
                return;
            }

            TargetApp.SelectText(text);
            if (Bold)
            {
                TargetApp.ToggleBoldOnSelection();
            }
            if (Italic)
            {
                TargetApp.ToggleItalicOnSelection();
            }
            if (Underline)
            {
                TargetApp.ToggleUnderlineOnSelection();
            }
            TargetApp.UnselectText();
        }
    }
}
