/*
 * A Picker subclass whose list holds DropDownItem objects rather than strings. It declares its own
 * SelectedIndex, SelectedItem and ItemsSource bindable properties, plus Items and
 * SelectedIndexChanged, which hide the Picker members of the same names. Setting ItemsSource
 * subscribes to its change events and copies it into Items. Later adds and removes are mirrored
 * item by item; any other action triggers a full copy. SelectedIndex and SelectedItem drive each
 * other, and the loop ends once SetValue sees an unchanged value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using ApplicationControl.Core;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SelsaLia.Core.UI.Element
{
    public class DropDown : Picker
    {
        public static readonly BindableProperty PlaceholderTextProperty =
            BindableProperty.Create(
                nameof(PlaceholderText),
                typeof(string),
                typeof(DropDown));
        public static readonly BindableProperty NoFormatTitleProperty =
            BindableProperty.Create(
                nameof(NoFormatTitle),
                typeof(bool),
                typeof(DropDown), false);
        /// <summary>
        /// Defaults to -1, meaning no selection. It is two-way, so a bound view model both sets it
        /// and receives user changes. Values are coerced before the change callback runs.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(
                nameof(SelectedIndex),
                typeof(int),
                typeof(DropDown),
                -1,
                BindingMode.TwoWay,
                propertyChanged: OnSelectedIndexChanged,
                coerceValue: CoerceSelectedIndex);
        /// <summary>
        /// Two-way. Setting it looks the item up and moves SelectedIndex to match.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(
                nameof(SelectedItem),
                typeof(object),
                typeof(DropDown),
                default(object),
                BindingMode.TwoWay,
                propertyChanged: OnSelectedItemChanged);
        /// <summary>
        /// Only notifying lists are tracked after assignment. A plain list is copied once and later
        /// edits to it are not seen.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                nameof(ItemsSource),
                typeof(IList),
                typeof(DropDown),
                propertyChanged: OnItemsSourceChanged);
        /// <summary>
        /// The local copy filled from ItemsSource. It is kept as the same instance and only cleared
        /// and refilled.
        /// </summary>
        public ObservableCollection<DropDownItem> Items { get; } = new ObservableCollection<DropDownItem>();

        public DropDown()
        {
        }

        public string PlaceholderText
        {
            set => SetValue(PlaceholderTextProperty, value);
            get => (string)GetValue(PlaceholderTextProperty);
        }

        public bool NoFormatTitle
        {
            set => SetValue(NoFormatTitleProperty, value);
            get => (bool)GetValue(NoFormatTitleProperty);
        }

        public int SelectedIndex
        {
            set => SetValue(SelectedIndexProperty, value);
            get => (int)GetValue(SelectedIndexProperty);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public IList<DropDownItem> ItemsSource
        {
            set => SetValue(ItemsSourceProperty, value);
            get => (IList<DropDownItem>)GetValue(ItemsSourceProperty);
        }

        private static object CoerceSelectedIndex(BindableObject bindable, object value)
        {
            var picker = (DropDown)bindable;
            // The range is based on Items, not ItemsSource. With 3 items, 7 becomes 2 and -5
            // becomes -1.
            return picker.Items == null ? -1 : ((int)value).Clamp(-1, picker.Items.Count - 1);
        }
        public event EventHandler SelectedIndexChanged;
        static void OnSelectedIndexChanged(object bindable, object oldValue, object newValue)
        {
            var dropDown = (DropDown) bindable;
            // SelectedItem is updated before the event fires, so handlers see a matching
            // SelectedIndex and SelectedItem.
            dropDown.UpdateSelectedItem();
            dropDown.SelectedIndexChanged?.Invoke(bindable, EventArgs.Empty);
        }

        static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DropDown)bindable).UpdateSelectedIndex(newValue);
        }

        void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SelectedIndex = SelectedIndex.Clamp(-1, Items.Count - 1);
            UpdateSelectedItem();
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DropDown)bindable).OnItemsSourceChanged((IList)oldValue, (IList)newValue);
        }

        void OnItemsSourceChanged(IList oldValue, IList newValue)
        {
            // The handler is removed from the old source before it is added to the new one, so
            // only the current source changes Items. A null source clears Items but leaves
            // SelectedIndex unchanged.
            if (oldValue is INotifyCollectionChanged oldSource)
            {
                oldSource.CollectionChanged -= CollectionChanged;
            }
            
            if (newValue is INotifyCollectionChanged newSource)
            {
                newSource.CollectionChanged += CollectionChanged;
            }

            if (newValue != null)
            {
                ResetItems();
            }
            else
            {
                Items.Clear();
            }
        }

        void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Replace, Move and Reset all fall through to a full rebuild. Rebuilding is slower but
            // keeps Items equal to the source.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddItems(e);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveItems(e);
                    break;
                default:
                    ResetItems();
                    break;
            }
        }

        void AddItems(NotifyCollectionChangedEventArgs e)
        {
            
            UiThreadUtil.Invoke(() =>
            {
                // A negative start index means appending. For example, NewStartingIndex 1 with
                // items A and B inserts A at 1 and B at 2, keeping their order.
                var idx = e.NewStartingIndex < 0 ? Items.Count : e.NewStartingIndex;
                foreach (var item in e.NewItems)
                {
                    Items.Insert(idx++,(DropDownItem)item);
                }
            });
        }

        void RemoveItems(NotifyCollectionChangedEventArgs e)
        {
            UiThreadUtil.Invoke(() =>
            {
                // The index is not advanced, because each RemoveAt shifts later items down.
                // OldStartingIndex 2 with two old items removes the items first at positions 2 and
                // 3. Without a valid index, each item is removed by DropDownItem equality.
                var idx = e.OldStartingIndex;
                foreach (var item in e.OldItems)
                {
                    if (idx >= 0 && idx < Items.Count)
                    {
                        Items.RemoveAt(idx);
                    }
                    else
                    {
                        Items.Remove((DropDownItem)item);
                    }
                }
            });
            
        }

        void ResetItems()
        {
            // A null source is handled by OnItemsSourceChanged clearing Items, so this returns
            // early.
            if (ItemsSource == null)
            {
                return;
            }

            Items.Clear();
            foreach (var item in ItemsSource)
            {
                Items.Add(item);
            }
            // Bounds SelectedIndex to the new contents and re-derives SelectedItem from it.
            SelectedIndex = SelectedIndex.Clamp(-1, Items.Count - 1);
            UpdateSelectedItem();
        }

        void UpdateSelectedIndex(object selectedItem)
        {
            // Matching uses DropDownItem.Equals, that is Title and Value. The resulting index then
            // goes through coercion like any other set.
            SelectedIndex = ItemsSource != null
                ? ItemsSource.IndexOf(x => x.Equals(selectedItem))
                : Items.IndexOf(x => x.Equals(selectedItem));
        }

        void UpdateSelectedItem()
        {
            // -1 clears SelectedItem. Any other index reads the same list that UpdateSelectedIndex
            // searched, so the two stay aligned.
            if (SelectedIndex == -1)
            {
                SelectedItem = null;
            }
            else
            {
                SelectedItem = ItemsSource != null
                    ? ItemsSource[SelectedIndex]
                    : Items[SelectedIndex];
            }
        }

        /// <summary>
        /// A typed view over Value. The getter casts, so it fails if Value holds a different type.
        /// </summary>
        public class DropDownItem<T>: DropDownItem
        {
            public DropDownItem() : base()
            {
            }

            public T Value
            {
                set => base.Value = value;
                get => (T)base.Value;
            }
        }
        public class DropDownItem
        {
            public object Value { get; set; }
            public string Title { get; set; }
            public string SubTitle { get; set; }
            public string Image { get; set; }
            public bool ParseTag { get; set; } = true;
            public bool MultiLine { get; set; } = true;
            public Color TitleFontColor { get; set; } = Xamarin.Forms.Color.Black;
            public Color SubTitleFontColor { get; set; } = Xamarin.Forms.Color.LightGray;
            public Font? TitleFont { get; set; } = null;
            public Font? SubTitleFont { get; set; } = null;
            /// <summary>
            /// Two items are equal when they have the same Title string and the same Value
            /// reference according to object ==. Other fields are ignored here.
            /// </summary>
            public override bool Equals(object obj)
            {
                return Equals(obj as DropDownItem);
            }

            public bool Equals(DropDownItem other)
            {
                return other != null &&
                       other.Title == Title &&
                       other.Value == Value;
            }

            public override int GetHashCode()
            {
                // Combines Value, Title, SubTitle, Image and MultiLine with a multiply-and-add
                // step for each.
                var hashCode = -963278680;
                hashCode = hashCode * -1521134295 + EqualityComparer<object>.Default.GetHashCode(Value);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Title);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SubTitle);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Image);
                hashCode = hashCode * -1521134295 + MultiLine.GetHashCode();
                return hashCode;
            }
        }
     
    }
}
