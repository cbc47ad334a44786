using System;

namespace SelsaLia.Core.UI.ViewModel
{
    /// <summary>
    /// One specialty in the specialty list, and whether it is the chosen one.
    /// </summary>
    public class SpecialtyItemViewModel : BaseViewModel
    {
        public event EventHandler Selected;

        public SpecialtyItemViewModel(SelsaLia.Core.Specialty.Specialty specialty)
        {
            Specialty = specialty;
        }

        public SelsaLia.Core.Specialty.Specialty Specialty { get; }

        public string Name => Specialty.Name;

        private bool _isSpecialtySelected;
        public bool IsSpecialtySelected
        {
            get { return _isSpecialtySelected; }
            set
            {
                // Setting the current value again raises neither the change notification nor
                // Selected.
                if (_isSpecialtySelected == value)
                {
                    return;
                }

                _isSpecialtySelected = value;
                NotifyPropertyChanged(nameof(IsSpecialtySelected));
                // Selected fires only on becoming selected, after the change notification;
                // deselecting raises nothing.
                if (value)
                {
                    Selected?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
