/*
 * Keeps a cell's context-menu items in step with the cell. The MenuItems collection is created and
 * subscribed on first read. Each add, remove or reset then gives every item the cell's current
 * BindingContext and raises a change for HasMenuItems. A later BindingContext change is pushed to
 * the items only while HasMenuItems is true.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using WelreVan.Common;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class ContextualViewCell : ViewCell
    {
        private ObservableCollection<ExtendedMenuItem> _menuItems;
        public ObservableCollection<ExtendedMenuItem> MenuItems
        {
            get
            {
                // Lazy creation means HasMenuItems stays false, and no handler exists, until
                // something reads MenuItems.
                if (_menuItems is null)
                {
                    _menuItems = new ObservableCollection<ExtendedMenuItem>();
                    _menuItems.CollectionChanged += OnMenuItemsChanged;
                }
                return _menuItems;
            }
        }

        private void OnMenuItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every item is rebound, not just the new ones, so items stay consistent however the
            // collection changed.
            for (var i = 0; i < _menuItems.Count; i++)
                SetInheritedBindingContext(_menuItems[i], BindingContext);
            OnPropertyChanged(nameof(HasMenuItems));
        }

        /// <summary>
        /// Also false while the cell is disabled, so a disabled cell does not push a new context to
        /// its items.
        /// </summary>
        public bool HasMenuItems => _menuItems != null && _menuItems.Count > 0 && IsEnabled == true;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (HasMenuItems)
                for (var i = 0; i < _menuItems.Count; i++)
                    SetInheritedBindingContext(_menuItems[i], BindingContext);
        }
    }
}
