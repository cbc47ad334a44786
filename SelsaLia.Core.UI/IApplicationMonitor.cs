namespace SelsaLia.Core.UI
{
    public interface IApplicationMonitor
    {
        /// <summary>
        /// The interface offers no way to stop monitoring once started.
        /// </summary>
        void Start();
    }
}
