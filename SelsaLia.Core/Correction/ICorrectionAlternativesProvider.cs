namespace SelsaLia.Core.Correction
{
    /// <summary>
    /// Offers other texts for a selection being corrected, from the selection and the text around
    /// it.
    /// </summary>
    public interface ICorrectionAlternativesProvider
    {
        /// <summary>
        /// At most altN alternatives, best first.
        /// </summary>
        string[] GetAlternatives(string leftContext, string selectedText, string rightContext, int altN);
    }
}
