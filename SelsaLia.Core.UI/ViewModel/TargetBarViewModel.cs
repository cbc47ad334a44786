using System;
using System.Windows.Input;
using DesktopDictation.DictationTarget;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel
{
    /// <summary>
    /// View model of the bar under the pill that names the fixed dictation target. The name comes
    /// from the text-field monitor each time a target is set or cleared; ClearTarget asks the
    /// owner of the bar (the pill) to clear it.
    /// </summary>
    public class TargetBarViewModel : BaseViewModel
    {
        private string _targetName;
        private bool _isTargetSet;
        private bool _nearTop;
        private bool _nearRight;
        private bool _nearLeft;

        /// <summary>
        /// Raised by ClearTarget, from the X button or the voice command.
        /// </summary>
        public event Action ClearTargetRequested;

        public TargetBarViewModel(IApplicationTextFieldMonitor textFieldMonitor)
        {
            textFieldMonitor.TargetSet += TextFieldMonitor_TargetSet;
            ClearTarget = new Command(() => ClearTargetRequested?.Invoke());
        }

        public ICommand ClearTarget { get; }

        /// <summary>
        /// The target's description: its window title, else its process name.
        /// </summary>
        public string TargetName
        {
            get => _targetName;
            private set
            {
                _targetName = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsTargetSet
        {
            get => _isTargetSet;
            private set
            {
                _isTargetSet = value;
                NotifyPropertyChanged();
            }
        }

        public bool NearTop
        {
            get => _nearTop;
            set
            {
                _nearTop = value;
                NotifyPropertyChanged();
            }
        }

        public bool NearRight
        {
            get => _nearRight;
            set
            {
                _nearRight = value;
                NotifyPropertyChanged();
            }
        }

        public bool NearLeft
        {
            get => _nearLeft;
            set
            {
                _nearLeft = value;
                NotifyPropertyChanged();
            }
        }

        private void TextFieldMonitor_TargetSet(IApplicationTextFieldMonitor appTextFieldMonitor, IAppWindow targetAppWindow, string targetDescription)
        {
            IsTargetSet = targetAppWindow != null;
            TargetName = targetAppWindow != null ? targetDescription : string.Empty;
        }
    }
}
