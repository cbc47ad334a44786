using System.Runtime.InteropServices;

namespace FDScriptingContract.Interactions
{
    /// <summary>
    /// Timer, please use this so we can do proper clean up when a script finish execution
    /// </summary>
    [ComVisible(true)]
    public interface IScriptTimer
    {
        /// <summary>
        /// The callback is identified by name, so the name must match a function the script
        /// defines.
        /// </summary>
        string CallbackName { get; set; }

        /// <summary>
        /// Dispose is declared directly on the interface, so scripts can call it by name.
        /// </summary>
        void Dispose();
        /// <summary>
        /// The meaning of period, such as its units, is up to the implementation.
        /// </summary>
        void Start(int period);
        void Stop();
    }
}
