/*
 * An Entry with two-way FdKeyString and HasErrors properties, so a view model can both set and
 * read them back. It also turns focus changes into a pair of events: DisableRecordingAndMappings
 * when the box gains focus and EnableRecordingAndMappings when it loses it. Its four plain options
 * are ordinary properties and are not read by this class.
 */
using System;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class MacroKeyMapTextBox : Entry
    {
        /// <summary>
        /// Two-way, and defaults to an empty string rather than null.
        /// </summary>
        public static BindableProperty FdKeyStringProperty = BindableProperty.Create(nameof(FdKeyString),
            typeof(string), typeof(MacroKeyMapTextBox), string.Empty, BindingMode.TwoWay);

        /// <summary>
        /// AllowMultipleKeys defaults to true. It and the three options below are plain CLR
        /// properties, so XAML can set them directly but they cannot be bound.
        /// </summary>
        public bool AllowMultipleKeys { get; set; } = true;

        public bool AllowNonKeyboard { get; set; }

        public bool SpaceForImage { get; set; }

        public bool EncloseInScrollView { get; set; }

        public string FdKeyString
        {
            get => (string)GetValue(FdKeyStringProperty);
            set => SetValue(FdKeyStringProperty, value);
        }

        /// <summary>
        /// A two-way error flag, false by default; nothing in this class sets it.
        /// </summary>
        public static BindableProperty HasErrorsProperty = BindableProperty.Create(nameof(HasErrors), typeof(bool),
            typeof(MacroKeyMapTextBox), default(bool), BindingMode.TwoWay);

        public bool HasErrors
        {
            get => (bool)GetValue(HasErrorsProperty);
            set => SetValue(HasErrorsProperty, value);
        }

        public event EventHandler EnableRecordingAndMappings;
        public event EventHandler DisableRecordingAndMappings;

        /// <summary>
        /// As with KeyMapTextBox, recording and mappings pause while keys are captured here, so a
        /// captured key does not also start dictation or run its mapping.
        /// </summary>
        public MacroKeyMapTextBox()
        {
            // Every Focused raises Disable and every Unfocused raises Enable, with this control as
            // the sender. The null-conditional calls make both a no-op when nothing is subscribed.
            Focused += (s, a) => DisableRecordingAndMappings?.Invoke(this, EventArgs.Empty);
            Unfocused += (s, a) => EnableRecordingAndMappings?.Invoke(this, EventArgs.Empty);
        }
    }
}
