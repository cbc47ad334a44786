/*
 * Callback signature for showing the add-word dialog with correction data and a DDUserWord.
 */
using SelsaLia.Core.Dictionary;

namespace SelsaLia.Core.Correction
{
    public delegate void ShowAddWordDialogHandler(CorrectionData correctionData, DDUserWord ddUserWord);
}
