using System.Reflection;
using System.Windows.Input;
using ApplicationControl.Core.Recording;
using SelsaLia.Core.Correction;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.ViewModel.Dictionary;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel
{
    /// <summary>
    /// The spelling window: the spelling keyboard of the dictionary's spell-mode overlay, whose
    /// spelled text Save writes over the selection the correction data was taken from.
    /// </summary>
    public class SpellModePageViewModel : SpellModeOverlayViewModel
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public CorrectionData CorrectionData { get; }

        public SpellModePageViewModel(CorrectionData correctionData, DictationResultManager dictationResultManager, IRecordingControl recordingControl)
            : base(dictationResultManager, recordingControl)
        {
            CorrectionData = correctionData;
        }

        /// <summary>
        /// The target window is focused before the text goes in, as after a correction; empty
        /// spelled text leaves the target as it is. The window closes either way.
        /// </summary>
        public ICommand Save => new Command(() =>
        {
            _log.Info("Spell mode saved");
            CorrectionData.CorrectedText = SpellText;
            CorrectionData.InsertIntoTargetApp = !string.IsNullOrEmpty(SpellText);
            CorrectionData.TargetAppWin?.Focus();
            CorrectionData.InsertOrCancelCorrection();
            ClosePage.Execute(null);
        });
    }
}
