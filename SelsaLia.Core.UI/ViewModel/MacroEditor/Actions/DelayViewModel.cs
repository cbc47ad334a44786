using System.Globalization;
using ApplicationInterfaceLib.Core.Macros;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor.Actions
{
    /// <summary>
    /// Editor state for a wait step: either a time in seconds, or until a window with a title
    /// opens, waiting at most DelayForWindow seconds. Times are edited as text; the validator
    /// checks them.
    /// </summary>
    public class DelayViewModel : BaseActionViewModel
    {
        private const NumberStyles Numbers = NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands;

        private DelayType? _delayType = ApplicationInterfaceLib.Core.Macros.DelayType.Simple;
        private string _delayStrForGui;
        private string _delayForWindow;
        private string _windowTitle;
        private bool _failWhenWindowNotFound;

        public DelayViewModel() : this(null)
        {
        }

        public DelayViewModel(ActionWait action)
        {
            if (action != null)
            {
                DelayType = action.Type;
                DelayStrForGUI = (action.TimeInMilliseconds / 1000.0).ToString(CultureInfo.InvariantCulture);
                DelayForWindow = action.TimeInSecondsForWindow.ToString(CultureInfo.InvariantCulture);
                WindowTitle = action.WindowTitles;
                FailWhenWindowNotFound = action.FailWhenWindowNotFound;
                ParameterName = action.ParameterName;
                ParameterValue = action.ParameterValue;
            }
            IsDirty = false;
        }

        public DelayType? DelayType
        {
            get => _delayType;
            set
            {
                if (_delayType == value)
                    return;
                _delayType = value;
                NotifyPropertyChanged(nameof(DelayType));
                NotifyPropertyChanged(nameof(WaitForWindow));
                IsDirty = true;
            }
        }

        /// <summary>
        /// Switches between waiting for a window and waiting a time.
        /// </summary>
        public bool WaitForWindow
        {
            get => DelayType == ApplicationInterfaceLib.Core.Macros.DelayType.UntilWindowOpen;
            set => DelayType = value ? ApplicationInterfaceLib.Core.Macros.DelayType.UntilWindowOpen : ApplicationInterfaceLib.Core.Macros.DelayType.Simple;
        }

        /// <summary>
        /// The time to wait in seconds, as typed.
        /// </summary>
        public string DelayStrForGUI
        {
            get => _delayStrForGui;
            set
            {
                if (_delayStrForGui == value)
                    return;
                _delayStrForGui = value;
                NotifyPropertyChanged(nameof(DelayStrForGUI));
                NotifyPropertyChanged(nameof(Delay));
                IsDirty = true;
            }
        }

        /// <summary>
        /// The time to wait in milliseconds; 0 while the text is not a number.
        /// </summary>
        public double Delay
        {
            get
            {
                double.TryParse(DelayStrForGUI, Numbers, CultureInfo.InvariantCulture, out double seconds);
                return seconds * 1000;
            }
        }

        /// <summary>
        /// The longest time to wait for the window in seconds, as typed.
        /// </summary>
        public string DelayForWindow
        {
            get => _delayForWindow;
            set
            {
                if (_delayForWindow == value)
                    return;
                _delayForWindow = value;
                NotifyPropertyChanged(nameof(DelayForWindow));
                IsDirty = true;
            }
        }

        public string WindowTitle
        {
            get => _windowTitle;
            set
            {
                if (_windowTitle == value)
                    return;
                _windowTitle = value;
                NotifyPropertyChanged(nameof(WindowTitle));
                IsDirty = true;
            }
        }

        public bool FailWhenWindowNotFound
        {
            get => _failWhenWindowNotFound;
            set
            {
                if (_failWhenWindowNotFound == value)
                    return;
                _failWhenWindowNotFound = value;
                NotifyPropertyChanged(nameof(FailWhenWindowNotFound));
                IsDirty = true;
            }
        }

        /// <summary>
        /// Whole seconds; 0 while the text is not a number.
        /// </summary>
        public int GetDelayForWindowInSeconds()
        {
            double.TryParse(DelayForWindow, Numbers, CultureInfo.InvariantCulture, out double seconds);
            return (int)seconds;
        }

        public override object Clone()
        {
            return new DelayViewModel
            {
                DelayType = DelayType,
                DelayStrForGUI = DelayStrForGUI,
                DelayForWindow = DelayForWindow,
                WindowTitle = WindowTitle,
                FailWhenWindowNotFound = FailWhenWindowNotFound,
                ParameterName = ParameterName,
                ParameterValue = ParameterValue,
                AdvancedMode = AdvancedMode
            };
        }

        public override string[] GetValidatedProperties()
        {
            return new[] { nameof(DelayStrForGUI), nameof(DelayForWindow), nameof(WindowTitle) };
        }
    }
}
