/*
 * Extends Entry to carry the data for an auto-complete text field: a bindable list of candidate
 * items, the selected item and a two-way error flag. Each item holds display text, optional
 * aliases, a group name and an arbitrary tag. Items also cache lower-cased forms of the text and
 * aliases, both whole and split on spaces; no matching happens in this class itself. When
 * SelectedItem changes to a non-null item, the entry's Text is overwritten with that item's text.
 * SelectionChanged fires only when some caller invokes NotifySelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class AutoCompleteTextView : Entry
    {
        /// <summary>
        /// A candidate entry; Text is required by both cached lookups, and Tag lets callers attach
        /// any object to the item.
        /// </summary>
        public class AutoCompleteDataItem
        {
            public object Tag { get; set; }

            public string Text { get; set; }

            public string GroupName { get; set; }

            public string[] Alias { get; set; }

            /// <summary>
            /// The lower-cased list is built once, on the first read, and never rebuilt, so later
            /// changes to Text or Alias are not reflected. A null Text throws here. For example,
            /// Text "New York" with Alias ["NYC"] yields ["new york", "nyc"].
            /// </summary>
            private string[] _lowerText;
            public string[] ToLowerText {
                get {
                    if (_lowerText == null) {
                        var list = new List<string>();
                        list.Add(Text.ToLower());
                        if (Alias != null) {
                            foreach (var item in Alias) {
                                list.Add(item.ToLower());
                            }
                        }
                        _lowerText = list.ToArray();
                    }
                    return _lowerText;
                }
            }

            /// <summary>
            /// Same one-time caching, but every string is split on single spaces. "New York" with
            /// alias "NYC" gives ["new", "york", "nyc"]. Doubled spaces produce empty entries: "a
            /// b" gives ["a", "", "b"].
            /// </summary>
            private string[] _lowerTextSplit;
            public string[] ToLowerTextSplit {
                get {
                    if (_lowerTextSplit == null) {
                        var list = new List<string>();
                        list.AddRange(Text.ToLower().Split(' '));
                        if (Alias != null) {
                            foreach (var item in Alias) {
                                list.AddRange(item.ToLower().Split(' '));
                            }
                        }
                        _lowerTextSplit = list.ToArray();
                    }
                    return _lowerTextSplit;
                }
            }

            public AutoCompleteDataItem()
            {
            }

            public AutoCompleteDataItem(string text)
            {
                Text = text;
            }

            /// <summary>
            /// Returning Text makes the item show its display text wherever it is converted to a
            /// string.
            /// </summary>
            public override string ToString()
            {
                return Text;
            }
        }

        /// <summary>
        /// Registered with CreateAttached under the name "AutoCompleteTextView" rather than
        /// "Items", so change notifications for Items carry that name.
        /// </summary>
        public static readonly BindableProperty ItemsProperty = BindableProperty.CreateAttached("AutoCompleteTextView", typeof(IEnumerable<AutoCompleteDataItem>), typeof(AutoCompleteTextView),
                                                                                                                     null, defaultBindingMode: BindingMode.OneWay);
        


        public IEnumerable<AutoCompleteDataItem> Items
        {
            get { return (IEnumerable<AutoCompleteDataItem>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(AutoCompleteDataItem), typeof(AutoCompleteTextView), null, defaultBindingMode: BindingMode.OneWay);

        public AutoCompleteDataItem SelectedItem
        {
            get { return (AutoCompleteDataItem)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
        
        /// <summary>
        /// Compares against the registered name "SelectedItem". A null selection leaves the current
        /// Text untouched. Assigning Text goes through Entry, so its own text-change handling runs
        /// as well.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == SelectedItemProperty.PropertyName) {
                if (SelectedItem != null) {
                    Text = SelectedItem.Text;
                }
            }
        }

        public event EventHandler<EventArgs> SelectionChanged;
        /// <summary>
        /// Raises SelectionChanged with empty args; nothing here calls it, so the caller decides
        /// when a selection counts as made.
        /// </summary>
        public void NotifySelectionChanged()
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// TwoWay by default, so a binding can write the error state back to its source without an
        /// explicit mode.
        /// </summary>
        public static BindableProperty HasErrorsProperty = BindableProperty.Create("HasErrors", typeof(bool), typeof(AutoCompleteTextView), false, BindingMode.TwoWay);

        public bool HasErrors
        {
            get { return (bool)GetValue(HasErrorsProperty); }
            set { SetValue(HasErrorsProperty, value); }
        }
    }
}
