using HidControl;

namespace SelsaLia.Core.UI.ViewModel.Mapping
{
    /// <summary>
    /// The binding context a KeyMapTextBox needs: it gives the HID handler whose button presses the
    /// box captures as triggers.
    /// </summary>
    public interface IKeyMapTextBoxViewModel
    {
        IHidHandler GetHidHandler();
    }
}
