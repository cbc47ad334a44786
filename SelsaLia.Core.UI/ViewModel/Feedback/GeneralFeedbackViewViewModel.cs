/*
 * Holds the state of a general feedback form: a message, a yes/no radio pair that starts on No,
 * and a contact-permission flag, with drop-down options for that choice. Message and the radio
 * properties notify bindings on each set, the permission flag does not, and disposal only records
 * a flag.
 */
using System;
using System.Collections.Generic;
using static SelsaLia.Core.UI.Element.DropDown;

namespace SelsaLia.Core.UI.ViewModel.Feedback
{
    public class GeneralFeedbackViewViewModel : BaseViewModel
    {
        private string _message;
        private bool _yesRadioButtonChecked;
        /// <summary>
        /// No starts checked so the pair opens with an answer; each setter below changes and
        /// announces only its own property.
        /// </summary>
        private bool _noRadioButtonChecked = true;

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                NotifyPropertyChanged(nameof(Message));
            }
        }

        public bool YesRadioButtonChecked
        {
            get
            {
                return _yesRadioButtonChecked;
            }
            set
            {
                _yesRadioButtonChecked = value;
                NotifyPropertyChanged(nameof(YesRadioButtonChecked));
            }
        }

        public bool NoRadioButtonChecked
        {
            get
            {
                return _noRadioButtonChecked;
            }
            set
            {
                _noRadioButtonChecked = value;
                NotifyPropertyChanged(nameof(NoRadioButtonChecked));
            }
        }

        private bool _contactPermissionChecked = false;

        private bool _disposed;

        public GeneralFeedbackViewViewModel()
        {
        }

        public bool ContactPermissionChecked
        {
            get
            {
                return _contactPermissionChecked;
            }
            set
            {
                // Unlike the other setters this one raises no NotifyPropertyChanged, so
                // HasContactPermission, which just reads this value, is not re-announced either.
                _contactPermissionChecked = value;
            }
        }

        public bool HasContactPermission
        {
            get
            {
                return ContactPermissionChecked;
            }
        }

        public List<DropDownItem> ContactPermissionOptions
        {
            get
            {
                // A new list is built on every read, pairing the titles Yes and No with the Values
                // true and false.
                List<DropDownItem> dropDownItems = new List<DropDownItem>
                {
                    new DropDownItem
                    {
                        Title = "Yes",
                        Value = true
                    },
                    new DropDownItem
                    {
                        Title = "No",
                        Value = false
                    },

                };

                return dropDownItems;
            }
        }

        public void Dispose()
        {
            // Runs the managed cleanup path, then tells the GC that no finalizer call is needed
            // for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the disposing path sets _disposed, and a second call finds it already true and
            // does nothing more.
            if (disposing)
            {
                if (!_disposed)
                {
                    _disposed = true;
                }
            }
        }
    }
}
