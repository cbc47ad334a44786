namespace SelsaLia.Core.UI
{
    public interface IClosablePage
    {
        /// <summary>
        /// Returns false when the page stays open (for example the user kept unsaved changes).
        /// </summary>
        bool Close();
    }
}
