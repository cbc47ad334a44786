/*
 * Callback signature for inserting a correction string for given correction data.
 */
namespace SelsaLia.Core.Correction
{
    public delegate void InsertCorrectionHandler(CorrectionData correctionData, string correction);
}
