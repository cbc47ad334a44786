using System.ComponentModel;

namespace SelsaLia.Core.Macros
{
    /// <summary>
    /// A command variable (name and value) in the command editor. While it is being edited the
    /// new value is kept in ValueEdit until it is committed.
    /// </summary>
    public class Variable : INotifyPropertyChanged
    {
        private string _value;
        private string _valueEdit;
        private bool _currentlyBeingEdited;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Key { get; set; }

        public string Value
        {
            get => _value;
            set { _value = value; OnPropertyChanged(nameof(Value)); }
        }

        public string ValueEdit
        {
            get => _valueEdit;
            set { _valueEdit = value; OnPropertyChanged(nameof(ValueEdit)); }
        }

        public bool CurrentlyBeingEdited
        {
            get => _currentlyBeingEdited;
            set { _currentlyBeingEdited = value; OnPropertyChanged(nameof(CurrentlyBeingEdited)); }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
