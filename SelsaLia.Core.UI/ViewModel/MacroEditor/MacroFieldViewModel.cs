using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor
{
    /// <summary>
    /// A command field with a button that asks for restrictions (where it applies) to be added;
    /// the owner of the field answers AddRestrictions.
    /// </summary>
    public class MacroFieldViewModel : BaseViewModel
    {
        public event EventHandler AddRestrictions;

        public ICommand AddRestrictionsCommand => new Command(() => AddRestrictions?.Invoke(this, EventArgs.Empty));
    }
}
