namespace SelsaLia.Core.UI
{
    /// <summary>
    /// A page that may hold unsaved changes at sign-out; it is closed with ForceClose, without asking.
    /// </summary>
    public interface IFluencyFormLogoutBlocker
    {
        bool HasUnsavedChanges();

        void ForceClose();
    }
}
