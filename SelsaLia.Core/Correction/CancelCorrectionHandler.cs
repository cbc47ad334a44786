/*
 * Callback signature for cancelling a correction, given its correction data.
 */
namespace SelsaLia.Core.Correction
{
    public delegate void CancelCorrectionHandler(CorrectionData correctionData);
}
