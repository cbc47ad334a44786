using System;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    /// <summary>
    /// Button of the pill's tray menus. The platform renderer tracks the pointer and reports it
    /// through RaiseMouseEntered and RaiseMouseExited.
    /// </summary>
    public class TrayButton : Button
    {
        public event EventHandler MouseEntered;
        public event EventHandler MouseExited;

        /// <summary>
        /// With no subscribers each call does nothing.
        /// </summary>
        public void RaiseMouseEntered()
        {
            MouseEntered?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseMouseExited()
        {
            MouseExited?.Invoke(this, EventArgs.Empty);
        }
    }
}
