/*
 * Parses the markup string in RawText into plain text plus a list of formatted segments, and can
 * run a command found by name on the label's BindingContext. GetText first turns line-break tags
 * into newlines. It then strips hyperlink tags, and after that SemiBold, Bold and Underline tags,
 * keeping each tag's inner text. Every stripped span is recorded as a FormattedLabelText with its
 * kind, inner text and start offset. ExecuteCommandInLink is the other half: given a hyperlink's
 * command name, it looks up a matching ICommand property by reflection and runs it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class FormattedLabel : Label
    {
        /// <summary>
        /// Holds one formatted span. Text is the inner text with its tags removed. Start is its
        /// offset in the working string at the moment that pass found it. Command is the
        /// hyperlink's command name, and is empty for style tags.
        /// </summary>
        public class FormattedLabelText
        {
            /// <summary>
            /// This is a flags enum, but GetText gives each segment exactly one flag. Link has the
            /// same value as Command, so the two compare equal and cannot be told apart.
            /// </summary>
            [Flags]
            public enum FormatType : uint
            {
                Command = 0x2,
                SemiBold = 0x4,
                Bold = 0x8,
                Underline = 0x10,
                Link = Command,
                Italic = 0x20
            };

            /// <summary>
            /// Each segment gets a fresh Guid, so two segments with the same text and offset still
            /// differ by UUID.
            /// </summary>
            internal FormattedLabelText(string text, string command, int start, FormatType formatType)
            {
                this.Text = text;
                this.Command = command;
                this.Start = start;
                this.Format = formatType;
                this.UUID = Guid.NewGuid();
            }

            public string Text { get; }
            public string Command { get; }
            public int Start { get; }
            public FormatType Format { get; }
            public Guid UUID { get; }
        }

        public static readonly BindableProperty RawTextProperty = BindableProperty.Create(nameof(RawText), typeof(string), typeof(FormattedLabel), default(string), BindingMode.OneWay, propertyChanged: RawTextPropertyChanged);
        public string RawText
        {
            get => (string)GetValue(RawTextProperty);
            set => SetValue(RawTextProperty, value);
        }

        /// <summary>
        /// Runs GetText again for the new RawText. This method keeps neither the returned string
        /// nor the segment list. A bindable that is not a FormattedLabel is ignored.
        /// </summary>
        private static void RawTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            FormattedLabel label = bindable as FormattedLabel;
            List<FormattedLabelText> links = new List<FormattedLabelText>();

            if (label == null)
            {
                return;
            }

            label.GetText(out links);
        }

        /// <summary>
        /// This is a one-way flag that defaults to false; no code in this class reads it.
        /// </summary>
        public static readonly BindableProperty UnderlinedProperty = BindableProperty.Create(nameof(Underlined), typeof(bool), typeof(FormattedLabel), default(bool), BindingMode.OneWay);

        public bool Underlined
        {
            get => (bool)GetValue(UnderlinedProperty);
            set => SetValue(UnderlinedProperty, value);
        }

        public static readonly BindableProperty HoverColorProperty = BindableProperty.Create(nameof(HoverColor), typeof(Color), typeof(FormattedLabel), Color.FromHex("#0962ac"), BindingMode.OneWay);

        public Color HoverColor
        {
            get => (Color)GetValue(HoverColorProperty);
            set => SetValue(HoverColorProperty, value);
        }

        /// <summary>
        /// When RawText is null, returns null with an empty list. Otherwise each pass works on the
        /// output of the one before, in this order: line breaks, double-quoted links, single-quoted
        /// links, SemiBold, Bold, Underline.
        /// </summary>
        public string GetText(out List<FormattedLabelText> links)
        {
            links = new List<FormattedLabelText>();
            if (RawText == null)
            {
                return null;
            }

            string value = RawText;

            // string.Replace is ordinal and case-sensitive here, so only these two exact spellings
            // become "\n".
            var lineBreakXML1 = "<LineBreak />";
            value = value.Replace(lineBreakXML1, "\n");

            var lineBreakXML2 = "<LineBreak/>";
            value = value.Replace(lineBreakXML2, "\n");

            // The lazy groups capture group 1 as the command name and group 2 as the link text.
            // Because '.' does not match a newline, a link whose text spans a line break stays as
            // raw markup.
            string commandPattern = @"<Hyperlink Command=""(.*?)"">(.*?)</Hyperlink>";
            MatchCollection matches = Regex.Matches(value, commandPattern, RegexOptions.IgnoreCase);
            for (int i = 0; i < matches.Count; i++)
            {
                string search = matches[i].Groups[0].Value;
                string command = matches[i].Groups[1].Value;
                string attribute = matches[i].Groups[2].Value;
                // The matches were collected before any replacement, so each one is located again
                // in the current value. IndexOf returns the first case-insensitive occurrence.
                // Example: Press <Hyperlink Command="Save">here</Hyperlink> becomes "Press here",
                // with a segment whose Text is "here", Command is "Save" and Start is 6.
                int startIndex = value.IndexOf(search, StringComparison.CurrentCultureIgnoreCase);
                if (startIndex > -1)
                {
                    value = value.Substring(0, startIndex) + attribute + value.Substring(startIndex + search.Length);
                    links.Add(new FormattedLabelText(attribute, command, startIndex, FormattedLabelText.FormatType.Command));
                }
            }
            // The single-quoted form is tried only when value still equals RawText. That means it
            // only runs if no line-break tag and no double-quoted link changed the text.
            if (value == RawText)
            {
                string commandPatternSingleApo = @"<Hyperlink Command='(.*?)'>(.*?)</Hyperlink>";
                 // Matching against RawText is the same as matching against value here, because
                 // the guard above ensures the two are equal.
                 matches = Regex.Matches(RawText, commandPatternSingleApo, RegexOptions.IgnoreCase);
                for (int i = 0; i < matches.Count; i++)
                {
                    string search = matches[i].Groups[0].Value;
                    string command = matches[i].Groups[1].Value;
                    string attribute = matches[i].Groups[2].Value;
                    int startIndex = value.IndexOf(search, StringComparison.CurrentCultureIgnoreCase);
                    if (startIndex > -1)
                    {
                        value = value.Substring(0, startIndex) + attribute + value.Substring(startIndex + search.Length);
                        links.Add(new FormattedLabelText(attribute, command, startIndex, FormattedLabelText.FormatType.Command));
                    }
                }
            }

            // Offsets are taken in the text as it stood during this pass. Example: "Go
            // <Bold>now</Bold>" becomes "Go now", with a Bold segment whose Text is "now" and
            // Start is 3.
            string semiBoldPattern = @"<SemiBold>(.*?)</SemiBold>";
            MatchCollection matchesSemiBold = Regex.Matches(value, semiBoldPattern, RegexOptions.IgnoreCase);
            for (int i = 0; i < matchesSemiBold.Count; i++)
            {
                string search = matchesSemiBold[i].Groups[0].Value;
                string attribute = matchesSemiBold[i].Groups[1].Value;
                int startIndex = value.IndexOf(search, StringComparison.CurrentCultureIgnoreCase);
                if (startIndex > -1)
                {
                    value = value.Substring(0, startIndex) + attribute + value.Substring(startIndex + search.Length);
                    links.Add(new FormattedLabelText(attribute, string.Empty, startIndex, FormattedLabelText.FormatType.SemiBold));
                }
            }

            string boldPattern = @"<Bold>(.*?)</Bold>";
            MatchCollection matchesBold = Regex.Matches(value, boldPattern, RegexOptions.IgnoreCase);
            for (int i = 0; i < matchesBold.Count; i++)
            {
                string search = matchesBold[i].Groups[0].Value;
                string attribute = matchesBold[i].Groups[1].Value;
                int startIndex = value.IndexOf(search, StringComparison.CurrentCultureIgnoreCase);
                if (startIndex > -1)
                {
                    value = value.Substring(0, startIndex) + attribute + value.Substring(startIndex + search.Length);
                    links.Add(new FormattedLabelText(attribute, string.Empty, startIndex, FormattedLabelText.FormatType.Bold));
                }
            }

            string underlinePattern = @"<Underline>(.*?)</Underline>";
            MatchCollection matchesUnderline = Regex.Matches(value, underlinePattern, RegexOptions.IgnoreCase);
            for (int i = 0; i < matchesUnderline.Count; i++)
            {
                string search = matchesUnderline[i].Groups[0].Value;
                string attribute = matchesUnderline[i].Groups[1].Value;
                int startIndex = value.IndexOf(search, StringComparison.CurrentCultureIgnoreCase);
                if (startIndex > -1)
                {
                    value = value.Substring(0, startIndex) + attribute + value.Substring(startIndex + search.Length);
                    links.Add(new FormattedLabelText(attribute, string.Empty, startIndex, FormattedLabelText.FormatType.Underline));
                }
            }

            return value;
        }

        /// <summary>
        /// Picks the first public property on BindingContext whose type implements ICommand and
        /// whose name equals command, ignoring case. It runs that command with a null parameter,
        /// and only when CanExecute(null) is true. A null BindingContext, an unknown name or a null
        /// property value leads to nothing being run.
        /// </summary>
        public void ExecuteCommandInLink(string command)
        {
            var dataContext = BindingContext;
            if (dataContext != null)
            {
                var property = dataContext
                    .GetType()
                    .GetProperties()
                    .FirstOrDefault(x =>
                        typeof(System.Windows.Input.ICommand).IsAssignableFrom(x.PropertyType) && string.Equals(x.Name, command, StringComparison.CurrentCultureIgnoreCase));
                if (property != null)
                {
                    if (property.GetValue(dataContext) is System.Windows.Input.ICommand commandValue)
                    {
                        if (commandValue.CanExecute(null))
                        {
                            commandValue.Execute(null);
                        }
                    }
                }
            }
        }
    }
}
