/*
 * Pairs a MacroApplication with a checked flag for binding. Both properties raise change
 * notifications when set. The constructor stores its arguments without notifying, and the flag
 * starts unchecked unless the caller says otherwise.
 */
using ApplicationInterfaceLib.Core.Macros;
using WelreVan.Common;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor
{
    public class MacroApplicationViewModel : BaseViewModel
    {
        private MacroApplication _application;

        private bool _isChecked;

        public MacroApplicationViewModel(MacroApplication application, bool isChecked = false)
        {
            _application = application;
            _isChecked = isChecked;
        }

        public MacroApplication Application
        {
            get
            {
                return _application;
            }
            set
            {
                _application = value;
                NotifyPropertyChanged(nameof(Application));
            }
        }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                NotifyPropertyChanged(nameof(IsChecked));
            }
        }
    }
}
