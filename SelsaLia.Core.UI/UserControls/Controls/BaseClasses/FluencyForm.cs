using System;
using ApplicationControl.Core.UI;

namespace SelsaLia.Core.UI.UserControls.Controls.BaseClasses
{
    /// <summary>
    /// A window that a view model drives (IRequiresView): it follows the window's activation to
    /// switch voice commands and closes it when done.
    /// </summary>
    public abstract class FluencyForm : IFluencyForm
    {
        public abstract event EventHandler Activated;

        public abstract event EventHandler Deactivated;

        public abstract event EventHandler Closed;

        public abstract bool IsActive { get; }

        public abstract IntPtr Handle { get; }

        public abstract void Close();

        public T GetWrappedInstanceAs<T>() where T : class
        {
            return this as T;
        }
    }
}
