/*
 * Extends Editor with a bindable selection range and a line-number flag, plus two events that
 * outside code raises through OnKeyDown and RedrawSpellCheckLayer; with no subscribers, those
 * calls do nothing.
 */
using System;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class ActivityLogText : Editor
    {
        /// <summary>
        /// Holds a selection as a start offset and a length; the default is an empty selection at
        /// offset zero.
        /// </summary>
        public class Range
        {
            public int Start;
            public int Length;

            public Range(int start = 0, int length = 0)
            {
                Start = start;
                Length = length;
            }
        }

        /// <summary>
        /// Static fields shared by all editors, with this class as the declaring type.
        /// </summary>
        public static readonly BindableProperty SelectedTextRangeProperty =
            BindableProperty.Create("SelectedTextRange", typeof(Range), typeof(ActivityLogText), new Range());

        public static readonly BindableProperty ShowLineNumbersProperty =
            BindableProperty.Create("ShowLineNumbers", typeof(bool), typeof(ActivityLogText), false);

        /// <summary>
        /// The default Range passed to Create is one object shared by every editor that has not set
        /// its own, so mutating it in place would affect them all.
        /// </summary>
        public Range SelectedTextRange
        {
            get
            {
                return (Range)GetValue(SelectedTextRangeProperty);
            }

            set
            {
                // OnPropertyChanged is raised explicitly after SetValue so listeners are notified
                // even when SetValue sees the same value, such as a Range instance edited in
                // place.
                SetValue(SelectedTextRangeProperty, value);
                OnPropertyChanged("SelectedTextRange");
            }
        }

        public bool ShowLineNumbers
        {
            get
            {
                return (bool)GetValue(ShowLineNumbersProperty);
            }

            set
            {
                SetValue(ShowLineNumbersProperty, value);
                OnPropertyChanged("ShowLineNumbers");
            }
        }

        public event EventHandler KeyDown;

        public void OnKeyDown()
        {
            KeyDown?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler RefreshSpellCheckLayer;

        public void RedrawSpellCheckLayer()
        {
            RefreshSpellCheckLayer?.Invoke(this, EventArgs.Empty);
        }
    }
}
