/*
 * Keeps an observable collection of view models and relays changes in their validity as one
 * collection-level ItemIsValidChanged event, which the non-generic interface lets listeners
 * subscribe to without knowing T. Each insert, replace, remove or clear goes through the
 * overridden hooks. These attach or detach the collection's handlers on the item's
 * BindingValidator.IsValidChanged and PropertyChanged, so listeners only need the collection.
 * Validity changes from an item's validator are forwarded directly. Ordinary property changes are
 * forwarded only for names listed in ValidateOnTheseSubProperties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace WelreVan.Common.Core.Validation
{
    public interface IValidatableObservableCollection
    {
        event EventHandler ItemIsValidChanged;
    }

    public class ValidatableObservableCollection<T> : ObservableCollection<T>, IValidatableObservableCollection
        where T : ViewModelBase
    {
        public ValidatableObservableCollection()
        {
        }

        /// <summary>
        /// A null list gives an empty collection and null entries are skipped; items are appended
        /// through InsertItem so each one gets its handlers attached.
        /// </summary>
        public ValidatableObservableCollection(IEnumerable<T> list)
        {
            if (list == null)
            {
                return;
            }

            foreach (var item in list)
            {
                if (item != null)
                {
                    InsertItem(Items.Count, item);
                }
            }
        }

        public event EventHandler ItemIsValidChanged;

        /// <summary>
        /// Names of item properties whose change raises ItemIsValidChanged; while null, property
        /// changes raise nothing. Example: with { "Name" }, an item raising PropertyChanged for
        /// Name notifies listeners, but one for Age does not.
        /// </summary>
        public string[] ValidateOnTheseSubProperties;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);

            if (item.BindingValidator != null)
            {
                // Removing before adding keeps a single subscription when the same item is
                // inserted again.
                item.BindingValidator.IsValidChanged -= Item_IsValidChanged;
                item.BindingValidator.IsValidChanged += Item_IsValidChanged;
            }

            if (item is INotifyPropertyChanged inpc)
            {
                inpc.PropertyChanged -= NotifyOnPropertyChanged;
                inpc.PropertyChanged += NotifyOnPropertyChanged;
            }
        }

        protected override void SetItem(int index, T item)
        {
            // The replaced item is read before base.SetItem overwrites it, so its validator
            // handler can still be detached.
            var oldItem = this[index];
            base.SetItem(index, item);

            if (oldItem?.BindingValidator != null)
            {
                oldItem.BindingValidator.IsValidChanged -= Item_IsValidChanged;
            }

            if (item.BindingValidator != null)
            {
                item.BindingValidator.IsValidChanged -= Item_IsValidChanged;
                item.BindingValidator.IsValidChanged += Item_IsValidChanged;
            }

            if (item is INotifyPropertyChanged inpc)
            {
                inpc.PropertyChanged -= NotifyOnPropertyChanged;
                inpc.PropertyChanged += NotifyOnPropertyChanged;
            }
        }

        protected override void ClearItems()
        {
            foreach (var item in Items.Where(item => item != null))
            {
                if (item.BindingValidator != null)
                {
                    item.BindingValidator.IsValidChanged -= Item_IsValidChanged;
                }

                if (item is INotifyPropertyChanged inpc)
                {
                    inpc.PropertyChanged -= NotifyOnPropertyChanged;
                }
            }

            base.ClearItems();
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);

            if (item.BindingValidator != null)
            {
                item.BindingValidator.IsValidChanged -= Item_IsValidChanged;
            }

            if (item is INotifyPropertyChanged inpc)
            {
                inpc.PropertyChanged -= NotifyOnPropertyChanged;
            }
        }

        private void Item_IsValidChanged(object sender, EventArgs eventArgs)
        {
            // Nothing is raised while the collection holds no items.
            if (Items.Any())
            {
                ItemIsValidChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }

        private void NotifyOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (ValidateOnTheseSubProperties == null || ItemIsValidChanged == null)
            {
                return;
            }

            if (ValidateOnTheseSubProperties.Contains(args.PropertyName))
            {
                ItemIsValidChanged(this, System.EventArgs.Empty);
            }
        }
    }
}
