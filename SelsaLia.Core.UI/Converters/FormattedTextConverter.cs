/*
 * Turns marked-up text into a FormattedString of per-word spans styled after a given label.
 * GetText strips Hyperlink, SemiBold and Bold tags and records each tagged run's text and start
 * position in the stripped string. GetFormattedString then splits that string on spaces and
 * colors, tags or bolds every word that lies wholly inside a recorded run. Recorded starts must
 * stay correct as later tags are removed, and ShiftStarts keeps them so by moving earlier runs
 * back.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Text.RegularExpressions;
using static SelsaLia.Core.UI.Element.FormattedLabel;

namespace SelsaLia.Core.UI.Converters
{
	public class FormattedTextConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var fString = new FormattedString();
			var text = value as string;
			var label = parameter as Label;
			// Without both a string value and a Label parameter, the result is an empty
			// FormattedString.
			if (text != null && label != null)
			{
				return GetFormattedString(text, label);
			}

			return fString;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		//Extract link start point and text from rawText
		string GetText(string rawText, out System.Collections.Generic.List<FormattedLabelText> links)
		{
			links = new System.Collections.Generic.List<FormattedLabelText>();

			if (rawText == null)
			{
				return null;
			}

			// parse commands
			var pattern = @"<Hyperlink Command=""(.*?)"">(.*?)</Hyperlink>";
			var m = Regex.Matches(rawText, pattern, RegexOptions.IgnoreCase);
			var mod = rawText;
			for (int i = 0; i < m.Count; i++)
			{
				var matched = m[i].Groups[0].Value;
				var cmd = m[i].Groups[1].Value;
				var replacement = m[i].Groups[2].Value;
				// IndexOf searches the partly stripped string, so the recorded start already
				// leaves out tags removed by earlier matches.
				var index = mod.IndexOf(matched, StringComparison.CurrentCultureIgnoreCase);
				if (index > -1)
				{
					mod = mod.Substring(0, index) + replacement + mod.Substring(index + matched.Length);
					links.Add(new FormattedLabelText(replacement, cmd, index, FormattedLabelText.FormatType.Command));
				}
			}

			// Single-quoted commands are parsed only when no double-quoted one was replaced, so
			// text that mixes both styles keeps its single-quoted tags.
			if (mod == rawText)
			{
				// parse single quoted commands
				pattern = @"<Hyperlink Command='(.*?)'>(.*?)</Hyperlink>";
				m = Regex.Matches(rawText, pattern, RegexOptions.IgnoreCase);
				for (int i = 0; i < m.Count; i++)
				{
					var matched = m[i].Groups[0].Value;
					var cmd = m[i].Groups[1].Value;
					var replacement = m[i].Groups[2].Value;
					var index = mod.IndexOf(matched, StringComparison.CurrentCultureIgnoreCase);
					if (index > -1)
					{
						mod = mod.Substring(0, index) + replacement + mod.Substring(index + matched.Length);
						links.Add(new FormattedLabelText(replacement, cmd, index, FormattedLabelText.FormatType.Command));
					}
				}
			}

			// parse semibold format
			pattern = @"<SemiBold>(.*?)</SemiBold>";
			// Matches are taken from the string as it stands before this loop; each one is found
			// again in the current string, which changes as tags are removed.
			m = Regex.Matches(mod, pattern, RegexOptions.IgnoreCase);
			for (int i = 0; i < m.Count; i++)
			{
				var matched = m[i].Groups[0].Value;
				var replacement = m[i].Groups[1].Value;
				var index = mod.IndexOf(matched, StringComparison.CurrentCultureIgnoreCase);
				if (index > -1)
				{
					// Runs are shifted before the tag is removed. With "<SemiBold>a <Hyperlink
					// Command='x'>go</Hyperlink></SemiBold>", the hyperlink pass leaves
					// "<SemiBold>a go</SemiBold>" with "go" at 12; the SemiBold match at 0 has a
					// 10-character opening tag, so 12 becomes 2, its place in "a go".
					ShiftStarts(links, index, m[i].Groups[1].Index - m[i].Index, matched.Length, replacement.Length);
					mod = mod.Substring(0, index) + replacement + mod.Substring(index + matched.Length);
					links.Add(new FormattedLabelText(replacement, string.Empty, index, FormattedLabelText.FormatType.SemiBold));
				}
			}

			// parse bold format
			pattern = @"<Bold>(.*?)</Bold>";
			m = Regex.Matches(mod, pattern, RegexOptions.IgnoreCase);
			for (int i = 0; i < m.Count; i++)
			{
				var matched = m[i].Groups[0].Value;
				var replacement = m[i].Groups[1].Value;
				var index = mod.IndexOf(matched, StringComparison.CurrentCultureIgnoreCase);
				if (index > -1)
				{
					ShiftStarts(links, index, m[i].Groups[1].Index - m[i].Index, matched.Length, replacement.Length);
					mod = mod.Substring(0, index) + replacement + mod.Substring(index + matched.Length);
					links.Add(new FormattedLabelText(replacement, string.Empty, index, FormattedLabelText.FormatType.Bold));
				}
			}

			return mod;
		}

		// Moves runs recorded after a stripped tag back: runs inside it by the opening tag's length,
		// runs after it by the length of both tags.
		private static void ShiftStarts(System.Collections.Generic.List<FormattedLabelText> links, int index, int openLength, int matchedLength, int replacementLength)
		{
			for (int i = 0; i < links.Count; i++)
			{
				// Only runs that start after the tag's index move; a run starting at that same
				// index stays where it is.
				if (links[i].Start > index)
				{
					// A run past the whole match loses the length of both tags (match length minus
					// inner text length); a run inside the match loses only the opening tag's
					// length.
					var removed = links[i].Start >= index + matchedLength ? matchedLength - replacementLength : openLength;
					links[i] = new FormattedLabelText(links[i].Text, links[i].Command, links[i].Start - removed, links[i].Format);
				}
			}
		}

		FormattedString GetFormattedString(string rawText, Label label)
		{
			var fString = new FormattedString();
			string text = GetText(rawText, out System.Collections.Generic.List<FormattedLabelText> links);

			if (text != null)
			{
				// Splits on single spaces; each span's Start is the word's position in the
				// stripped text.
				var words = text.Split(' ');
				var pos = 0;

				var spans = words.Select(w => new SpanPlus
				{
					Span = new Span { Text = w, TextColor = label.TextColor, FontSize = label.FontSize, FontFamily = label.FontFamily, FontAttributes = label.FontAttributes }, Start = (pos += w.Length + 1) - w.Length - 1
				}).ToArray();

				links.ForEach(ft =>
				{
					if (ft.Format.HasFlag(FormattedLabelText.FormatType.Command))
					{
						spans.ForEach(span =>
						{
							// A word is styled only if it starts and ends inside the run, so a run
							// that covers part of a word leaves that word plain.
							if (span.Start >= ft.Start && span.End <= ft.Start + ft.Text.Length)
							{
								// apply command link formatting
								span.Span.TextColor = Color.FromHex("#0962ac");
								// The command is carried in the span's AutomationId.
								span.Span.AutomationId = ft.Command;
							}
						});
					}

					// Bold and SemiBold runs both end up as FontAttributes.Bold.
					if (ft.Format.HasFlag(FormattedLabelText.FormatType.SemiBold) || ft.Format.HasFlag(FormattedLabelText.FormatType.Bold))
					{
						spans.ForEach(span =>
						{
							if (span.Start >= ft.Start && span.End <= ft.Start + ft.Text.Length)
							{
								// apply semibold/bold text font formatting
								span.Span.FontAttributes = FontAttributes.Bold;
							}
						});
					}
				});

				// One Span instance is added after every word, so the result also ends with a
				// space.
				var spaceSpan = new Span { Text = " " };
				spans.ToList().ForEach(s =>
				{
					fString.Spans.Add(s.Span);
					fString.Spans.Add(spaceSpan);
				});
			}

			return fString;
		}

		// just a holding class to prepare for releasing span properties to a span.
		// Can't inherit from Span due to sealed class restriction
		private class SpanPlus
		{
			public Span Span { get; set; }
			public int Start { get; set; }
			/// <summary>
			/// End is one past the word's last character, which matches run ranges of Start to
			/// Start plus text length.
			/// </summary>
			public int End { get { return Start + Span.Text.Length; } }
		}
	}
}
