using System;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    /// <summary>
    /// Editor shown by the platform renderer as a native scrolling text view. The renderer copies
    /// the native selection into SelectedTextRange and moves the native selection when it is set.
    /// </summary>
    public class NativeText : Editor
    {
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

        public static readonly BindableProperty SelectedTextRangeProperty =
            BindableProperty.Create(nameof(SelectedTextRange), typeof(Range), typeof(NativeText), new Range());

        /// <summary>
        /// Read once, when the renderer builds the native view.
        /// </summary>
        public static readonly BindableProperty ShowLineNumbersProperty =
            BindableProperty.Create(nameof(ShowLineNumbers), typeof(bool), typeof(NativeText), false);

        public Range SelectedTextRange
        {
            get => (Range)GetValue(SelectedTextRangeProperty);
            set => SetValue(SelectedTextRangeProperty, value);
        }

        public bool ShowLineNumbers
        {
            get => (bool)GetValue(ShowLineNumbersProperty);
            set => SetValue(ShowLineNumbersProperty, value);
        }

        public event EventHandler KeyDown;

        /// <summary>
        /// Called by the renderer for each key pressed in the native view; subscribers get empty
        /// event args.
        /// </summary>
        public void OnKeyDown()
        {
            KeyDown?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler RefreshSpellCheckLayer;

        /// <summary>
        /// Called by the renderer when the text scrolls, after it has cleared the effects, so
        /// subscribers can lay the spell-check underlines again.
        /// </summary>
        public void RedrawSpellCheckLayer()
        {
            RefreshSpellCheckLayer?.Invoke(this, EventArgs.Empty);
        }
    }
}
