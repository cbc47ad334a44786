/*
 * Carries one dictation insertion: the text to insert split into Text words, the text to the left
 * and right of the cursor, and the switches and spacing counts for auto-capitalization and
 * auto-spacing. Each Text keeps its original Value next to an AdjustedValue that starts equal to
 * it, and AdjustedInsertText joins the adjusted words back together. For editors flagged as
 * unsupported, the adjusted result is instead stored whole through the AdjustedInsertText setter.
 */
using System;
using System.Collections.Generic;
using ApplicationInterfaceLib.Core;
using Newtonsoft.Json;

namespace DesktopDictation.DictationTarget
{
	public class TextInsertionCriteria
	{
		public const int DEFAULT_NUM_SPACES_AFTER_SENTENCE = 1;
		public const int DEFAULT_NUM_NEW_LINES_AFTER_PARAGRAPH = 1;
		public const int DEFAULT_NUM_SPACES_AFTER_LISTITEM = 1;
		
		public delegate string[] GetWordsDelegate(string text);

		public bool IsContextFromUnsupportedTextEditor { get; set; }
		public bool IsAutoCapitalizationEnabled { get; set; }
		public bool IsAutoSpacingEnabled { get; set; }
		public bool IsAutoAdjustmentEnabled { get { return IsAutoCapitalizationEnabled || IsAutoSpacingEnabled; } }
		public bool AutoCapExistingTextAfterPeriod { get; set; }
		public bool AutoLowercaseTextPreviouslyAtBeginOfSentence { get; set; }

		public string InsertText { get; private set; }
		/// <summary>
		/// Picks its result in this order: the raw InsertText when both auto switches are off; an
		/// empty string when there are no words; the stored value for an unsupported editor;
		/// otherwise every word's AdjustedValue joined with no separator, so any spacing must live
		/// inside the words.
		/// </summary>
		public string AdjustedInsertText
		{
			get
			{
				if (!IsAutoAdjustmentEnabled)
				{
					return InsertText;
				}

				if (!HasInsertTextWords)
				{
					return string.Empty;
				}

				if (IsContextFromUnsupportedTextEditor)
				{
					return _adjustedInsertText;
				}

				string adjustedText = string.Empty;
				foreach (Text textWord in InsertTextWords)
				{
					adjustedText += textWord.AdjustedValue;
				}
				return adjustedText;
			}
			set
			{
				// Setting is allowed only in unsupported-editor mode, so
				// IsContextFromUnsupportedTextEditor must be set to true first; otherwise this
				// throws InvalidOperationException.
				if (!IsContextFromUnsupportedTextEditor)
				{
					throw new InvalidOperationException("Cannot set AdjustedInsertText unless IsContextFromUnsupportedTextEditor==true");
				}

				_adjustedInsertText = value;
			}
		}

		public Text[] InsertTextWords { get; set; }
			
		public bool HasInsertTextWords { get { return InsertTextWords != null && InsertTextWords.Length > 0; } }

		public Text LeftContext { get; private set; }
		public Text RightContext { get; private set; }

		public int NumSpacesAfterSentence { get; set; }
		public int NumNewLinesAfterParagraph { get; set; }
		public int NumSpacesAfterListItem { get; set; }

		public List<int> LeftQuotes { get; private set; }
		public List<int> RightQuotes { get; private set; }

		private string _adjustedInsertText;

		public TextInsertionCriteria(string insertText)
			: this(insertText, null /* getWords */, string.Empty /* leftText */, string.Empty /* rightText */, null /* leftQuotes */, null /* rightQuotes */)
		{
		}

		public TextInsertionCriteria(string insertText, GetWordsDelegate getWords, string leftContext, string rightContext)
			: this(insertText, getWords, leftContext, rightContext, null /* leftQuotes */, null /* rightQuotes */)
		{
		}

		/// <summary>
		/// 
		/// Initialize a new instance of the TextInsertionCriteria class
		/// </summary>
		/// <param name="insertText">The text to be adjusted</param>
		/// <param name="getWords">Delegate to enable sentence detection and text adjustment</param>
		/// <param name="leftContext">The text before the insertText cursor</param>
		/// <param name="rightContext">The text after the insertText cursor</param>
		public TextInsertionCriteria(string insertText, GetWordsDelegate getWords, string leftContext, string rightContext, List<int> leftQuotes, List<int> rightQuotes)
		{
			// Both contexts are always created in this constructor, which ToString relies on when
			// it reads their values.
			IsContextFromUnsupportedTextEditor = false;
			IsAutoCapitalizationEnabled = true;
			IsAutoSpacingEnabled = true;

			SetInsertText(insertText, leftContext, getWords, leftQuotes, rightQuotes);
			SetLeftContext(leftContext);
			SetRightContext(rightContext);

			NumSpacesAfterSentence = DEFAULT_NUM_SPACES_AFTER_SENTENCE;
			NumNewLinesAfterParagraph = DEFAULT_NUM_NEW_LINES_AFTER_PARAGRAPH;
			NumSpacesAfterListItem = DEFAULT_NUM_SPACES_AFTER_LISTITEM;
		}

		/// <summary>
		/// Characters are replaced in place by index, so every index in leftQuotes or rightQuotes
		/// must lie within text, and text must be non-null when either list is given. Right quotes
		/// are written after left ones, so an index that appears in both lists ends up as a closing
		/// quote.
		/// </summary>
		public void SetInsertText(string text, string leftText, GetWordsDelegate getWords, List<int> leftQuotes, List<int> rightQuotes)
		{
			// Convert double quote marks to single quote marks
			if (leftQuotes != null || rightQuotes != null)
			{
				var chars = text.ToCharArray();
				if (leftQuotes != null)
				{
					foreach (int quote in leftQuotes)
					{
						chars[quote] = '“';
					}
				}

				if (rightQuotes != null)
				{
					foreach (int quote in rightQuotes)
					{
						chars[quote] = '”';
					}
				}

				text = new String(chars);
			}

			InsertText = text;
			InsertTextWords = null;

			LeftQuotes = leftQuotes;
			RightQuotes = rightQuotes;

			// With a splitter, each returned string becomes one Text unchanged, so leading and
			// trailing spaces stay inside the words.
			if (getWords != null)
			{
				string[] words = getWords(text);
				InsertTextWords = new Text[words.Length];
				for (int i = 0; i < words.Length; i++)
				{
					InsertTextWords[i] = new Text(words[i]);
				}
				return;
			}

			// Without a splitter, only space characters are trimmed (not tabs or newlines), and
			// the whole text becomes one Text. Null or all-space input leaves InsertTextWords
			// null; for example, "  hi there " gives the single word "hi there".
			text = text?.Trim(' ') ?? string.Empty;
			if (!string.IsNullOrEmpty(text))
			{
				InsertTextWords = new Text[] { new Text(text) };
			}
		}

		/// <summary>
		/// Reuses an existing Text object through Initialize instead of replacing it.
		/// </summary>
		public void SetLeftContext(string text)
		{
			if (LeftContext == null)
			{
				LeftContext = new Text(text);
			}
			else
			{
				LeftContext.Initialize(text);
			}
		}

		public void SetRightContext(string text)
		{
			if (RightContext == null)
			{
				RightContext = new Text(text);
			}
			else
			{
				RightContext.Initialize(text);
			}
		}

		public override string ToString()
		{
			return string.Format("L: <{0}>, T: <{1}>, R: <{2}>, AL: <{3}>, AT: <{4}>, AR: <{5}>",
				TextUtil.EscapeCRLF(LeftContext.Value),
				TextUtil.EscapeCRLF(InsertText),
				TextUtil.EscapeCRLF(RightContext.Value),
				TextUtil.EscapeCRLF(LeftContext.AdjustedValue),
				TextUtil.EscapeCRLF(AdjustedInsertText),
				TextUtil.EscapeCRLF(RightContext.AdjustedValue));
		}
		
		public class Text
		{
			public static Text Empty = new Text(String.Empty);

			public string Value { get; private set; }
			public string AdjustedValue { get; set; }

			public bool IsBeginningOfDocument { get; set; }
			public bool IsEndOfLineOrParagraph { get; set; }
			public bool IsEndOfSentence { get; set; }
			public bool CanUpperCaseNextWord { get; set; }
			public bool CanLowerCaseNextWord { get; set; }

			public Text(string value)
			{
				Initialize(value);
			}

			/// <summary>
			/// Resets only Value, AdjustedValue and IsEndOfSentence; the beginning-of-document,
			/// end-of-line and case flags keep their earlier values.
			/// </summary>
			public void Initialize(string value)
			{
				Value = value;
				AdjustedValue = value;
				IsEndOfSentence = false;
			}
		}
	}
}
