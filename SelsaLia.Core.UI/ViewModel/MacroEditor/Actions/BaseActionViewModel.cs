using System;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor.Actions
{
    /// <summary>
    /// Base of the command editor's step view models: the step's number, focus and highlight, its
    /// parameter, its read-only and advanced modes, and whether it was edited.
    /// </summary>
    public abstract class BaseActionViewModel : BaseViewModel, ICloneable
    {
        private bool _isDirty;
        private bool _advancedMode;
        private bool _isReadOnly;
        private bool _focus;
        private string _sequence;
        private string _parameterName;
        private string _parameterValue;
        private string _commentImageSource;

        /// <summary>
        /// Raised with true whenever the step is edited.
        /// </summary>
        public event EventHandler<bool> IsDirtyChanged;

        /// <summary>
        /// Asks the list showing the steps to redraw, for a change that alters a step's size.
        /// </summary>
        public event Action RefreshList;

        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                var changed = _isDirty != value;
                _isDirty = value;
                if (value || changed)
                {
                    IsDirtyChanged?.Invoke(this, value);
                }
            }
        }

        public bool AdvancedMode
        {
            get => _advancedMode;
            set
            {
                _advancedMode = value;
                NotifyPropertyChanged(nameof(AdvancedMode));
            }
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                _isReadOnly = value;
                NotifyPropertyChanged(nameof(IsReadOnly));
            }
        }

        /// <summary>
        /// The focused step is the highlighted one.
        /// </summary>
        public bool Focus
        {
            get => _focus;
            set
            {
                _focus = value;
                NotifyPropertyChanged(nameof(Focus));
                NotifyPropertyChanged(nameof(HighlightedColor));
            }
        }

        public Color HighlightedColor => Focus ? Color.FromHex("#d6eaff") : Color.Transparent;

        /// <summary>
        /// The step's number in the command; comments have none.
        /// </summary>
        public string Sequence
        {
            get => _sequence;
            set
            {
                _sequence = value;
                NotifyPropertyChanged(nameof(Sequence));
            }
        }

        public string CommentImageSource
        {
            get => _commentImageSource;
            set
            {
                _commentImageSource = value;
                NotifyPropertyChanged(nameof(CommentImageSource));
            }
        }

        /// <summary>
        /// The variable (name and value) the step sets while it runs (advanced mode).
        /// </summary>
        public string ParameterName
        {
            get => _parameterName;
            set
            {
                if (_parameterName == value)
                    return;
                _parameterName = value;
                NotifyPropertyChanged(nameof(ParameterName));
                IsDirty = true;
            }
        }

        public string ParameterValue
        {
            get => _parameterValue;
            set
            {
                if (_parameterValue == value)
                    return;
                _parameterValue = value;
                NotifyPropertyChanged(nameof(ParameterValue));
                IsDirty = true;
            }
        }

        public void GiveImmediateFocus()
        {
            Focus = true;
        }

        public void NotifyListRefresh()
        {
            RefreshList?.Invoke();
        }

        /// <summary>
        /// A copy of the step as it is edited now.
        /// </summary>
        public abstract object Clone();

        /// <summary>
        /// The properties the step's validator checks.
        /// </summary>
        public abstract string[] GetValidatedProperties();
    }
}
