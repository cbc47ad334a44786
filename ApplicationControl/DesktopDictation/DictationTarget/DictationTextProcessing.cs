/*
 * Adjusts the spacing, capitalization and quote characters of dictated text against the text to
 * its left and right. It also finds words, sentences, paragraphs and bracketed fields in a text
 * buffer, for navigation and deletion. On the insertion path, AdjustText builds a
 * TextInsertionCriteria through GetTextInsertionCriteria, which splits the insert text with
 * GetWords and computes flags for the left context, each inserted piece and the right context,
 * strictly in that order. Adjust then changes the pieces' AdjustedValue strings, or for
 * unsupported editors rewrites one combined string, and AdjustQuotes runs last. Span-finding
 * methods report start (inclusive) and end (exclusive) offsets through out parameters, mostly
 * using -1 when nothing is found. Instance state is only the optional word evaluator and a logger,
 * both set at construction, so methods may be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ApplicationInterfaceLib.Core;
using DesktopDictation.Config;
using log4net;

namespace DesktopDictation.DictationTarget
{
    /// <summary>
    /// Groups every text rule as an instance method. The only per-instance input that changes
    /// results is the optional IValidWordEvaluator, which IsEndOfSentence and CanLowerCaseNextWord
    /// consult before falling back to the fixed lists and character tests below.
    /// </summary>
    public class DictationTextProcessing
    {
        #region Constants and Statics

        /// <summary>
        /// Marker substrings matched case-sensitively with string.Contains. Any
        /// whitespace-delimited word containing one of them is dropped by RemoveProtectedText and
        /// reported by DoesStartWithProtectedText and DoesEndWithProtectedText.
        /// </summary>
        private static readonly string[] _protectedText = new[] { "SectionStart", "SectionEnd", "ControlStart", "ControlEnd", "FormStart", "FormEnd", "VStart", "VEnd", "GroupHeading", "TextFinding" };
        /// <summary>
        /// Compared case-insensitively as whole words by IsWordInList. A final word from this list
        /// keeps IsEndOfSentence from treating its period as the end of a sentence, and a left word
        /// from it blocks CanLowerCaseNextWord.
        /// </summary>
        private static readonly string[] _honorifics = new[] { "Mr.", "Ms.", "Mrs.", "Dr." };
        /// <summary>
        /// Period-bearing tokens whose period does not end a sentence. IsWordInList and
        /// IsKnownAbbreviation compare whole strings case-insensitively, so "P.O." and "p.o." match
        /// each other, but "Dr.," with a trailing comma matches nothing here.
        /// </summary>
        private static readonly string[] _abbreviations = new[] { "p.o.", "Dr.", "q.day", "p.r.n.", "b.i.d.", "t.i.d.", "a.m.", "q.h.s.", "q.", "Ms.", "Mr.", "q.6h", "h.s.", "q.i.d.", "q.4h",
                                                                  "q.8h", "q.a.m.", "St.", "q.12h", "p.m.", "q.p.m.", "i.d.", "C.", "E.", "Mrs.", "H.", "q.2h", "a.c.", "B.", "q.a.c.",
                                                                  "O.D.", "q.3h", "q.24h", "D.O.", "q.week", "A.", "M.D.", "G.", "e.d.", "M.", "T.", "i.e.", "J.", "S.", "q.month",
                                                                  "q.1h", "P.", "q.o.d.", "I.", "q.daily", "D.", "q.72h", "K.", "q.3day", "Jr.", "q.noon", "p.r.", "O.", "R.",
                                                                  "q.3month", "L.", "F.", "m.d.", "P.O.", "N.", "U.S.", "q.6", "q.48h", "V.", "q.6month", "p.c.", "I.V.", "F.N.P.", "P.M.",
                                                                  "o.", "q.2week", "W.", "V.A.C.", "q.hour", "v.", "O.S.", "q.8", "l.a.", "E.E.S.", "w.", "s.c.", "q.shift", "O.U.",
                                                                  "D.C.", "U.", "q.12", "q.h.", "q.36h", "q.18h", "Ph.D.", "gm.", "e.coli", "Sr.", "q.3week", "mg.", "Amazon.com", "X.", "R.N.",
                                                                  "b.i.w.", "q.4week", "y.", "e.g.", "Z.", "Q.", "q.2month", "p.a.", "M.A.", "B.J.", "Y.", "t.i.w.", "p.i.d.", "D.J.", "Mt."}; // https://www.englishforums.com/English/Abbreviations/bnhllz/postlist.htm
        /// <summary>
        /// Window size in characters for GetSelectableText. Longer text is cut to exactly this many
        /// characters, positioned around the caret and then trimmed back to whitespace at both
        /// edges.
        /// </summary>
        public const int MaxSelectableTextLength = 15000;
        /// <summary>
        /// Chooses which side AdjustSpacing changes first. With LeftFirst, surplus spaces come off
        /// the end of the left text first and missing ones are appended to it. With RightFirst, the
        /// start of the right text is trimmed or padded instead.
        /// </summary>
        public enum AdjustmentPriority { LeftFirst, RightFirst }
        public const char NullChar = '\0';
        /// <summary>
        /// Treated as a line break alongside '\r' and '\n' by IsCarriageReturnOrNewLine, GetWords,
        /// the whitespace regexes and the paragraph searches.
        /// </summary>
        public const char NegativeAckChar = (char)0x15;
        /// <summary>
        /// Word counts requested from the target when a caller supplies only the application: four
        /// words of left context and two of right.
        /// </summary>
        public const int DefaultLeftWordCount = 4;
        public const int DefaultRightWordCount = 2;
        #endregion

        /// <summary>
        /// May be null; every use is guarded, and without it only the built-in lists and character
        /// tests decide sentence ends and lowercasing.
        /// </summary>
        private readonly IValidWordEvaluator _validWordEvaluator;
        private readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Constructors

        /// <summary>
        /// Passing no evaluator is valid and simply disables the dictionary checks in
        /// IsEndOfSentence and CanLowerCaseNextWord.
        /// </summary>
        public DictationTextProcessing(IValidWordEvaluator validWordEvaluator = null)
        {
            _validWordEvaluator = validWordEvaluator;
        }

        #endregion

        #region Adjust and Related Methods

        /// <summary>
        /// Returns without touching the criteria when it is null, when auto-adjustment is off, or
        /// when there are no insert words. Supported editors get per-piece fixes and then boundary
        /// spacing and capitalization against both contexts. Unsupported editors get a single
        /// string-level pass. Quote normalization runs last in both paths, so it sees the final
        /// text.
        /// </summary>
        public void Adjust(TextInsertionCriteria criteria)
        {
            if (criteria == null)
                return;

            if (!criteria.IsAutoAdjustmentEnabled)
                return;

            if (!criteria.HasInsertTextWords)
                return;

            // Inner pieces are adjusted before the boundaries because AdjustSpacing and
            // AdjustCapitalization at the edges read the already adjusted first and last pieces.
            if (!criteria.IsContextFromUnsupportedTextEditor)
            {
                Adjust(criteria.InsertTextWords, criteria.NumSpacesAfterSentence, criteria.NumNewLinesAfterParagraph, criteria.NumSpacesAfterListItem);

                AdjustSpacing(criteria);
                AdjustCapitalization(criteria);
            }
            else
            {
                AdjustCapAndSpacingUsingContextFromUnsupportedTextEditor(criteria);
            }

            // Runs after either branch. It edits AdjustedInsertText for unsupported editors and
            // each piece's AdjustedValue otherwise, matching where each branch left its result.
            AdjustQuotes(criteria);
        }

        /// <summary>
        /// Walks the inserted pieces left to right, pairing each with its predecessor. Line-break
        /// pieces are rewritten: "\r\n" or "\r" becomes numNewLinesAfterParagraph copies of "\r\n"
        /// (2 gives "\r\n\r\n", 0 gives an empty string), and a lone "\n" becomes "\r\n". Every
        /// other piece is spaced and capitalized against its predecessor, or only trimmed when
        /// there is no non-empty predecessor.
        /// </summary>
        public void Adjust(TextInsertionCriteria.Text[] words, int numSpacesAfterSentence, int numNewLinesAfterParagraph, int numSpacesAfterListItem)
        {
            if (words == null || words.Length == 0)
                return;

            for (var i = 0; i < words.Length; i++)
            {
                // The first piece has no predecessor, so it always falls through to the line-break
                // branches or the trim branch.
                var leftText = i > 0 ? words[i - 1] : null;
                var rightText = words[i];

                // GetWords emits "\r" for a "\r\n" pair and drops the '\n', so the "\r" test is
                // the one that normally fires. Line-break pieces never get spaces, and the
                // following word sees the break as its left text, which AdjustCapitalization
                // treats as a reason to capitalize.
                if (rightText.AdjustedValue == "\r\n" || rightText.AdjustedValue == "\r")
                {
                    rightText.AdjustedValue = string.Empty;
                    for (var j = 0; j < numNewLinesAfterParagraph; j++)
                        rightText.AdjustedValue += "\r\n";
                }
                else if (rightText.AdjustedValue == "\n")
                {
                    rightText.AdjustedValue = "\r\n";
                }
                else if (leftText != null && !string.IsNullOrEmpty(leftText.AdjustedValue))
                {
                    // RightFirst makes missing spaces go in front of the current piece, and
                    // surplus is taken from its start before the previous piece is touched.
                    AdjustSpacing(leftText, rightText, numSpacesAfterSentence, AdjustmentPriority.RightFirst, numSpacesAfterListItem);
                    AdjustCapitalization(leftText, rightText);
                }
                else
                {
                    // Only ordinary ' ' characters are trimmed; tabs and other separators at the
                    // edges stay.
                    rightText.AdjustedValue = rightText.AdjustedValue.Trim(' ');
                }
            }

            // The guard above ensures at least one piece, so this index is valid.
            var lastText = words[words.Length - 1];

            // With numSpacesAfterSentence 2, a final "done." becomes "done.  ". The later boundary
            // pass against the right context uses LeftFirst, so it trims or tops up these same
            // trailing spaces first.
            if (lastText.IsEndOfSentence)
                lastText.AdjustedValue += new string(' ', numSpacesAfterSentence);
        }

        /// <summary>
        /// Adjusts two boundaries: left context against the first piece, and last piece against
        /// right context. In both cases the priority points at the dictated side, so existing text
        /// changes only when the dictated side lacks enough spaces to remove. Does nothing when
        /// auto-spacing is off and assumes at least one insert piece, which Adjust guarantees.
        /// </summary>
        public void AdjustSpacing(TextInsertionCriteria criteria)
        {
            if (criteria.IsAutoSpacingEnabled)
            {
                AdjustSpacing(criteria.LeftContext, criteria.InsertTextWords[0], criteria.NumSpacesAfterSentence, AdjustmentPriority.RightFirst, criteria.NumSpacesAfterListItem);
                AdjustSpacing(criteria.InsertTextWords[criteria.InsertTextWords.Length - 1], criteria.RightContext, criteria.NumSpacesAfterSentence, AdjustmentPriority.LeftFirst, criteria.NumSpacesAfterListItem);
            }
        }

        /// <summary>
        /// Counts Unicode space separators at the end of leftText and the start of rightText, then
        /// makes their sum equal the number GetNumSpacesNeededBetween asks for. Example: needed 1,
        /// two spaces at the end of the left text and one at the start of the right give 3, so 2
        /// are removed. LeftFirst removes both from the left; RightFirst removes one from the right
        /// and then one from the left. Tabs and line breaks are neither counted nor removed.
        /// </summary>
        public void AdjustSpacing(TextInsertionCriteria.Text leftText, TextInsertionCriteria.Text rightText, int numSpacesAfterSentence, AdjustmentPriority adjustmentPriority, int numSpacesAfterListItem)
        {
            var numSpacesNeeded = GetNumSpacesNeededBetween(leftText, rightText, numSpacesAfterSentence, numSpacesAfterListItem);
            var numSpacesAtEnd = GetNumTrailingSpaces(leftText.AdjustedValue);
            var numSpacesAtStart = GetNumLeadingSpaces(rightText.AdjustedValue);
            var totalSpaces = numSpacesAtEnd + numSpacesAtStart;
            if (totalSpaces == numSpacesNeeded)
                return;

            if (totalSpaces > numSpacesNeeded)
            {
                var numSpacesToRemove = totalSpaces - numSpacesNeeded;
                if (adjustmentPriority == AdjustmentPriority.LeftFirst)
                {
                    // Removal from the first side is capped at what that side has; the remainder
                    // comes from the other side.
                    var numFromEnd = Math.Min(numSpacesAtEnd, numSpacesToRemove);
                    if (numFromEnd > 0)
                    {
                        leftText.AdjustedValue = leftText.AdjustedValue.Substring(0, leftText.AdjustedValue.Length - numFromEnd);
                    }

                    // Since the surplus never exceeds end plus start spaces, the remainder always
                    // fits within the other side's spaces, so the total reaches the needed count
                    // exactly.
                    var numFromStart = Math.Min(numSpacesAtStart, numSpacesToRemove - numFromEnd);
                    if (numFromStart > 0)
                    {
                        rightText.AdjustedValue = rightText.AdjustedValue.Substring(numFromStart, rightText.AdjustedValue.Length - numFromStart);
                    }
                }
                else // AdjustmentPriority.RightFirst
                {
                    var numFromStart = Math.Min(numSpacesAtStart, numSpacesToRemove);
                    if (numFromStart > 0)
                    {
                        rightText.AdjustedValue = rightText.AdjustedValue.Substring(numFromStart, rightText.AdjustedValue.Length - numFromStart);
                    }

                    var numFromEnd = Math.Min(numSpacesAtEnd, numSpacesToRemove - numFromStart);
                    if (numFromEnd > 0)
                    {
                        leftText.AdjustedValue = leftText.AdjustedValue.Substring(0, leftText.AdjustedValue.Length - numFromEnd);
                    }
                }
            }
            else if (totalSpaces < numSpacesNeeded)
            {
                // Every added space goes to the one side named by the priority, never split
                // between the two.
                var numSpacesToAdd = numSpacesNeeded - totalSpaces;
                if (adjustmentPriority == AdjustmentPriority.LeftFirst)
                {
                    leftText.AdjustedValue = leftText.AdjustedValue + new string(' ', numSpacesToAdd);
                }
                else // AdjustmentPriority.RightFirst
                {
                    rightText.AdjustedValue = new string(' ', numSpacesToAdd) + rightText.AdjustedValue;
                }
            }
        }

        /// <summary>
        /// Runs three independent steps, each under its own setting. It capitalizes the first
        /// dictated piece after the left context, and capitalizes the right context after the last
        /// dictated piece. When the setting allows it, it also lowercases a right context that used
        /// to begin a sentence. The flags it reads were computed by GetTextInsertionCriteria from
        /// the values before spacing changed them.
        /// </summary>
        public void AdjustCapitalization(TextInsertionCriteria criteria)
        {
            if (criteria.IsAutoCapitalizationEnabled)
                AdjustCapitalization(criteria.LeftContext, criteria.InsertTextWords[0]);

            if (criteria.AutoCapExistingTextAfterPeriod)
                AdjustCapitalization(criteria.InsertTextWords[criteria.InsertTextWords.Length - 1], criteria.RightContext);

            // Text that began a sentence before the insertion may now follow dictated words, so
            // its capital can be dropped, unless the dictated words end a sentence themselves.
            if (criteria.AutoLowercaseTextPreviouslyAtBeginOfSentence && !criteria.InsertTextWords[criteria.InsertTextWords.Length - 1].CanUpperCaseNextWord)
                AdjustCapitalizationDictatingBeginOfSentence(criteria.LeftContext, criteria.RightContext);
        }

        /// <summary>
        /// When the left context's CanLowerCaseNextWord flag is set, it lowercases the first
        /// non-space character of the right context and keeps its leading spaces, so "  The cat"
        /// becomes "  the cat". That flag is computed only when the right context holds
        /// non-whitespace text, so a character follows the leading spaces. A character that is not
        /// upper case is copied through unchanged.
        /// </summary>
        private void AdjustCapitalizationDictatingBeginOfSentence(TextInsertionCriteria.Text leftContext, TextInsertionCriteria.Text rightContext)
        {
            if (leftContext.CanLowerCaseNextWord)
            {
                var value = rightContext.AdjustedValue;
                rightContext.AdjustedValue = string.Empty;

                var numLeadingSpaces = GetNumLeadingSpaces(value);
                if (numLeadingSpaces > 0)
                    rightContext.AdjustedValue += value.Substring(0, numLeadingSpaces);

                if (char.IsUpper(value[numLeadingSpaces]))
                {
                    rightContext.AdjustedValue += char.ToLower(value[numLeadingSpaces]).ToString();
                    if (value.Length > (numLeadingSpaces + 1))
                        rightContext.AdjustedValue += value.Substring(numLeadingSpaces + 1);
                }
                else
                {
                    rightContext.AdjustedValue += value.Substring(numLeadingSpaces);
                }
            }
        }

        /// <summary>
        /// Capitalizes the first non-space character of rightText when leftText has no text on its
        /// current line, ends with a line break, or has CanUpperCaseNextWord set. It returns early
        /// when rightText has nothing but whitespace before its first line break. For example, "
        /// \r\nword" is left alone because its word sits on a new line.
        /// </summary>
        public void AdjustCapitalization(TextInsertionCriteria.Text leftText, TextInsertionCriteria.Text rightText)
        {
            if (!ContainsNonWhiteSpaceBeforeStarting(rightText.AdjustedValue, IsCarriageReturnOrNewLine))
                return;

            // The first test is false for an empty or whitespace-only left text, or when only
            // whitespace follows its last line break, meaning the right text starts a line.
            if (!ContainsNonWhiteSpaceAfterEnding(leftText.AdjustedValue, IsCarriageReturnOrNewLine) ||
                EndsWith(leftText.AdjustedValue, IsCarriageReturnOrNewLine) ||
                leftText.CanUpperCaseNextWord)
            {
                var value = rightText.AdjustedValue;
                rightText.AdjustedValue = string.Empty;

                var numLeadingSpaces = GetNumLeadingSpaces(value);
                if (numLeadingSpaces > 0)
                    rightText.AdjustedValue += value.Substring(0, numLeadingSpaces);

                // Only Unicode space separators are skipped, so for rightText starting with a tab
                // this index lands on the tab, which ToUpper leaves unchanged.
                rightText.AdjustedValue += char.ToUpper(value[numLeadingSpaces]).ToString();
                if (value.Length > (numLeadingSpaces + 1))
                    rightText.AdjustedValue += value.Substring(numLeadingSpaces + 1);
            }
        }

        /// <summary>
        /// String-only path for editors whose context is used as raw text. It trims the insert text
        /// of spaces and reads the left context's raw Value. It sets capitalization from how that
        /// context ends, then adds spacing, then doubles paragraph breaks, and stores the result in
        /// AdjustedInsertText. When the trimmed insert text is empty, it returns without setting
        /// AdjustedInsertText.
        /// </summary>
        public void AdjustCapAndSpacingUsingContextFromUnsupportedTextEditor(TextInsertionCriteria criteria)
        {
            var insertText = criteria.InsertText.Trim(' ');
            if (string.IsNullOrEmpty(insertText))
                return;

            var leftContext = criteria.LeftContext.Value;

            // The predicate itself accepts space and tab, so this is true exactly when the last
            // character is a space, tab, '\r' or '\n'.
            var previousCharIsSpace = EndsWith(leftContext, (c) => (c == ' ' || c == '\t' || c == '\r' || c == '\n'));
            var isBeginningOfDocument = IsBeginningOfDocument(leftContext, true);
            var isEndOfLineOrParagraph = IsEndOfLineOrParagraph(leftContext);
            var isEndOfSentence = IsEndOfSentence(leftContext);
            // EndsWith looks past trailing spaces and tabs, and IsLeftDoubleQuote accepts the
            // straight quote, so `say "` and `say “  ` both count.
            var isEndingWithLeftDoubleQuote = EndsWith(leftContext, IsLeftDoubleQuote);

            var beginsWithPunctuation = BeginsWith(insertText, IsPunctuation);
            var beginsWithCR = BeginsWith(insertText, IsCarriageReturnOrNewLine);
            var beginsWithRightQuote = BeginsWith(insertText, IsRightDoubleQuote);
            var beginsWithTab = BeginsWith(insertText, IsTab);
            var beginsWithSemicolon = BeginsWith(insertText, IsSemicolon);

            // Adjust capitalization.
            if (criteria.IsAutoCapitalizationEnabled && (isBeginningOfDocument || isEndOfLineOrParagraph || isEndOfSentence))
            {
                // Only the first two characters are examined. "hello" becomes "Hello", and
                // "(hello" becomes "(Hello" through the second branch because '(' is not a letter.
                if (char.IsLower(insertText[0]))
                    insertText = char.ToUpper(insertText[0]) + insertText.Substring(1);
                else if (!char.IsLetter(insertText[0]) && insertText.Length > 1 && char.IsLower(insertText[1]))
                    insertText = insertText.Substring(0, 1) + char.ToUpper(insertText[1]) + insertText.Substring(2);
            }

            // Add spacing.
            if (criteria.IsAutoSpacingEnabled &&
                !beginsWithCR && !beginsWithTab)
            {
                // When this setting is on, a trailing space is appended after every dictation and
                // no leading space is added. The sentence double-space step below still runs.
                if (AppSettings.Get(SettingKeys.AddSpacesAfterEachDictationInUnsupportedTextEditors, false))
                {
                    insertText += " ";
                }
                else if (!previousCharIsSpace &&
                    !isBeginningOfDocument &&
                    !isEndOfLineOrParagraph &&
                    !isEndingWithLeftDoubleQuote &&
                    !beginsWithPunctuation &&
                    !beginsWithRightQuote &&
                    !beginsWithSemicolon)
                {
                    // A leading space is added only when the left text does not already end in
                    // whitespace and no boundary rule forbids it. Those rules cover start of
                    // document or line, after an opening quote, and before punctuation, a closing
                    // quote or a semicolon.
                    insertText = " " + insertText;
                }

                // Only the exact setting 2 adds this second space. For example, left "done." with
                // insert "next" becomes " next" from the branch above and "  next" here; a setting
                // of 3 still yields one space.
                if (isEndOfSentence &&
                    !previousCharIsSpace &&
                    !isBeginningOfDocument &&
                    !isEndOfLineOrParagraph &&
                    !isEndingWithLeftDoubleQuote &&
                    !beginsWithRightQuote &&
                    criteria.NumSpacesAfterSentence == 2)
                {
                    insertText = " " + insertText;
                }
            }

            // With two new lines per paragraph, each "\r\n" becomes "\r\n\r\n". A lone '\r' is
            // doubled the same way only when no "\r\n" is present, and a lone '\n' is never
            // changed here.
            if (criteria.NumNewLinesAfterParagraph == 2)
            {
                if (insertText.Contains("\r\n"))
                    insertText = insertText.Replace("\r\n", "\r\n\r\n");
                else if (insertText.Contains("\r"))
                    insertText = insertText.Replace("\r", "\r\n\r\n");
            }

            criteria.AdjustedInsertText = insertText;
        }

        /// <summary>
        /// Fetches four words of left context and two of right from the target, adjusts against
        /// them and writes back only the text. The adjusted contexts end up in locals and are
        /// discarded.
        /// </summary>
        public void AdjustText(IApplicationTextField targetApp, ref string text)
        {
            var context = targetApp.GetContext(DefaultLeftWordCount, DefaultRightWordCount);
            var leftContext = context.Left;
            var rightContext = context.Right;
            AdjustText(targetApp, ref leftContext, ref text, ref rightContext, null, null, targetApp.IsSupportedApp);
        }

        /// <summary>
        /// Builds the criteria from the raw strings, copies the target's settings onto it and runs
        /// Adjust. The text and both contexts are written back by ref. The context flags were
        /// computed inside GetTextInsertionCriteria before these settings were copied, so they do
        /// not depend on them.
        /// </summary>
        public void AdjustText(IApplicationTextField targetApp, ref string leftContext, ref string text, ref string rightContext, List<int> leftQuotes, List<int> rightQuotes, bool isSupportedApp)
        {
            var criteria = GetTextInsertionCriteria(text, leftContext, rightContext, leftQuotes, rightQuotes);
            criteria.IsContextFromUnsupportedTextEditor = !isSupportedApp;
            criteria.IsAutoCapitalizationEnabled = targetApp.IsAutoCapitalizationEnabled;
            criteria.IsAutoSpacingEnabled = targetApp.IsAutoSpacingEnabled;
            criteria.NumSpacesAfterSentence = targetApp.NumSpacesAfterSentence;
            criteria.NumNewLinesAfterParagraph = targetApp.NumNewLinesAfterParagraph;
            criteria.NumSpacesAfterListItem = targetApp.NumSpacesAfterListItem;
            criteria.AutoCapExistingTextAfterPeriod = targetApp.AutoCapExistingTextAfterPeriod;
            criteria.AutoLowercaseTextPreviouslyAtBeginOfSentence = targetApp.AutoLowercaseTextPreviouslyAtBeginOfSentence;

            Adjust(criteria);

            text = criteria.AdjustedInsertText;
            leftContext = criteria.LeftContext.AdjustedValue;
            rightContext = criteria.RightContext.AdjustedValue;
        }

        /// <summary>
        /// Same context fetch as AdjustText, but only the first and last words of the text are
        /// adjusted, which leaves the middle of a long dictation untouched.
        /// </summary>
        public void AdjustTextBoundaries(IApplicationTextField targetApp, ref string text)
        {
            var context = targetApp.GetContext(DefaultLeftWordCount, DefaultRightWordCount);
            var leftContext = context.Left;
            var rightContext = context.Right;
            AdjustTextBoundaries(targetApp, ref leftContext, ref text, ref rightContext, null, null);
        }

        /// <summary>
        /// Saves the text's leading and trailing whitespace and returns at once for empty or
        /// all-whitespace text. A single word goes straight through AdjustText. Otherwise the first
        /// and last words are joined around a split token, adjusted as one insertion, split apart
        /// and reassembled with the untouched middle and the saved outer whitespace.
        /// </summary>
        public void AdjustTextBoundaries(IApplicationTextField targetApp, ref string leftContext, ref string text, ref string rightContext, List<int> leftQuotes, List<int> rightQuotes)
        {
            // Both patterns always match, possibly with an empty string, so the Index and Length
            // comparison below is always defined.
            Regex leftRegex = new Regex(@"^\s*");
            Regex rightRegex = new Regex(@"\s*$");

            var leftMatch = leftRegex.Match(text);
            var rightMatch = rightRegex.Match(text);

            string leftWhiteSpace = leftMatch.Value;
            string rightWhiteSpace = rightMatch.Value;

            // The two matches coincide only for empty or all-whitespace text. For "ab", the left
            // match is empty at 0 and the right match is empty at 2.
            if (leftMatch.Index == rightMatch.Index && leftMatch.Length == rightMatch.Length)
                return; // text is all whitespace

            int firstWordStart;
            int firstWordEnd;
            // The trim flag makes the start and end offsets cover the word itself without
            // surrounding whitespace, which the middle extraction below depends on.
            var firstWordInfo = GetNextWords(text, 0, 1, true, out firstWordStart, out firstWordEnd);
            
            int lastWordStart;
            int lastWordEnd;
            var lastWordInfo = GetPreviousWords(text, text.Length, 1, true, out lastWordStart, out lastWordEnd);

            // Matching spans mean the first and last word are the same word.
            if (firstWordStart == lastWordStart && firstWordEnd == lastWordEnd)
            {
                // text is 1 word long
                AdjustText(targetApp, ref leftContext, ref text, ref rightContext, null, null, targetApp.IsSupportedApp);
            }
            else
            {
                // Everything from the end of the first word to the start of the last word,
                // including the separating whitespace, is kept verbatim.
                var dictatedMiddle = text.Substring(firstWordEnd, lastWordStart - firstWordEnd);
                // The token travels through adjustment as ordinary text between the two words, so
                // spacing rules may place spaces next to it; those are removed after splitting.
                var splitToken = "{%split%}";
                var combinedText = firstWordInfo + splitToken + lastWordInfo;

                // The quote position lists go through here but not into the single-word call
                // above, which passes null for both.
                AdjustText(targetApp, ref leftContext, ref combinedText, ref rightContext, leftQuotes, rightQuotes, targetApp.IsSupportedApp);

                // Split return strings on the split token, ensure there were 2 returned
                var splitText = combinedText.Split(new[] { splitToken }, 2, StringSplitOptions.None);

                if (splitText.Length != 2)
                    throw new Exception("Could not split first and last correctly after adjustments");

                // Trims the spaces the spacing rules put next to the token, since the middle
                // already carries the real spacing.
                firstWordInfo = splitText[0].TrimEnd();
                lastWordInfo = splitText[1].TrimStart();

                // When the text had leading whitespace, it is restored from leftWhiteSpace, so
                // leading space produced by adjustment is dropped. Without it, a leading space the
                // adjustment added is kept.
                if (leftWhiteSpace.Length > 0)
                    firstWordInfo = firstWordInfo.TrimStart();

                if (rightWhiteSpace.Length > 0)
                    lastWordInfo = lastWordInfo.TrimEnd();

                // Rebuild text
                text = leftWhiteSpace + firstWordInfo + dictatedMiddle + lastWordInfo + rightWhiteSpace;
            }
        }

        /// <summary>
        /// When smart quotes are disabled (the setting defaults to enabled), curly double quotes
        /// become straight ones. Unsupported editors have the combined string rewritten, and
        /// supported ones have each piece rewritten. With smart quotes enabled, this changes
        /// nothing.
        /// </summary>
        public void AdjustQuotes(TextInsertionCriteria criteria)
        {
            if (!AppSettings.Get(SettingKeys.EnableSmartQuotes, true))
            {
                if (criteria.IsContextFromUnsupportedTextEditor)
                {
                    var value = criteria.AdjustedInsertText;
                    criteria.AdjustedInsertText = value.Replace('“', '"').Replace('”', '"');
                }
                else
                {
                    foreach (var text in criteria.InsertTextWords)
                    {
                        var value = text.AdjustedValue;
                        text.AdjustedValue = value.Replace('“', '"').Replace('”', '"');
                    }
                }
            }
        }

        #endregion

        #region Text Indentification Methods

        /// <summary>
        /// Only the Unicode SpaceSeparator category counts, such as ' ' and the no-break space.
        /// Tabs and line breaks do not, which keeps space counts separate from other whitespace.
        /// </summary>
        public bool IsSpace(char c)
        {
            return char.GetUnicodeCategory(c) == UnicodeCategory.SpaceSeparator;
        }

        public bool IsTab(char c)
        {
            return c == '\t';
        }

        /// <summary>
        /// The colon counts as sentence-final here, so spacing and capitalization after "Note:"
        /// follow the sentence rules.
        /// </summary>
        public bool IsSentenceFinalPunctuation(char c)
        {
            char[] punctuation = new[] { '.', ':', '?', '!' };
            return punctuation.Contains(c);
        }

        public bool IsNonSentenceFinalPunctuation(char c)
        {
            return c == ',';
        }

        /// <summary>
        /// Covers only . : ? ! and ','; semicolons, brackets and quotes have their own tests.
        /// </summary>
        public bool IsPunctuation(char c)
        {
            return IsSentenceFinalPunctuation(c) || IsNonSentenceFinalPunctuation(c);
        }

        /// <summary>
        /// Uses the Unicode punctuation categories but excludes the apostrophe, so boundary checks
        /// keep contractions such as "don't" together.
        /// </summary>
        public bool IsNonApostrophePunctuation(char c)
        {
            return char.IsPunctuation(c) && !IsApostrophe(c);
        }

        public bool IsApostrophe(char c)
        {
            return c == '\'';
        }

        public bool IsOpenBracket(char c)
        {
            char[] brackets = new[] { '(', '{', '[' };
            return brackets.Contains(c);
        }

        public bool IsCloseBracket(char c)
        {
            char[] brackets = new[] { ')', '}', ']' };
            return brackets.Contains(c);
        }

        public bool IsDoubleQuote(char c)
        {
            char[] quotes = new[] { '\"', '“', '”' };
            return quotes.Contains(c);
        }

        /// <summary>
        /// The straight quote counts as both left and right, so callers cannot tell its direction
        /// from these tests alone.
        /// </summary>
        public bool IsLeftDoubleQuote(char c)
        {
            char[] quotes = new[] { '“', '\"' };
            return quotes.Contains(c);
        }

        public bool IsRightDoubleQuote(char c)
        {
            char[] quotes = new[] { '”', '\"' };
            return quotes.Contains(c);
        }

        /// <summary>
        /// True when a word character is directly followed by a closing quote anywhere in the word.
        /// `said"` and `said”` match; `"said` does not.
        /// </summary>
        public bool IsEndOfQuote(string word)
        {
            Regex regex = new Regex(@"[\w]+[\""\u201D]");
            return regex.IsMatch(word);
        }

        public bool IsSemicolon(char c)
        {
            return c == ';';
        }

        public bool IsSlashOrDash(char c)
        {
            char[] delims = new[] { '-', '/', '\\' };
            return delims.Contains(c);
        }

        /// <summary>
        /// GetWords splits these two characters into their own pieces, and the end-of-sentence and
        /// end-of-line checks ignore one of them as the final character.
        /// </summary>
        public bool IsHiddenCharacter(char c)
        {
            return c == (char)0x1C || c == '\u200B';
        }

        /// <summary>
        /// NegativeAckChar is handled as a line break everywhere this test is used.
        /// </summary>
        public bool IsCarriageReturnOrNewLine(char c)
        {
            char[] splitChars = new[] { '\r', '\n', NegativeAckChar };
            return splitChars.Contains(c);
        }

        /// <summary>
        /// True for a single line-break character or exactly "\r\n"; "\n\r" and longer strings are
        /// false. An empty string reaches the comparison and returns false.
        /// </summary>
        public bool IsCarriageReturnOrNewLine(string str)
        {
            if (str.Length == 1)
                return IsCarriageReturnOrNewLine(str.First());

            return str == "\r\n";
        }

        /// <summary>
        /// Matches any whitespace except '\r' and '\n', so spaces, tabs and form feeds count.
        /// </summary>
        public bool ContainsHorizontalSpace(string s)
        {
            Regex regex = new Regex(@"[^\S\r\n]");
            return regex.IsMatch(s);
        }

        public bool ContainsVerticalSpace(string s)
        {
            // Matches '\r', '\n' or NegativeAckChar.
            Regex regex = new Regex(@"([\r\n]|\x15)");
            return regex.IsMatch(s);
        }

        /// <summary>
        /// Standard whitespace plus NegativeAckChar, which \s does not include.
        /// </summary>
        public bool ContainsWhitespace(string s)
        {
            Regex regex = new Regex(@"([\s]|\x15)");
            return regex.IsMatch(s);
        }

        /// <summary>
        /// Exact, case-insensitive whole-token match against a short built-in list and the
        /// _abbreviations array. GetCurrentSentence uses it so that "Dr." or "Prof." does not end a
        /// sentence; punctuation after the period defeats the match.
        /// </summary>
        public bool IsKnownAbbreviation(string s)
        {
            List<string> latinAbrs = new List<string>();
            latinAbrs.Add("mr.");
            latinAbrs.Add("mrs.");
            latinAbrs.Add("dr.");
            latinAbrs.Add("jr.");
            latinAbrs.Add("sr.");
            latinAbrs.Add("st.");
            latinAbrs.Add("esq.");
            latinAbrs.Add("rev.");
            latinAbrs.Add("prof.");
            latinAbrs.Add("al.");
            string sLower = s.ToLower();
            var isLatinAbbreviation = latinAbrs.Any(abr => sLower.Equals(abr));
            var isListedAbbreviation = _abbreviations.Any(abr => sLower.Equals(abr.ToLower()));
            return isLatinAbbreviation | isListedAbbreviation;
        }

        public bool IsAcronym(string s)
        {
            // One or more letter-period pairs and nothing else: "U.S." is true, while "U.S" and
            // "U.S.A" are false.
            Regex regex = new Regex(@"^([a-zA-Z]\.)+$");
            return regex.IsMatch(s);
        }

        /// <summary>
        /// Parses with the current culture's number format, so "-5" and "3.5" are numeric.
        /// </summary>
        public bool IsNumeric(string s)
        {
            float result;
            return float.TryParse(s, out result);
        }

        public bool IsURL(string s)
        {
            return Uri.IsWellFormedUriString(s, UriKind.Absolute);
        }

        public bool ContainsPuncuation(string s)
        {
            return FindLastPuncuation(s) != -1;
        }

        /// <summary>
        /// Returns the index of the last sentence-type punctuation mark, or -1. Commas and
        /// semicolons are not included, so they never end a sentence in GetCurrentSentence.
        /// </summary>
        public int FindLastPuncuation(string s)
        {
            return s.LastIndexOfAny(new[] { '.', '!', '?', ':', '‽', '…' });
        }

        public bool ContainsQuote(string s)
        {
            // Matches any of a set of double, single and angle quote characters.
            // GetCurrentSentence applies it to the single character after sentence punctuation.
            Regex regex = new Regex(@"[“”""'‘’«»‹›「」]");
            return regex.IsMatch(s);
        }

        #endregion

        #region Context Identification Methods

        /// <summary>
        /// Scans from the start past spaces and tabs and returns true if the predicate matches
        /// before any other character. The predicate is tested first at each position, so "  .x"
        /// with IsPunctuation is true, while "\r\n." is false because '\r' stops the scan.
        /// </summary>
        public bool BeginsWith(string text, Predicate<char> match)
        {
            var beginsWithMatch = false;
            if (text != null)
            {
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];

                    if (match(c))
                    {
                        beginsWithMatch = true;
                        break;
                    }

                    if (!IsSpace(c) && !IsTab(c))
                        break; // other whitespace is definitely at the end of the document or line
                }
            }
            return beginsWithMatch;
        }

        /// <summary>
        /// Mirror of BeginsWith from the end, skipping spaces and tabs. For example, "end.  " with
        /// IsSentenceFinalPunctuation is true, while "end.\r\n" is false because '\n' stops the
        /// scan.
        /// </summary>
        public bool EndsWith(string text, Predicate<char> match)
        {
            var endsWithMatch = false;
            if (text != null)
            {
                for (int i = text.Length - 1; i >= 0; i--)
                {
                    char c = text[i];

                    if (match(c))
                    {
                        endsWithMatch = true;
                        break;
                    }

                    if (!IsSpace(c) && !IsTab(c))
                        break; // other whitespace is definitely at the end of the document or line
                }
            }
            return endsWithMatch;
        }

        /// <summary>
        /// Checks whether the text ends with a left double quote that opens a quotation, so that no space
        /// should be placed between that quote and the text that follows it.
        /// </summary>
        /// <param name="text">Text To Render</param>
        /// <returns></returns>
        public bool ProbablyEndsWithLeftQuote(string text){

            // IsRightDoubleQuote accepts the straight quote, so only the curly left quote passes
            // this first test. Unlike EndsWith, trailing spaces are not skipped, so the last
            // character itself must be the quote.
            var result = !String.IsNullOrWhiteSpace(text) && IsDoubleQuote(text[text.Length - 1]) && !IsRightDoubleQuote(text[text.Length - 1]);

            // For example, "said “" and a lone "“" give true, and "x“" gives false.
            if (result) {
                // A probable end of text 'open' quote. Check the preceding character.

                if (text.Length == 1) {
                    // There is only one quote in the string.
                    result = true;
                } else if (char.IsWhiteSpace(text[text.Length - 2])){
                    // Assume that the terminating quote is a left quote. As such, this quote is preceded by a space, and may need to be treated as to not be intermediate ('indented') into text.
                    result = true;
                } else {
                    // The preceding character is not whitespace.
                    result = false;
                }
            }

            return result;

        }

        /// <summary>
        /// Scans from the start for a non-whitespace character and stops at the first '\r', '\n' or
        /// NegativeAckChar. "ab" is true, "  \r\nab" is false, and null or empty input is false.
        /// </summary>
        public bool ContainsNonWhiteSpaceBeforeStarting(string text, Predicate<char> match)
        {
            var containsNonWhiteSpaceBeforeStarting = false;
            if (text != null)
            {
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];

                    if (IsCarriageReturnOrNewLine(c))
                    {
                        // other whitespace is definitely at the end of the document or line
                        break;
                    }

                    if (!char.IsWhiteSpace(c))
                    {
                        containsNonWhiteSpaceBeforeStarting = true;
                        break;
                    }
                }
            }
            return containsNonWhiteSpaceBeforeStarting;
        }

        /// <summary>
        /// Scans from the end for a non-whitespace character and stops at the first character the
        /// predicate accepts. With IsCarriageReturnOrNewLine, "ab\r\n  " is false because only
        /// whitespace follows the last break.
        /// </summary>
        public bool ContainsNonWhiteSpaceAfterEnding(string text, Predicate<char> match)
        {
            var containsNonWhiteSpaceAfterEnding = false;
            if (text != null)
            {
                for (int i = text.Length - 1; i >= 0; i--)
                {
                    char c = text[i];

                    if (match(c))
                    {
                        break;
                    }

                    if (!char.IsWhiteSpace(c))
                    {
                        containsNonWhiteSpaceAfterEnding = true;
                        break;
                    }
                }
            }
            return containsNonWhiteSpaceAfterEnding;
        }

        /// <summary>
        /// Counts only space separators, so a leading tab ends the count; null gives 0.
        /// </summary>
        public int GetNumLeadingSpaces(string text)
        {
            var numLeadingSpaces = 0;
            if (text != null)
            {
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];

                    if (!IsSpace(c))
                        break;

                    numLeadingSpaces++;
                }
            }
            return numLeadingSpaces;
        }

        /// <summary>
        /// Mirror of GetNumLeadingSpaces from the end; "ab\t  " gives 2.
        /// </summary>
        public int GetNumTrailingSpaces(string text)
        {
            var numTrailingSpaces = 0;
            if (text != null)
            {
                for (int i = text.Length - 1; i >= 0; i--)
                {
                    char c = text[i];

                    if (!IsSpace(c))
                        break;

                    numTrailingSpaces++;
                }
            }
            return numTrailingSpaces;
        }

        /// <summary>
        /// Decides in order. A list marker on the left gives numSpacesAfterListItem, and any listed
        /// no-space condition gives 0. A lone hidden character on the left gives 0, and a left text
        /// ending a sentence gives numSpacesAfterSentence. Everything else gives 1. Left "1." takes
        /// the list rule even though it would also end a sentence, and left "word" with right ","
        /// gives 0.
        /// </summary>
        public int GetNumSpacesNeededBetween(string leftText, string rightText, int numSpacesAfterSentence, int numSpacesAfterListItem)
        {
            var numSpacesNeeded = 1;
            if (EndsWithList(leftText))
            {
                numSpacesNeeded = numSpacesAfterListItem;
            }
            else if (!ContainsNonWhiteSpaceAfterEnding(leftText, IsCarriageReturnOrNewLine) || // or no text
                     EndsWith(leftText, IsCarriageReturnOrNewLine) || // or left context ends with new line
                     EndsWith(leftText, IsTab) || // or left context ends with tab
                     EndsWith(leftText, IsOpenBracket) || // or left context ends with open bracket
                     (EndsWith(leftText, IsLeftDoubleQuote) && !IsEndOfQuote(leftText)) || // or left context ends with left double quote
                     ProbablyEndsWithLeftQuote(leftText) || // or left context probably ends with an opening left double quote

                     EndsWith(leftText, IsSlashOrDash) || // or left context ends with slash or dash
                     EndsWith(leftText, IsApostrophe) || // or left context ends with apostrophe
                     String.IsNullOrEmpty(rightText) || // or right context is empty
                     BeginsWith(rightText, IsCarriageReturnOrNewLine) || // or right context begins with new line
                     BeginsWith(rightText, IsTab) || // or right context begins with tab
                     BeginsWith(rightText, IsSentenceFinalPunctuation) || // or right context begins with sentence-final punctuation
                     BeginsWith(rightText, IsPunctuation) || // or right context begins with non-sentence-final punctuation
                     BeginsWith(rightText, IsCloseBracket) || // or right context begins with close bracket
                     BeginsWith(rightText, IsRightDoubleQuote) || // or right context begins with right double quote
                     BeginsWith(rightText, IsSemicolon) || // or right context begins with semicolon
                     (BeginsWith(rightText, IsSlashOrDash) && !IsNumeric(rightText)) || // or right context begins with slash or dash, and the slash/dash isn't the negative sign on a numeric term
                     BeginsWith(rightText, IsApostrophe)) // or right context begins with apostrophe
            {
                numSpacesNeeded = 0;
            }
            else if (leftText.Length == 1 && EndsWith(leftText, IsHiddenCharacter)) // hidden character in left text at beginning of text
            {
                numSpacesNeeded = 0;
            }
            else if (IsEndOfSentence(leftText))
            {
                numSpacesNeeded = numSpacesAfterSentence;
            }
            return numSpacesNeeded;
        }

        /// <summary>
        /// Works on AdjustedValue, so earlier adjustments to either piece are taken into account.
        /// </summary>
        public int GetNumSpacesNeededBetween(TextInsertionCriteria.Text leftText, TextInsertionCriteria.Text rightText, int numSpacesAfterSentence, int numSpacesAfterListItem)
        {
            return GetNumSpacesNeededBetween(leftText.AdjustedValue, rightText.AdjustedValue, numSpacesAfterSentence, numSpacesAfterListItem);
        }

        #endregion

        #region Getting Words, Tokens, Sentences, Paragraphs

        /// <summary>
        /// Splits insert text into pieces for TextInsertionCriteria. Spaces separate pieces and are
        /// dropped, and each line-break character becomes its own piece, with a "\r\n" pair
        /// yielding only "\r". Double quotes, open brackets and hidden characters are split off,
        /// and a comma or sentence mark starting a word stands alone while trailing punctuation
        /// stays attached. For example, "Hi, “there” (now).\r\nOK" gives "Hi,", "“", "there", "”",
        /// "(", "now).", "\r" and "OK".
        /// </summary>
        public string[] GetWords(string text)
        {
            var words = new List<string>();

            // Text made only of ' ' characters yields an empty array; a lone tab or line break
            // still yields pieces.
            if (text != null && text.Trim(' ') != string.Empty)
            {
                var word = string.Empty;
                for (int i = 0; i < text.Length; i++)
                {
                    var c = text[i];
                    if (IsSpace(c))
                    {
                        if (word != string.Empty)
                        {
                            words.Add(word);
                            word = string.Empty;
                        }
                    }
                    else if (IsCarriageReturnOrNewLine(c))
                    {
                        var lastChar = i > 0 ? text[i - 1] : NullChar;
                        switch (c)
                        {
                            case '\r':
                            case NegativeAckChar:
                                // Do nothing
                                break;
                            // The continue skips the rest of this loop iteration, so the '\n' of a
                            // "\r\n" pair adds no piece and does not flush the current word.
                            case '\n':
                                // If the previous character is \r, then we have already processed this \r\n pair
                                if (lastChar == '\r')
                                    continue;
                                break;
                        }

                        if (word != string.Empty)
                        {
                            words.Add(word);
                            word = string.Empty;
                        }

                        words.Add(new string(c, 1));
                    }
                    else if (IsDoubleQuote(c) || IsOpenBracket(c) || IsHiddenCharacter(c))
                    {
                        if (word != string.Empty)
                        {
                            words.Add(word);
                            word = string.Empty;
                        }

                        words.Add(new string(c, 1));
                    }
                    else if (word == string.Empty && IsPunctuation(c))
                    {
                        words.Add(new string(c, 1));
                    }
                    else
                    {
                        word += c.ToString();
                        // The last character of the text flushes the word, because no delimiter
                        // follows it.
                        if (i == (text.Length - 1))
                        {
                            words.Add(word);
                            word = string.Empty;
                        }
                    }
                }
            }
            return words.ToArray();
        }

        /// <summary>
        /// Returns the first whitespace-delimited run, so "  ab cd" gives "ab"; null or blank input
        /// gives an empty string.
        /// </summary>
        public string GetFirstWord(string text)
        {
            if (text == null || text.Trim() == string.Empty)
                return string.Empty;

            int firstNonSpaceIndex = int.MinValue, lastNonSpaceIndex = int.MaxValue;
            bool foundText = false;

            for (int i = 0; i < text.Length; ++i)
            {
                if (!char.IsWhiteSpace(text[i]))
                {
                    lastNonSpaceIndex = i;

                    if (!foundText)
                    {
                        firstNonSpaceIndex = i;
                        foundText = true;
                    }
                }
                else if (foundText)
                    break; // no more chars after whitespace
            }

            string result = string.Empty;

            if (foundText)
                result = text.Substring(firstNonSpaceIndex, lastNonSpaceIndex - firstNonSpaceIndex + 1);

            return result;
        }

        /// <summary>
        /// Mirror of GetFirstWord, so "ab cd  " gives "cd".
        /// </summary>
        public string GetLastWord(string text)
        {
            if (text == null || text.Trim() == string.Empty)
                return string.Empty;

            int firstNonSpaceIndex = int.MinValue, lastNonSpaceIndex = int.MaxValue;
            bool foundText = false;

            for (int i = text.Length - 1; i >= 0; --i)
            {
                if (!char.IsWhiteSpace(text[i]))
                {
                    firstNonSpaceIndex = i;
                    if (!foundText)
                    {
                        lastNonSpaceIndex = i;
                        foundText = true;
                    }
                }
                else if (foundText)
                    break; // no more chars after whitespace
            }

            string result = string.Empty;

            if (foundText)
                result = text.Substring(firstNonSpaceIndex, lastNonSpaceIndex - firstNonSpaceIndex + 1);

            return result;
        }

        /// <summary>
        /// A token is a run of non-whitespace plus the whitespace after it. Whitespace at the very
        /// start forms its own token and counts toward tokenCt. "  ab  cd" splits into "  ", "ab  "
        /// and "cd", so asking for 1 token from "  ab" returns only "  ". Throws on null text or a
        /// count below 1.
        /// </summary>
        public List<string> GetLeadingTokens(string text, int tokenCt)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (tokenCt <= 0)
                throw new ArgumentException("tokenCt must be > 0", "tokenCt");

            var leadingTokens = new List<string>();

            var token = string.Empty;
            for (int i = 0; i < text.Length; ++i)
            {
                var c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    token += c.ToString();
                }
                else
                {
                    var isWhiteSpace = token.Length > 0 && char.IsWhiteSpace(token[token.Length - 1]);
                    if (isWhiteSpace)
                    {
                        leadingTokens.Add(token);
                        token = string.Empty;
                    }

                    // The count is checked before the next non-whitespace character is added, so
                    // the scan stops as soon as tokenCt tokens are complete.
                    if (leadingTokens.Count == tokenCt)
                        break;

                    token += c.ToString();
                }
            }

            if (token != string.Empty)
                leadingTokens.Add(token);

            return leadingTokens;
        }

        /// <summary>
        /// Scans backwards, producing the same token shapes as GetLeadingTokens, with each token's
        /// trailing whitespace attached. "ab  cd  " with a count of 1 gives "cd  ", and with 2
        /// gives "ab  " and "cd  ". Tokens are inserted at the front, so they stay in text order.
        /// </summary>
        public List<string> GetTrailingTokens(string text, int tokenCt)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (tokenCt <= 0)
                throw new ArgumentException("tokenCt must be > 0", "tokenCt");

            var trailingTokens = new List<string>();

            var token = string.Empty;
            for (int i = text.Length - 1; i >= 0; --i)
            {
                var c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    if (token.Trim() != string.Empty)
                    {
                        trailingTokens.Insert(0, token);
                        token = string.Empty;
                    }

                    if (trailingTokens.Count == tokenCt)
                        break;

                    token = c.ToString() + token;
                }
                else
                {
                    token = c.ToString() + token;
                }
            }

            if (token != string.Empty)
                trailingTokens.Insert(0, token);

            return trailingTokens;
        }

        /// <summary>
        /// If the caret splits a token (non-whitespace on both sides), it returns the whole token
        /// spanning it; otherwise it returns the right side's first token, which may be whitespace
        /// or empty. For example, left "he" with right "llo world" gives "hello ".
        /// </summary>
        public string GetCurrentToken(string leftText, string rightText)
        {
            if (leftText == null)
                throw new ArgumentNullException("leftText");

            if (rightText == null)
                throw new ArgumentNullException("rightText");

            var currentToken = string.Empty;

            var rightLeadingToken = GetLeadingTokens(rightText, 1);
            var rightToken = rightLeadingToken.Count > 0 ? rightLeadingToken[0] : string.Empty;
            if (rightToken != string.Empty && !char.IsWhiteSpace(rightToken[0]))
            {
                if (leftText != string.Empty && !char.IsWhiteSpace(leftText[leftText.Length - 1]))
                    currentToken = GetTrailingTokens(leftText + rightToken, 1)[0];
                else
                    currentToken = rightToken;
            }
            else
            {
                currentToken = rightToken;
            }

            return currentToken;
        }

        /// <summary>
        /// Splits one token into words. Runs of letters and digits form words, and an apostrophe
        /// between letters or a period before a digit stays inside one, as in "don't" or "3.5".
        /// Letter-period runs like "u.s.a." stay whole unless IsEndOfSentence says they end a
        /// sentence. Other characters become one-character words, and whitespace attaches to the
        /// preceding word. "don't," gives "don't" and ",", and "word." gives "word" and ".".
        /// </summary>
        public List<string> GetWordsFromToken(string token)
        {
            if (token == null)
                throw new ArgumentNullException("text");

            var words = new List<string>();

            var word = string.Empty;
            var textToWordsAdded = false;
            for (int i = 0; i < token.Length; ++i)
            {
                var lastChar = i > 0 ? token[i - 1] : NullChar;
                var c = token[i];
                var nextChar = i < token.Length - 1 ? token[i + 1] : NullChar; // look ahead by 1

                if (char.IsWhiteSpace(c))
                {
                    // Keep reading whitespace until we hit non-whitespace
                    word += c.ToString();
                }
                else
                {
                    var isWhiteSpace = word.Length > 0 && char.IsWhiteSpace(word[word.Length - 1]);
                    if (isWhiteSpace)
                    {
                        words.Add(word);
                        word = string.Empty;
                        textToWordsAdded = false;
                    }

                    // Check for acronym, "u.s.a."
                    var foundAcronymPattern = false;
                    // The acronym scan runs only when no characters have yet been collected for
                    // the current word. It collects the following letters and periods and accepts
                    // them only if they end with a period that is not a sentence end.
                    if (!textToWordsAdded && char.IsLetter(c) && (char.IsLetter(nextChar) || nextChar == '.'))
                    {
                        var acronymPattern = string.Empty;
                        acronymPattern += c.ToString();
                        acronymPattern += nextChar.ToString();
                        for (int j = i + 2; j < token.Length; ++j)
                        {
                            var letter = token[j];
                            if (!char.IsLetter(letter) && letter != '.')
                                break;
                            acronymPattern += letter.ToString();
                        }
                        foundAcronymPattern = acronymPattern[acronymPattern.Length - 1] == '.' && !IsEndOfSentence(acronymPattern);

                        if (foundAcronymPattern)
                        {
                            word = acronymPattern;
                            // Moves i to the last character of the pattern so the loop's increment
                            // resumes just after it.
                            i += word.Length - 1; // skip ahead
                        }
                    }

                    if (!foundAcronymPattern)
                    {
                        var addCharToWord = char.IsLetterOrDigit(c) || (char.IsLetter(lastChar) && c == '\'' && char.IsLetter(nextChar)) || (c == '.' && char.IsDigit(nextChar));
                        if (addCharToWord)
                        {
                            word += c.ToString();
                        }
                        else
                        {
                            // Flushes letters collected so far before a symbol starts its own
                            // word.
                            if (textToWordsAdded) // This is for non-alphanumeric text (so no additional words implied)
                            {
                                words.Add(word);
                                word = string.Empty;
                                textToWordsAdded = false;
                            }

                            word += c.ToString();

                            // keep cr/nl pairs together
                            if (c == '\r' && nextChar == '\n')
                            {
                                word += nextChar.ToString();
                                i++;
                                nextChar = i < token.Length - 1 ? token[i + 1] : NullChar;
                            }

                            // A symbol followed by whitespace stays open so the whitespace
                            // attaches to it; otherwise it is emitted on its own at once.
                            if (!char.IsWhiteSpace(nextChar))
                            {
                                words.Add(word);
                                word = string.Empty;
                                textToWordsAdded = false;
                            }
                        }
                    }
                }
                // Records whether the buffer holds anything, which decides whether the next symbol
                // must flush it and whether the acronym scan may start.
                textToWordsAdded = (word != string.Empty);
            }

            if (word != string.Empty)
                words.Add(word);

            return words;
        }

        /// <summary>
        /// Takes the first wordCt tokens and splits them into words, stopping at wordCt words. A
        /// whitespace-only leading token counts as a word, so "  hi" with 1 returns "  ".
        /// GetNextWordsList relies on that when it skips blank pieces in its count.
        /// </summary>
        public List<string> GetLeadingWords(string text, int wordCt)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (wordCt <= 0)
                throw new ArgumentException("tokenCt must be > 0", "tokenCt");

            var leadingWords = new List<string>();

            var leadingTokens = GetLeadingTokens(text, wordCt);
            foreach (var token in leadingTokens)
            {
                var words = GetWordsFromToken(token);
                foreach (var word in words)
                {
                    leadingWords.Add(word);

                    if (leadingWords.Count == wordCt)
                        break;
                }

                if (leadingWords.Count == wordCt)
                    break;
            }

            return leadingWords;
        }

        /// <summary>
        /// Mirror of GetLeadingWords that walks tokens and words from the end and inserts at the
        /// front, so the result stays in text order.
        /// </summary>
        public List<string> GetTrailingWords(string text, int wordCt)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (wordCt <= 0)
                throw new ArgumentException("tokenCt must be > 0", "tokenCt");

            var trailingWords = new List<string>();

            List<string> trailingTokens = GetTrailingTokens(text, wordCt);
            for (int i = trailingTokens.Count - 1; i >= 0; --i)
            {
                string token = trailingTokens[i];
                List<string> words = GetWordsFromToken(token);
                for (int j = words.Count - 1; j >= 0; --j)
                {
                    string word = words[j];
                    trailingWords.Insert(0, word);

                    if (trailingWords.Count == wordCt)
                        break;
                }

                if (trailingWords.Count == wordCt)
                    break;
            }

            return trailingWords;
        }

        public string GetCurrentWord(string text, int start)
        {
            int currentWordStart, currentWordEnd;
            return GetCurrentWord(text, start, out currentWordStart, out currentWordEnd);
        }

        /// <summary>
        /// A start past the end is clamped to the text length, giving an empty right side and no
        /// current word.
        /// </summary>
        public string GetCurrentWord(string text, int start, out int currentWordStart, out int currentWordEnd)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (start < 0)
                throw new ArgumentException("start must be >= 0", "start");

            start = Math.Min(start, text.Length);
            string leftText = text.Substring(0, start);
            string rightText = text.Substring(start);

            return GetCurrentWord(leftText, rightText, out currentWordStart, out currentWordEnd);
        }

        public string GetCurrentWord(string leftText, string rightText)
        {
            if (leftText == null)
                throw new ArgumentNullException("leftText");

            if (rightText == null)
                throw new ArgumentNullException("rightText");

            int start;
            int end;
            return GetCurrentWord(leftText, rightText, out start, out end);
        }

        /// <summary>
        /// The reported span defaults to an empty span at the caret, and it changes only when the
        /// right side starts with non-whitespace. If the left side also ends in non-whitespace, the
        /// current word is the word in the joined token that covers the caret. FindText then
        /// locates it case-insensitively nearest the caret. With left "say he" and right "llo,
        /// you", the joined token "hello, " gives "hello" at 4..9.
        /// </summary>
        public string GetCurrentWord(string leftText, string rightText, out int currentWordStart, out int currentWordEnd)
        {
            if (leftText == null)
                throw new ArgumentNullException("leftText");

            if (rightText == null)
                throw new ArgumentNullException("rightText");

            var currentWord = string.Empty;
            currentWordStart = leftText.Length;
            currentWordEnd = currentWordStart;

            var rightLeadingToken = GetLeadingTokens(rightText, 1);
            var rightToken = rightLeadingToken.Count > 0 ? rightLeadingToken[0] : string.Empty;
            if (rightToken != string.Empty && !char.IsWhiteSpace(rightToken[0]))
            {
                var leftTrailingToken = GetTrailingTokens(leftText, 1);
                var leftToken = leftTrailingToken.Count > 0 ? leftTrailingToken[0] : string.Empty;
                if (leftToken != string.Empty && !char.IsWhiteSpace(leftToken[leftToken.Length - 1]))
                {
                    var currentWordsList = GetWordsFromToken(leftToken + rightToken);
                    var currentTokenCharInexText = 0;
                    foreach (var word in currentWordsList)
                    {
                        currentTokenCharInexText += word.Length;
                        // A running length greater than the left token's length means this word
                        // contains the character just right of the caret.
                        if (currentTokenCharInexText > leftToken.Length)
                        {
                            currentWord = word;
                            break;
                        }
                    }
                }
                else
                {
                    // With the caret at a token start, the current word is the first word of the
                    // right token.
                    currentWord = GetLeadingWords(rightToken, 1)[0];
                }

                string text = leftText + rightText;
                int start = leftText.Length;
                FindText(currentWord, text, start, true, out currentWordStart, out currentWordEnd);
            }

            return currentWord;
        }

        /// <summary>
        /// Grows the span one character at a time in each direction until it would include
        /// whitespace or NegativeAckChar. In "ab cd" from 4 this gives "cd" at 3..5, and between
        /// two spaces it gives an empty span at start.
        /// </summary>
        public string GetTextBetweenSpaces(string text, int start, out int startText, out int endText)
        {
            startText = start;
            endText = start;
            string foundtext;

            // Scan left
            while (startText > 0)
            {
                startText--;
                foundtext = text.Substring(startText, endText - startText);
                if (ContainsWhitespace(foundtext))
                {
                    startText++;
                    break;
                }
            }

            // Scan right
            while (endText < text.Length)
            {
                endText++;
                foundtext = text.Substring(startText, endText - startText);
                if (ContainsWhitespace(foundtext))
                {
                    endText--;
                    break;
                }
            }

            foundtext = text.Substring(startText, endText - startText);

            return foundtext;
        }

        /// <summary>
        /// Finds the first run of whitespace, or of NegativeAckChar, at or after start. When none
        /// exists, both offsets are text.Length and the result is empty. A mixed run of the two
        /// kinds is split at the first change.
        /// </summary>
        public string GetNextWhitespace(string text, int start, out int whitespaceStart, out int whitespaceEnd)
        {
            Regex regex = new Regex(@"(\s+|\x15+)");
            whitespaceStart = text.Length;
            whitespaceEnd = text.Length;

            if (!regex.IsMatch(text, start))
                return string.Empty;

            Match match = regex.Match(text, start);

            whitespaceStart = match.Index;
            whitespaceEnd = match.Index + match.Length;

            return match.Value;
        }

        /// <summary>
        /// Includes the word at start only when start is at that word's beginning; otherwise the
        /// span begins after that word. Further words come from the remaining text, and whitespace
        /// pieces are included but not counted. In "one two three" from 4 with 2 words, this gives
        /// "two", " " and "three" spanning 4..13.
        /// </summary>
        public List<string> GetNextWordsList(string text, int start, int wordCt, out int nextWordsStart, out int nextWordsEnd)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (start < 0)
                throw new ArgumentException("start must be >= 0", "start");

            if (wordCt <= 0)
                throw new ArgumentException("wordCt must be > 0", "wordCt");

            var leadingWords = new List<string>();

            int foundWordCt = 0;

            var currentWord = GetCurrentWord(text, start, out nextWordsStart, out nextWordsEnd);

            if (IsBeginningOfWord(text, start))
            {
                leadingWords.Add(currentWord);
                foundWordCt++;
            }
            else
            {
                // Moves the span start to the end of the partial word; with no word at start, both
                // offsets already equal start.
                nextWordsStart = nextWordsEnd;
            }

            // Stops at the end of the text even when fewer than wordCt words were found.
            while (foundWordCt < wordCt && nextWordsEnd < text.Length)
            {
                var substring = text.Substring(nextWordsEnd);
                var words = GetLeadingWords(substring, wordCt - foundWordCt);
                foreach (var word in words)
                {
                    // if we found a word boundary, bump our count
                    if (word.Trim() != String.Empty)
                        foundWordCt++;

                    nextWordsEnd += word.Length;
                    leadingWords.Add(word);

                    if (foundWordCt == wordCt)
                        break;
                }
            }

            return leadingWords;
        }

        public string GetNextWords(string text, int start, int wordCt, out int nextWordsStart, out int nextWordsEnd)
        {
            return GetNextWords(text, start, wordCt, false, out nextWordsStart, out nextWordsEnd);
        }

        /// <summary>
        /// Concatenates the pieces. With trimWhiteSpace, the offsets move inward by the whitespace
        /// removed from each end.
        /// </summary>
        public string GetNextWords(string text, int start, int wordCt, bool trimWhiteSpace, out int nextWordsStart, out int nextWordsEnd)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (start < 0)
                throw new ArgumentException("start must be >= 0", "start");

            if (wordCt <= 0)
                throw new ArgumentException("wordCt must be > 0", "wordCt");

            var leadingWordsList = GetNextWordsList(text, start, wordCt, out nextWordsStart, out nextWordsEnd);
            string leadingWords = string.Empty;
            foreach (var word in leadingWordsList)
                leadingWords += word;

            if (trimWhiteSpace)
                leadingWords = TrimWhiteSpace(leadingWords, ref nextWordsStart, ref nextWordsEnd);

            return leadingWords;
        }

        /// <summary>
        /// Mirror of GetNextWordsList. Start 0 yields an empty list at 0..0, and the word ending
        /// just before start is counted only when start is at its end. Earlier words are prepended
        /// while the span start moves left by each piece's length.
        /// </summary>
        public List<string> GetPreviousWordsList(string text, int start, int wordCt, out int previousWordsStart, out int previousWordsEnd)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (start < 0)
                throw new ArgumentException("start must be >= 0", "start");

            if (wordCt <= 0)
                throw new ArgumentException("wordCt must be > 0", "wordCt");

            var trailingWords = new List<string>();
            int foundWordCt = 0;

            if (start == 0)
            {
                previousWordsStart = 0;
                previousWordsEnd = 0;
                return trailingWords;
            }

            var currentWord = GetCurrentWord(text, start - 1, out previousWordsStart, out previousWordsEnd);

            if (IsEndOfWord(text, start))
            {
                trailingWords.Add(currentWord);
                foundWordCt++;
            }
            else
            {
                // When start is inside a word, the span ends at that word's start, so the partial
                // word is not taken.
                previousWordsEnd = previousWordsStart;
            }

            // With no word before the caret, for instance after a space, the span restarts as an
            // empty span at start.
            if (currentWord == string.Empty)
            {
                previousWordsStart = start;
                previousWordsEnd = start;
            }

            while (foundWordCt < wordCt && previousWordsStart > 0)
            {
                string substring = text.Substring(0, previousWordsStart);
                List<string> words = GetTrailingWords(substring, wordCt - foundWordCt);
                for (int i = words.Count - 1; i >= 0; --i)
                {
                    var word = words[i];

                    // if we found a word boundary, bump our count
                    if (word.Trim() != String.Empty)
                        foundWordCt++;

                    previousWordsStart -= word.Length;
                    trailingWords.Insert(0, word);

                    if (foundWordCt == wordCt)
                        break;
                }
            }

            return trailingWords;
        }

        public string GetPreviousWords(string text, int start, int wordCt, out int previousWordsStart, out int previousWordsEnd)
        {
            return GetPreviousWords(text, start, wordCt, false, out previousWordsStart, out previousWordsEnd);
        }

        /// <summary>
        /// Concatenates the pieces in text order; trimming adjusts the offsets in the same way as
        /// GetNextWords.
        /// </summary>
        public string GetPreviousWords(string text, int start, int wordCt, bool trimWhiteSpace, out int previousWordsStart, out int previousWordsEnd)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (start < 0)
                throw new ArgumentException("start must be >= 0", "start");

            if (wordCt <= 0)
                throw new ArgumentException("wordCt must be > 0", "wordCt");

            var trailingWordsList = GetPreviousWordsList(text, start, wordCt, out previousWordsStart, out previousWordsEnd);
            string trailingWords = string.Empty;
            foreach (var word in trailingWordsList)
                trailingWords += word;

            if (trimWhiteSpace)
                trailingWords = TrimWhiteSpace(trailingWords, ref previousWordsStart, ref previousWordsEnd);

            return trailingWords;
        }

        public string GetCurrentSentence(string text, int start, out int sentenceStart, out int sentenceEnd)
        {
            return GetCurrentSentence(text, start, false, out sentenceStart, out sentenceEnd);
        }

        /// <summary>
        /// Moving forward token by token, the sentence ends just after the last punctuation mark of
        /// the first token that has one and is not a known abbreviation, acronym or number, plus
        /// one for a following quote. A line break in the gap before the next token ends it at the
        /// gap. Backward, it skips whitespace, stops after a line break, or starts just after the
        /// previous such token. In "Hi there. How are you? Fine" from 12, the result is " How are
        /// you?" at 9..22, or "How are you?" at 10..22 when trimmed.
        /// </summary>
        public string GetCurrentSentence(string text, int start, bool trimWhiteSpace, out int sentenceStart, out int sentenceEnd)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (start < 0)
                throw new ArgumentException("start must be >= 0", "start");

            int currentTokenStart, currentTokenEnd;
            var currentToken = GetTextBetweenSpaces(text, start, out currentTokenStart, out currentTokenEnd);

            sentenceEnd = currentTokenEnd;
            sentenceStart = currentTokenStart;

            while (sentenceEnd < text.Length)
            {
                var lastPuncuationIx = FindLastPuncuation(currentToken);
                if (ContainsPuncuation(currentToken) && !IsKnownAbbreviation(currentToken) && !IsAcronym(currentToken) && !IsNumeric(currentToken))
                {
                    sentenceEnd = currentTokenStart + lastPuncuationIx + 1;
                    // A quote right after the punctuation, as in `done."`, is taken into the
                    // sentence.
                    if (sentenceEnd < text.Length && ContainsQuote(text.Substring(sentenceEnd, 1))) // punctuation within quotes
                        sentenceEnd++;
                    break;
                }
                else
                {
                    int whitespaceStart, whitespaceEnd;
                    var whitespace = GetNextWhitespace(text, currentTokenEnd, out whitespaceStart, out whitespaceEnd);
                    // A line break with no sentence punctuation before it also ends the sentence,
                    // at the start of that whitespace.
                    if (ContainsVerticalSpace(whitespace)) // No punctuation, but hit a paragraph break.
                    {
                        sentenceEnd = whitespaceStart;
                        break;
                    }
                    else
                    {
                        sentenceEnd = whitespaceEnd;
                        currentToken = GetTextBetweenSpaces(text, sentenceEnd, out currentTokenStart, out currentTokenEnd);
                    }
                }
            }

            while (sentenceStart > 0)
            {
                while (sentenceStart > 0)
                {
                    // Steps left over whitespace so the next test looks at the preceding token.
                    var lastChar = text.Substring(sentenceStart - 1, 1);
                    if (ContainsWhitespace(lastChar))
                        sentenceStart--;
                    else
                        break;
                }

                int whitespaceStart, whitespaceEnd;
                var whitespace = GetNextWhitespace(text, sentenceStart, out whitespaceStart, out whitespaceEnd);
                if (ContainsVerticalSpace(whitespace))
                {
                    // A line break before the sentence means it starts after that whitespace run.
                    sentenceStart = whitespaceEnd;
                    break;
                }
                else
                {
                    currentToken = GetTextBetweenSpaces(text, sentenceStart, out currentTokenStart, out currentTokenEnd);

                    var lastPuncuationIx = FindLastPuncuation(currentToken);
                    if (ContainsPuncuation(currentToken) && !IsKnownAbbreviation(currentToken) && !IsAcronym(currentToken) && !IsNumeric(currentToken))
                    {
                        sentenceStart = currentTokenStart + lastPuncuationIx + 1;
                        if (sentenceStart < text.Length && ContainsQuote(text.Substring(sentenceStart, 1))) // punctuation within quotes
                            sentenceStart++;
                        break;
                    }
                    else
                    {
                        sentenceStart = currentTokenStart;
                    }
                }
            }

            // Crossed or empty bounds mean no sentence; both offsets become -1.
            if (sentenceStart >= sentenceEnd)
            {
                sentenceStart = -1;
                sentenceEnd = -1;
                return string.Empty;
            }

            // A span of only whitespace is treated as no sentence as well.
            if (string.IsNullOrEmpty(text.Substring(sentenceStart, sentenceEnd - sentenceStart).Trim()))
            {
                sentenceStart = -1;
                sentenceEnd = -1;
                return string.Empty;
            }

            var sentence = text.Substring(sentenceStart, sentenceEnd - sentenceStart);
            if (trimWhiteSpace)
                sentence = TrimWhiteSpace(sentence, ref sentenceStart, ref sentenceEnd);
            return sentence;
        }

        public string GetNextSentence(string text, int start, out int nextSentenceStart, out int nextSentenceEnd)
        {
            return GetNextSentence(text, start, false, out nextSentenceStart, out nextSentenceEnd);
        }

        /// <summary>
        /// If start is inside a sentence, the search begins at its end. Leading whitespace and
        /// NegativeAckChar pieces are skipped, and the first visible piece starts the next
        /// sentence. Pieces are then appended until one ends a line or a sentence; that piece is
        /// included. With nothing found, the offsets stay -1.
        /// </summary>
        public string GetNextSentence(string text, int start, bool trimWhiteSpace, out int nextSentenceStart, out int nextSentenceEnd)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (start < 0)
                throw new ArgumentException("start must be >= 0", "start");

            var nextSentence = string.Empty;
            nextSentenceStart = -1;
            nextSentenceEnd = -1;

            int currentSentenceStart, currentSentenceEnd;
            var currentSentence = GetCurrentSentence(text, start, out currentSentenceStart, out currentSentenceEnd);
            if (currentSentence != string.Empty)
                start = currentSentenceEnd; // move to end of current sentence

            while (start < text.Length)
            {
                var substring = text.Substring(start);
                var word = GetLeadingWords(substring, 1)[0];

                if (nextSentenceStart == -1)
                {
                    var beginChar = word[0];
                    // Pieces starting with whitespace or NegativeAckChar before the sentence only
                    // advance the position.
                    if (!char.IsWhiteSpace(beginChar) && beginChar != NegativeAckChar)
                    {
                        nextSentenceStart = start; // move to beginning of next sentence
                        nextSentenceEnd = start;
                    }
                }

                if (nextSentenceStart != -1)
                {
                    nextSentence += word;
                    nextSentenceEnd += word.Length;

                    // A piece ending a line or paragraph closes the sentence; IsEndOfSentence is
                    // consulted only when it does not.
                    var isEndOfLineOrParagraph = IsEndOfLineOrParagraph(word);
                    var isEndOfSentence = !isEndOfLineOrParagraph && IsEndOfSentence(word);
                    if (isEndOfLineOrParagraph || isEndOfSentence)
                        break;
                }

                start += word.Length;
            }

            if (trimWhiteSpace)
                nextSentence = TrimWhiteSpace(nextSentence, ref nextSentenceStart, ref nextSentenceEnd);

            return nextSentence;
        }

        public string GetPreviousSentence(string text, int start, out int previousSentenceStart, out int previousSentenceEnd)
        {
            return GetPreviousSentence(text, start, false, out previousSentenceStart, out previousSentenceEnd);
        }

        public string GetPreviousSentence(string text, int start, bool trimWhiteSpace, out int previousSentenceStart, out int previousSentenceEnd)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (start < 0)
                throw new ArgumentException("start must be >= 0", "start");

            var previousSentence = string.Empty;
            previousSentenceStart = -1;
            previousSentenceEnd = -1;

            int currentSentenceStart, currentSentenceEnd;
            // Trimming places start on the first visible character of the current sentence, so the
            // backward walk begins in the gap before it.
            var currentSentence = GetCurrentSentence(text, start, true, out currentSentenceStart, out currentSentenceEnd);
            if (currentSentence != string.Empty)
                start = currentSentenceStart; // move to beginning of current sentence

            while (start > 0)
            {
                var substring = text.Substring(0, start);
                var word = GetTrailingWords(substring, 1)[0];

                if (previousSentenceEnd == -1)
                {
                    var beginChar = word[0];
                    // The first visible piece walking back is the last piece of the previous
                    // sentence and is kept even if it ends a sentence.
                    if (!char.IsWhiteSpace(beginChar) && beginChar != NegativeAckChar)
                    {
                        previousSentence = word;
                        previousSentenceStart = start - word.Length;
                        previousSentenceEnd = start;
                    }
                }
                else
                {
                    // From then on, a piece that ends a sentence or line belongs to the sentence
                    // before, so the walk stops before prepending it.
                    var isEndOfLineOrParagraph = IsEndOfLineOrParagraph(word);
                    var isEndOfSentence = !isEndOfLineOrParagraph && IsEndOfSentence(word);
                    if (isEndOfLineOrParagraph || isEndOfSentence)
                        break;

                    previousSentence = word + previousSentence;
                    previousSentenceStart -= word.Length;
                }

                start -= word.Length;
            }

            if (trimWhiteSpace)
                previousSentence = TrimWhiteSpace(previousSentence, ref previousSentenceStart, ref previousSentenceEnd);

            return previousSentence;
        }

        /// <summary>
        /// Picks the first marker kind present, in the order "\r\n", "\r", "\n", NegativeAckChar,
        /// and defaults to "\r\n". Once any "\r\n" appears, every paragraph search in that text
        /// looks only for "\r\n".
        /// </summary>
        public string GetParagraphMarker(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (text.Contains("\r\n"))
                return "\r\n";
            if (text.Contains("\r"))
                return "\r";
            if (text.Contains("\n"))
                return "\n";
            else if (text.Contains(NegativeAckChar))
                return NegativeAckChar.ToString();

            return "\r\n";
        }

        public string GetCurrentParagraph(string text, int start, out int paragraphStart, out int paragraphEnd)
        {
            return GetCurrentParagraph(text, start, false, out paragraphStart, out paragraphEnd);
        }

        /// <summary>
        /// Searches left of start for a marker to find the paragraph start, and right of start for
        /// the next marker to find its end, falling back to 0 and text.Length. Unless trimming, the
        /// end extends over the whitespace after it so the marker is included. In "a\r\nbc\r\nd"
        /// from 4, the result is "bc\r\n" at 3..7.
        /// </summary>
        public string GetCurrentParagraph(string text, int start, bool trimWhiteSpace, out int paragraphStart, out int paragraphEnd)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (start < 0)
                throw new ArgumentException("start must be >= 0", "start");

            start = Math.Min(start, text.Length);

            paragraphStart = 0;
            paragraphEnd = 0;
            var paragraphMarker = GetParagraphMarker(text);

            int textStart;
            int textEnd;
            var foundText = FindText(paragraphMarker, text, true, false, false, start, true, out textStart, out textEnd);

            paragraphStart = foundText ? textEnd : 0;

            foundText = FindText(paragraphMarker, text, false, true, false, start, true, out textStart, out textEnd);

            paragraphEnd = foundText ? textStart : text.Length;

            var paragraph = string.Empty;
            if (paragraphEnd > paragraphStart)
            {
                if (!trimWhiteSpace)
                {
                    // move selection to include paragraph marker
                    for (int i = paragraphEnd; i < text.Length; i++)
                    {
                        if (!char.IsWhiteSpace(text[i]))
                            break;
                        paragraphEnd++;
                    }
                }

                paragraph = text.Substring(paragraphStart, paragraphEnd - paragraphStart);
            }

            return paragraph;
        }

        public string GetNextParagraph(string text, int start, out int nextParagraphStart, out int nextParagraphEnd)
        {
            return GetNextParagraph(text, start, false, out nextParagraphStart, out nextParagraphEnd);
        }

        /// <summary>
        /// Finds the next marker after start, then the first visible character after it as the
        /// paragraph start, and the following marker as its end. If no marker is found, start stays
        /// 0 and the result is empty. A next paragraph always follows a marker, so a start of 0 can
        /// only mean none was found.
        /// </summary>
        public string GetNextParagraph(string text, int start, bool trimWhiteSpace, out int nextParagraphStart, out int nextParagraphEnd)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (start < 0)
                throw new ArgumentException("start must be >= 0", "start");

            nextParagraphStart = 0;
            nextParagraphEnd = 0;
            var paragraphMarker = GetParagraphMarker(text);

            int textStart;

            int textEnd;
            if (FindText(paragraphMarker, text, false, true, false, start, true, out textStart, out textEnd))
            {
                // search for start of next paragraph
                for (int i = textEnd; i < text.Length; i++)
                {
                    char c = text[i];
                    var isVisibleChar = !char.IsWhiteSpace(c) && c != NegativeAckChar;
                    if (isVisibleChar)
                    {
                        nextParagraphStart = i;
                        break;
                    }
                }

                if (nextParagraphStart > 0)
                {
                    // search for end of next paragraph
                    var foundText = FindText(paragraphMarker, text, false, true, false, nextParagraphStart, true, out textStart, out textEnd);
                    nextParagraphEnd = foundText ? textStart : text.Length;
                }
            }

            var paragraph = string.Empty;
            if (nextParagraphEnd > nextParagraphStart)
            {
                if (!trimWhiteSpace)
                {
                    // move selection to include paragraph marker
                    for (int i = nextParagraphEnd; i < text.Length; i++)
                    {
                        if (!char.IsWhiteSpace(text[i]))
                            break;
                        nextParagraphEnd++;
                    }
                }

                paragraph = text.Substring(nextParagraphStart, nextParagraphEnd - nextParagraphStart);
            }

            return paragraph;
        }

        public string GetPreviousParagraph(string text, int start, out int previousParagraphStart, out int previousParagraphEnd)
        {
            return GetPreviousParagraph(text, start, false, out previousParagraphStart, out previousParagraphEnd);
        }

        /// <summary>
        /// Finds a marker before start, then the last visible character before that marker as the
        /// previous paragraph's end. The marker before that end gives its start, or 0 if there is
        /// none. Without trimming, trailing whitespace and the marker are included as in the other
        /// paragraph methods.
        /// </summary>
        public string GetPreviousParagraph(string text, int start, bool trimWhiteSpace, out int previousParagraphStart, out int previousParagraphEnd)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (start < 0)
                throw new ArgumentException("start must be >= 0", "start");

            previousParagraphStart = 0;
            previousParagraphEnd = 0;
            var paragraphMarker = GetParagraphMarker(text);

            int textStart;
            int textEnd;
            if (FindText(paragraphMarker, text, true, false, false, start, true, out textStart, out textEnd))
            {
                // search for end of previous paragraph
                for (int i = textStart - 1; i >= 0; i--)
                {
                    char c = text[i];
                    var isVisibleChar = !char.IsWhiteSpace(c) && c != NegativeAckChar;
                    if (isVisibleChar)
                    {
                        previousParagraphEnd = i + 1;
                        break;
                    }
                }

                if (previousParagraphEnd > 0)
                {
                    // search for start of previous paragraph
                    var foundText = FindText(paragraphMarker, text, true, false, false, previousParagraphEnd, true, out textStart, out textEnd);
                    previousParagraphStart = foundText ? textEnd : 0;
                }
            }

            var paragraph = string.Empty;
            if (previousParagraphEnd > previousParagraphStart)
            {
                if (!trimWhiteSpace)
                {
                    // move selection to include paragraph marker
                    for (int i = previousParagraphEnd; i < text.Length; i++)
                    {
                        if (!char.IsWhiteSpace(text[i]))
                            break;
                        previousParagraphEnd++;
                    }
                }

                paragraph = text.Substring(previousParagraphStart, previousParagraphEnd - previousParagraphStart);
            }

            return paragraph;
        }

        #endregion

        #region Getting Fields

        /// <summary>
        /// Returns a field from a '[' at or after start through the next ']' after it, inclusive.
        /// If none is found from start, it retries once from 0, so the search wraps around the
        /// text. In "A [x] B [y]", from 6 this gives "[y]" at 8..11, and from 9 it wraps to "[x]"
        /// at 2..5.
        /// </summary>
        public string GetNextField(string text, int start, out int nextFieldStart, out int nextFieldEnd)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                nextFieldStart = -1;
                nextFieldEnd = -1;
                return string.Empty;
            }

            var nextField = string.Empty;

            int textEnd;

            var leftFound = FindText("[", text, false, true, start, true, out nextFieldStart, out textEnd);
            var rightFound = FindText("]", text, false, true, nextFieldStart, true, out nextFieldEnd, out textEnd);

            if (leftFound && rightFound)
            {
                // Makes the end exclusive so the closing bracket is part of the field.
                nextFieldEnd++;
                nextField = text.Substring(nextFieldStart, nextFieldEnd - nextFieldStart);
            }
            else if (start > 0)
            {
                nextField = GetNextField(text, 0, out nextFieldStart, out nextFieldEnd);
            }

            return nextField;
        }

        /// <summary>
        /// Same search as GetNextField, but it skips fields whose inside is not blank and stops at
        /// the first whose content is empty or only whitespace, such as "[]" or "[  ]". Each retry
        /// starts at the previous field's closing bracket, so the loop moves forward until a blank
        /// field is found or no bracket remains, then wraps once from 0.
        /// </summary>
        public string GetNextEmptyField(string text, int start, out int nextFieldStart, out int nextFieldEnd)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                nextFieldStart = -1;
                nextFieldEnd = -1;
                return string.Empty;
            }

            var nextField = string.Empty;

            int textStart;

            bool leftFound, rightFound;
            var next = start;
            do
            {
                leftFound = FindText("[", text, false, true, next, true, out nextFieldStart, out textStart);
                rightFound = FindText("]", text, false, true, nextFieldStart, true, out nextFieldEnd, out textStart);

                if (!leftFound || !rightFound || text.Substring(nextFieldStart + 1, nextFieldEnd - nextFieldStart - 1).Trim().Equals(""))
                    break;

                next = nextFieldEnd;
            } while (true);

            if (leftFound && rightFound)
            {
                nextFieldEnd++;
                nextField = text.Substring(nextFieldStart, nextFieldEnd - nextFieldStart);
            }
            else if (start > 0)
            {
                nextField = GetNextEmptyField(text, 0, out nextFieldStart, out nextFieldEnd);
            }

            return nextField;
        }

        /// <summary>
        /// Searches left from start for a ']' and then left from it for the matching '['. When no
        /// field lies before start, it retries once from the end of the text, wrapping backwards.
        /// </summary>
        public string GetPreviousField(string text, int start, out int previousFieldStart, out int previousFieldEnd)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                previousFieldStart = -1;
                previousFieldEnd = -1;
                return string.Empty;
            }

            var previousField = string.Empty;

            int textStart;

            var leftFound = FindText("]", text, true, false, start, true, out previousFieldEnd, out textStart);
            var rightFound = FindText("[", text, true, false, previousFieldEnd, true, out previousFieldStart, out textStart);

            if (leftFound && rightFound)
            {
                previousFieldEnd++;
                previousField = text.Substring(previousFieldStart, previousFieldEnd - previousFieldStart);
            }
            else if (start < text.Length)
            {
                previousField = GetPreviousField(text, text.Length, out previousFieldStart, out previousFieldEnd);
            }

            return previousField;
        }

        /// <summary>
        /// Backward counterpart of GetNextEmptyField. Fields with content are skipped by continuing
        /// left from each field's opening bracket, and the search wraps once from the end.
        /// </summary>
        public string GetPreviousEmptyField(string text, int start, out int previousFieldStart, out int previousFieldEnd)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                previousFieldStart = -1;
                previousFieldEnd = -1;
                return string.Empty;
            }

            var previousField = string.Empty;

            int textEnd;
            int textStart;

            bool leftFound, rightFound;
            var next = start;
            do
            {
                rightFound = FindText("]", text, true, false, next, true, out previousFieldEnd, out textEnd);
                leftFound = FindText("[", text, true, false, previousFieldEnd, true, out previousFieldStart, out textStart);

                if (!leftFound || !rightFound || text.Substring(previousFieldStart + 1, previousFieldEnd - previousFieldStart - 1).Trim().Equals(""))
                    break;

                next = previousFieldStart;
            } while (true);

            if (leftFound && rightFound)
            {
                previousFieldEnd++;
                previousField = text.Substring(previousFieldStart, previousFieldEnd - previousFieldStart);
            }
            else if (start < text.Length)
            {
                previousField = GetPreviousEmptyField(text, text.Length, out previousFieldStart, out previousFieldEnd);
            }

            return previousField;
        }

        /// <summary>
        /// Starts the wrapping forward search at 0, so the first field in the text is returned.
        /// </summary>
        public string GetFirstField(string text, out int firstFieldStart, out int firstFieldEnd)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                firstFieldStart = -1;
                firstFieldEnd = -1;
                return string.Empty;
            }

            return GetNextField(text, 0, out firstFieldStart, out firstFieldEnd);
        }

        public string GetFirstEmptyField(string text, out int firstFieldStart, out int firstFieldEnd)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                firstFieldStart = -1;
                firstFieldEnd = -1;
                return string.Empty;
            }

            return GetNextEmptyField(text, 0, out firstFieldStart, out firstFieldEnd);
        }

        /// <summary>
        /// Starts the backward search at the end of the text, so the last field is returned.
        /// </summary>
        public string GetLastField(string text, out int lastFieldStart, out int lastFieldEnd)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                lastFieldStart = -1;
                lastFieldEnd = -1;
                return string.Empty;
            }

            return GetPreviousField(text, text.Length, out lastFieldStart, out lastFieldEnd);
        }

        public string GetLastEmptyField(string text, out int lastFieldStart, out int lastFieldEnd)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                lastFieldStart = -1;
                lastFieldEnd = -1;
                return string.Empty;
            }

            return GetPreviousEmptyField(text, text.Length, out lastFieldStart, out lastFieldEnd);
        }

        #endregion

        #region Deleting Methods

        /// <summary>
        /// Computes how the text around a selection must change once the selection is deleted. It
        /// takes the previous word up to the selection start and the text from the selection end
        /// through the next word, and re-runs spacing (LeftFirst) and capitalization on them.
        /// Deleting "big" (6..9) from "Hello big world" leaves "Hello " and " world", so 0..15
        /// becomes "Hello world" with caret offset 5. An unchanged join returns an empty string and
        /// keeps the selection span; an empty selection returns null.
        /// </summary>
        public string DeleteSelectedText(string text, int selectStart, int selectEnd, out int deleteStart, out int deleteEnd, out int adjustedNextWordLength, int numSpacesAfterSentence, out int newCaretOffset)
        {
            deleteStart = -1;
            deleteEnd = -1;
            newCaretOffset = 0;

            if (selectStart == selectEnd)
            {
                adjustedNextWordLength = 0;
                return null;
            }

            if (text == null)
                throw new ArgumentNullException("text");

            if (selectEnd < selectStart)
                throw new ArgumentException("end must be >= start", "end");

            selectStart = Math.Max(0, selectStart);
            selectEnd = Math.Min(text.Length, selectEnd);

            deleteStart = selectStart;
            deleteEnd = selectEnd;
            int nextWordStart;
            int nextWordEnd;
            var nextWord = GetNextWords(text, selectEnd, 1, false, out nextWordStart, out nextWordEnd);
            // A next word that begins with a line break is ignored, so nothing on the following
            // line is adjusted; otherwise trailing line breaks are cut from it.
            if (nextWord.Trim(' ').StartsWith("\r") || nextWord.Trim(' ').StartsWith("\n"))
            {
                nextWord = string.Empty;
                nextWordStart = deleteEnd;
                nextWordEnd = deleteEnd;
            }
            else
            {
                while (nextWord.EndsWith("\r") || nextWord.EndsWith("\n"))
                {
                    nextWord = nextWord.Substring(0, nextWord.Length - 1);
                    nextWordEnd--;
                }
            }

            int previousWordStart;
            int previousWordEnd;
            var previousWord = GetPreviousWords(text, selectStart, 1, out previousWordStart, out previousWordEnd);
            // The same rule for the left side: a previous word ending in a line break is ignored,
            // and leading line breaks are cut.
            if (previousWord.Trim(' ').EndsWith("\r") || previousWord.Trim(' ').EndsWith("\n"))
            {
                previousWord = string.Empty;
                previousWordStart = deleteStart;
                previousWordEnd = deleteStart;
            }
            else
            {
                while (previousWord.StartsWith("\r") || previousWord.StartsWith("\n"))
                {
                    previousWord = previousWord.Substring(1);
                    previousWordStart++;
                }
            }

            var leftContext = text.Substring(previousWordStart, selectStart - previousWordStart);
            var rightContext = text.Substring(selectEnd, nextWordEnd - selectEnd);

            // The insert text is empty, so only the two contexts and their flags matter.
            var criteria = GetTextInsertionCriteria(string.Empty, leftContext, rightContext, null, null);
            AdjustSpacing(criteria.LeftContext, criteria.RightContext, numSpacesAfterSentence, AdjustmentPriority.LeftFirst, criteria.NumSpacesAfterListItem);
            AdjustCapitalization(criteria.LeftContext, criteria.RightContext);

            var initialTextToAdjust = leftContext + rightContext;
            var adjustedText = criteria.LeftContext.AdjustedValue + criteria.RightContext.AdjustedValue;
            // Set even when nothing changes; it is the length of the left context after
            // adjustment.
            newCaretOffset = criteria.LeftContext.AdjustedValue.Length;

            // Only a real change widens the delete span to cover both contexts, so callers replace
            // exactly the region the returned text stands for.
            if (adjustedText != initialTextToAdjust)
            {
                deleteStart -= leftContext.Length;
                deleteEnd += rightContext.Length;
                adjustedNextWordLength = nextWord.Length;
            }
            else
            {
                adjustedText = string.Empty;
                adjustedNextWordLength = 0;
            }

            return adjustedText;
        }

        /// <summary>
        /// Deletes wordCt words from start, then repairs the join between the word left of the
        /// deletion and the word right of it. The left word is the partial word at start when start
        /// is mid-word, otherwise the previous word. When the repair changes the join, the span is
        /// widened over both words and the adjusted join is returned; otherwise the result is
        /// empty.
        /// </summary>
        public string DeleteNextWords(string text, int start, int wordCt, out int deleteStart, out int deleteEnd, out int adjustedNextWordLength, int numSpacesAfterSentence)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (start < 0)
                throw new ArgumentException("start must be >= 0", "start");

            if (wordCt <= 0)
                throw new ArgumentException("wordCt must be > 0", "wordCt");

            List<string> words = GetNextWordsList(text, start, wordCt, out deleteStart, out deleteEnd);
            if (words.Count == 0)
            {
                deleteStart = -1;
                deleteEnd = -1;
                adjustedNextWordLength = 0;
                return string.Empty;
            }

            if (words.Count > 1 && words[0].Trim().Length == 0)
            {
                deleteStart += words[0].Length; // move start of deleted text beyond space delimiter between last word selected and next word
            }

            string lastWord = words[words.Count - 1];
            string deletedLastWord = string.Empty;
            // Copies the last piece up to its first line break, so "word\r\n" becomes "word" and
            // the end moves back by 2, leaving the break in the text.
            foreach (var c in lastWord)
            {
                if (IsCarriageReturnOrNewLine(c))
                {
                    // keep new lines intact
                    break;
                }
                deletedLastWord += c.ToString();
            }
            deleteEnd -= (lastWord.Length - deletedLastWord.Length); // update end of deleted text

            words[words.Count - 1] = deletedLastWord;

            int currentWordStart, currentWordEnd;
            var currentWord = GetCurrentWord(text, start, out currentWordStart, out currentWordEnd);
            string leftWord;
            if (currentWord != string.Empty && !IsBeginningOfWord(text, start))
            {
                leftWord = currentWord;
            }
            else
            {
                // The previous word is looked up from the possibly moved deleteStart, so
                // whitespace already kept out of the span is not treated as the left word.
                List<string> previousWords = GetPreviousWordsList(text, deleteStart, 1, out currentWordStart, out currentWordEnd);
                leftWord = previousWords.Count > 0 ? previousWords[0] : string.Empty;
            }

            int nextWordStart, nextWordEnd;
            // The word at the new end is the right side of the join.
            var nextWord = GetCurrentWord(text, deleteEnd, out nextWordStart, out nextWordEnd);

            var criteria = GetTextInsertionCriteria(string.Empty, leftWord, nextWord, null, null);
            AdjustSpacing(criteria.LeftContext, criteria.RightContext, numSpacesAfterSentence, AdjustmentPriority.LeftFirst, criteria.NumSpacesAfterListItem);
            AdjustCapitalization(criteria.LeftContext, criteria.RightContext);

            var initialTextToAdjust = leftWord + nextWord;
            var adjustedText = criteria.LeftContext.AdjustedValue + criteria.RightContext.AdjustedValue;

            if (adjustedText != initialTextToAdjust)
            {
                deleteStart -= leftWord.Length;
                deleteEnd += nextWord.Length;
                adjustedNextWordLength = nextWord.Length;
            }
            else
            {
                adjustedText = string.Empty;
                adjustedNextWordLength = 0;
            }

            return adjustedText;
        }

        /// <summary>
        /// Deletes wordCt words before start and repairs the join like DeleteNextWords, keeping a
        /// line break at the end of the span.
        /// </summary>
        public string DeletePreviousWords(string text, int start, int wordCt, out int deleteStart, out int deleteEnd, out int adjustedNextWordLength, int numSpacesAfterSentence)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (start < 0)
                throw new ArgumentException("start must be >= 0", "start");

            if (wordCt <= 0)
                throw new ArgumentException("wordCt must be > 0", "wordCt");

            List<string> words = GetPreviousWordsList(text, start, wordCt, out deleteStart, out deleteEnd);
            if (words.Count == 0)
            {
                deleteStart = -1;
                deleteEnd = -1;
                adjustedNextWordLength = 0;
                return string.Empty;
            }

            string lastWord = words[words.Count - 1];
            string deletedLastWord = string.Empty;
            foreach (var c in lastWord)
            {
                if (IsCarriageReturnOrNewLine(c))
                {
                    // keep new lines intact
                    break;
                }
                deletedLastWord += c.ToString();
            }
            deleteEnd -= (lastWord.Length - deletedLastWord.Length); // update end of deleted text

            words[words.Count - 1] = deletedLastWord;

            int currentWordStart, currentWordEnd;
            var leftWord = string.Empty;
            // A space or line break just before the deletion means the left side is a whole
            // previous word. Otherwise the partial word ending at deleteStart is used, and at
            // position 0 the left side is empty.
            var isWhiteSpaceChar = deleteStart > 1 && (IsSpace(text[deleteStart - 1]) || IsCarriageReturnOrNewLine(text[deleteStart - 1]));
            // if backspace, get previous whole word
            // else get word prior to delete start
            if (isWhiteSpaceChar)
            {
                var previousWords = GetPreviousWordsList(text, deleteStart, 1, out currentWordStart, out currentWordEnd);
                leftWord = previousWords.Count > 0 ? previousWords[0] : string.Empty;
            }
            else if (deleteStart > 0)
            {
                leftWord = GetCurrentWord(text, deleteStart - 1, out currentWordStart, out currentWordEnd);
            }

            int nextWordStart, nextWordEnd;
            var nextWord = GetCurrentWord(text, deleteEnd, out nextWordStart, out nextWordEnd);

            var criteria = GetTextInsertionCriteria(string.Empty, leftWord, nextWord, null, null);
            AdjustSpacing(criteria.LeftContext, criteria.RightContext, numSpacesAfterSentence, AdjustmentPriority.LeftFirst, criteria.NumSpacesAfterListItem);
            AdjustCapitalization(criteria.LeftContext, criteria.RightContext);

            var initialTextToAdjust = leftWord + nextWord;
            var adjustedText = criteria.LeftContext.AdjustedValue + criteria.RightContext.AdjustedValue;

            if (adjustedText != initialTextToAdjust)
            {
                deleteStart -= leftWord.Length;
                deleteEnd += nextWord.Length;
                adjustedNextWordLength = nextWord.Length;
            }
            else
            {
                adjustedText = string.Empty;
                adjustedNextWordLength = 0;
            }

            return adjustedText;
        }

        /// <summary>
        /// Deletes the sentence around start. If the sentence contains a line break, deleteEnd
        /// stops at the first one, checking "\r\n", then "\r", then "\n", so the break stays. The
        /// returned string is the whole sentence; only deleteEnd is shortened.
        /// </summary>
        public string DeleteCurrentSentence(string text, int start, out int deleteStart, out int deleteEnd)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (start < 0)
                throw new ArgumentException("start must be >= 0", "start");

            var currentSentence = GetCurrentSentence(text, start, out deleteStart, out deleteEnd);

            if (currentSentence == string.Empty)
            {
                deleteStart = -1;
                deleteEnd = -1;
                return string.Empty;
            }

            var crIx = currentSentence.IndexOf("\r\n");
            if (crIx == -1)
            {
                crIx = currentSentence.IndexOf("\r");
                if (crIx == -1)
                    crIx = currentSentence.IndexOf("\n");
            }
            if (crIx >= 0)
            {
                deleteEnd -= (currentSentence.Length - crIx);
            }

            return currentSentence;
        }

        /// <summary>
        /// Same line-break rule as DeleteCurrentSentence, applied to the sentence after the one at
        /// start.
        /// </summary>
        public string DeleteNextSentence(string text, int start, out int deleteStart, out int deleteEnd)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (start < 0)
                throw new ArgumentException("start must be >= 0", "start");

            var nextSentence = GetNextSentence(text, start, false, out deleteStart, out deleteEnd);

            if (nextSentence == string.Empty)
            {
                deleteStart = -1;
                deleteEnd = -1;
                return string.Empty;
            }

            var crIx = nextSentence.IndexOf("\r\n");
            if (crIx == -1)
            {
                crIx = nextSentence.IndexOf("\r");
                if (crIx == -1)
                    crIx = nextSentence.IndexOf("\n");
            }
            if (crIx >= 0)
            {
                deleteEnd -= (nextSentence.Length - crIx);
            }

            return nextSentence;
        }

        /// <summary>
        /// Same line-break rule, applied to the sentence before the one at start.
        /// </summary>
        public string DeletePreviousSentence(string text, int start, out int deleteStart, out int deleteEnd)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (start < 0)
                throw new ArgumentException("start must be >= 0", "start");

            var previousSentence = GetPreviousSentence(text, start, out deleteStart, out deleteEnd);

            if (previousSentence == string.Empty)
            {
                deleteStart = -1;
                deleteEnd = -1;
                return string.Empty;
            }

            var crIx = previousSentence.IndexOf("\r\n");
            if (crIx == -1)
            {
                crIx = previousSentence.IndexOf("\r");
                if (crIx == -1)
                    crIx = previousSentence.IndexOf("\n");
            }
            if (crIx >= 0)
            {
                deleteEnd -= (previousSentence.Length - crIx);
            }

            return previousSentence;
        }

        /// <summary>
        /// Deletes the paragraph around start including its trailing marker and whitespace,
        /// reporting -1 offsets when there is no paragraph.
        /// </summary>
        public string DeleteCurrentParagraph(string text, int start, out int deleteStart, out int deleteEnd)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (start < 0)
                throw new ArgumentException("start must be >= 0", "start");

            var currentParagraph = GetCurrentParagraph(text, start, out deleteStart, out deleteEnd);

            if (currentParagraph == string.Empty)
            {
                deleteStart = -1;
                deleteEnd = -1;
                return string.Empty;
            }

            return currentParagraph;
        }

        /// <summary>
        /// Deletes the paragraph after the next marker, with the same -1 convention.
        /// </summary>
        public string DeleteNextParagraph(string text, int start, out int deleteStart, out int deleteEnd)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (start < 0)
                throw new ArgumentException("start must be >= 0", "start");

            var nextParagraph = GetNextParagraph(text, start, out deleteStart, out deleteEnd);

            if (nextParagraph == string.Empty)
            {
                deleteStart = -1;
                deleteEnd = -1;
                return string.Empty;
            }

            return nextParagraph;
        }

        /// <summary>
        /// Deletes the paragraph before the previous marker, with the same -1 convention.
        /// </summary>
        public string DeletePreviousParagraph(string text, int start, out int deleteStart, out int deleteEnd)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (start < 0)
                throw new ArgumentException("start must be >= 0", "start");

            var previousParagraph = GetPreviousParagraph(text, start, out deleteStart, out deleteEnd);

            if (previousParagraph == string.Empty)
            {
                deleteStart = -1;
                deleteEnd = -1;
                return string.Empty;
            }

            return previousParagraph;
        }

        #endregion

        #region Getting Context

        /// <summary>
        /// Returns the end of the text holding up to wordCt words, stopping before the whitespace
        /// that precedes the next word or just after a line break. "one two three" with 2 gives
        /// "two three", and "a\r\nb c" with 4 gives "b c". Trailing whitespace is kept, and
        /// reaching index 0 returns the whole text.
        /// </summary>
        public string GetLeftContext(string textToLeftOfSelection, int wordCt)
        {
            if (string.IsNullOrEmpty(textToLeftOfSelection) || wordCt == 0)
                return string.Empty;

            bool onWord = false;
            int numWords = 0;

            var charIndex = textToLeftOfSelection.Length - 1;
            do
            {
                var c = textToLeftOfSelection[charIndex];

                var isCROrNewLine = IsCarriageReturnOrNewLine(c);

                // if we find a word boundary, bump our count
                if (char.IsWhiteSpace(c) || isCROrNewLine)
                {
                    onWord = false;

                    // A line break ends the context even before wordCt words are found, so context
                    // never crosses lines.
                    if (numWords == wordCt || isCROrNewLine)
                    {
                        charIndex++;
                        break;
                    }
                }
                else if (!onWord)
                {
                    if (numWords == wordCt)
                    {
                        charIndex++;
                        break;
                    }

                    onWord = true;
                    numWords++;
                }

                if (charIndex == 0)
                    break;

                charIndex--;

            } while (true);

            return textToLeftOfSelection.Substring(charIndex);
        }

        /// <summary>
        /// Returns the start of the text holding up to wordCt words, stopping at the whitespace
        /// after the last counted word or at a line break. "one two three" with 2 gives "one two",
        /// and text starting with "\r\n" gives an empty string. Leading spaces are kept.
        /// </summary>
        public string GetRightContext(string textToRightOfSelection, int wordCt)
        {
            if (string.IsNullOrEmpty(textToRightOfSelection) || wordCt == 0)
                return string.Empty;

            bool onWord = false;
            int numWords = 0;

            int charIndex = 0;
            do
            {
                var c = textToRightOfSelection[charIndex];

                bool isCROrNewLine = IsCarriageReturnOrNewLine(c);

                // if we find a word boundary, bump our count
                if (char.IsWhiteSpace(c) || isCROrNewLine)
                {
                    onWord = false;

                    if ((numWords == wordCt) || isCROrNewLine)
                        break;
                }
                else if (!onWord)
                {
                    if (numWords == wordCt)
                        break;

                    onWord = true;
                    numWords++;
                }

                charIndex++;

            } while (charIndex != textToRightOfSelection.Length);
            return textToRightOfSelection.Substring(0, charIndex);
        }

        /// <summary>
        /// The order matters. Left context flags come first, including CanUpperCaseNextWord, which
        /// the insert pieces inherit as a chain. Then each insert piece is evaluated in sequence,
        /// and finally the right context inherits from the last piece, or from the left context
        /// when there are no pieces. The left context's CanLowerCaseNextWord reads only the right
        /// context's value, so it can run before the right context's flags exist.
        /// </summary>
        public TextInsertionCriteria GetTextInsertionCriteria(string insertText, string leftContext, string rightContext, List<int> leftQuotes, List<int> rightQuotes)
        {
            var textAdjustmentInfo = new TextInsertionCriteria(insertText, GetWords, leftContext, rightContext, leftQuotes, rightQuotes);

            GenerateLeftContextProperties(textAdjustmentInfo);

            GenerateTextWordsProperties(textAdjustmentInfo);

            GenerateRightContextProperties(textAdjustmentInfo);

            return textAdjustmentInfo;
        }

        /// <summary>
        /// Square brackets are removed first, so "[ ]" counts as empty. Empty or whitespace-only
        /// text is the start of the document, and for a left context so is a lone double quote,
        /// close bracket or hidden character. For example, a left context of just "“" still lets
        /// the next word start the document.
        /// </summary>
        public bool IsBeginningOfDocument(string text, bool isLeftContext)
        {
            text = text.Replace("[", "").Replace("]", "");

            if (string.IsNullOrEmpty(text))
                return true;

            if (text.Trim() == string.Empty)
                return true;

            if (text.Length == 1 && isLeftContext)
            {
                var isDoubleQuote = IsDoubleQuote(text[0]);
                var isCloseBracket = IsCloseBracket(text[0]);
                var isHiddenCharacter = IsHiddenCharacter(text[0]);
                if (isDoubleQuote || isCloseBracket || isHiddenCharacter)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// After square brackets are removed, one trailing quote, close bracket or hidden character
        /// is dropped when more text precedes it. The text then counts when it ends in a line
        /// break, looking past trailing spaces and tabs. "end.\r\n" and "x\r\n”" are true; an empty
        /// string is false, and null throws.
        /// </summary>
        public bool IsEndOfLineOrParagraph(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            text = text.Replace("[", "").Replace("]", "");

            if (text == string.Empty)
                return false;

            var isDoubleQuote = EndsWith(text, IsDoubleQuote);
            var isCloseBracket = EndsWith(text, IsCloseBracket);
            var isHiddenCharacter = EndsWith(text, IsHiddenCharacter);
            if (isDoubleQuote || isCloseBracket || isHiddenCharacter)
            {
                if (text.Length > 1)
                    text = text.Substring(0, text.Length - 1);
            }

            return EndsWith(text, IsCarriageReturnOrNewLine);
        }

        /// <summary>
        /// Determines if text ends with an end-of-sentence punctuation
        /// </summary>
        public bool IsEndOfSentence(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return false;

            // Square brackets are removed, so "[done.]" is judged as "done.".
            text = text.Replace("[", "").Replace("]", "");

            var trimmedText = text.Trim();
            bool isDoubleQuote = EndsWith(text, IsDoubleQuote);
            bool isCloseBracket = EndsWith(text, IsCloseBracket);
            bool isHiddenCharacter = EndsWith(text, IsHiddenCharacter);
            // One trailing quote, close bracket or hidden character is dropped from the trimmed
            // text, so `done.”` is judged as `done.`.
            if (isDoubleQuote || isCloseBracket || isHiddenCharacter)
            {
                if (trimmedText.Length > 1)
                    trimmedText = trimmedText.Substring(0, trimmedText.Length - 1);
            }

            // The remaining text must end in . : ? or !; text ending only in a comma or a letter
            // is never a sentence end.
            if (!EndsWith(trimmedText, IsSentenceFinalPunctuation))
                return false;

            // From here on only the last word counts. A word of one character, such as a lone "."
            // piece from GetWordsFromToken, ends a sentence.
            var text2 = GetLastWord(trimmedText);
            text2 = text2.Trim();

            if (text2.Length == 1)
                return true;

            // A final ?, ! or : always ends a sentence; only a final period needs the checks
            // below.
            if (text2[text2.Length - 1] != '.')
                return true;

            // Builds the forms for the dictionary: without the period, with only the first letter
            // lowered, and all lower case, each with and without the period.
            var withoutPeriod = text2.Substring(0, text2.Length - 1);
            var lower = char.ToLower(text2[0]) + (text2.Length > 1 ? text2.Substring(1, text2.Length - 1) : string.Empty);
            var lowerWithoutPeriod = lower.Substring(0, lower.Length - 1);
            var lowercase = text2.ToLower();
            var lowerCaseWithoutPeriod = lowercase.Substring(0, lowercase.Length - 1);

            // Check for known abbreviations first, since space between sentences needs to be added.
            if (_validWordEvaluator != null)
            {
                bool[] isValidWord;
                if (_validWordEvaluator.TryEvaulateArray(new[] { text2, text2.ToLower(), text2.ToUpper(), withoutPeriod, lowerWithoutPeriod, lowerCaseWithoutPeriod }, out isValidWord))
                {
                    // A dictionary entry that includes the period, in any of the three casings,
                    // means the period belongs to the word and does not end a sentence.
                    if (isValidWord[0] || isValidWord[1] || isValidWord[2])
                        return false;
                    // A dictionary entry without the period ends the sentence, as do lowered forms
                    // of a capitalized word.
                    if (isValidWord[3] || (char.IsUpper(text2[0]) && (isValidWord[4] || isValidWord[5])))
                        return true;
                }
            }

            // A punctuation mark or symbol before the final period, as in "(sic).", makes it a
            // sentence end.
            if (text2.Length >= 2)
            {
                var charBeforePunctuation = text2[text2.Length - 2];
                if (char.IsPunctuation(charBeforePunctuation) || char.IsSymbol(charBeforePunctuation))
                    return true;
            }

            // A whole number followed by a period, such as "23.", ends a sentence.
            if (int.TryParse(text2.Trim().Substring(0, text2.Length - 1), out int result))
                return true;

            // A period-ending word not yet settled and followed by a line break is not a sentence
            // end. Without a dictionary result, "Smith.\r\n" returns false here.
            if (EndsWith(text, IsCarriageReturnOrNewLine))
                return false;

            var d = 0.0f;
            // A final word that parses as a number including its period is not a sentence end.
            if (float.TryParse(text2, out d))
                return false;

            // Honorifics, listed abbreviations and strict letter-period runs like "J." or "e.g."
            // keep the period from ending the sentence; any other final word with a period does
            // end it.
            if (IsWordInList(text2, _honorifics) ||
                IsWordInList(text2, _abbreviations) ||
                IsSingleLetterPeriodPlus(text2))
                return false;

            return true;
        }

        /// <summary>
        /// The whole trimmed text, after optional leading whitespace, must be one list marker: a
        /// letter, a number or a Roman numeral followed by a period, ignoring case. "  2.", "b."
        /// and "iv." match; "see 2." does not, because the pattern is anchored at the start.
        /// </summary>
        public bool EndsWithList(string text)
        {
            Regex regex = new Regex(@"((?i)^\s*([A-Z]|\d+|((?=[MDCLXVI])M*(C[MD]|D?C{0,3})(X[CL]|L?X{0,3})(I[XV]|V?I{0,3})))\." + "$" + ")", RegexOptions.None);
            var truncatedText = text.TrimEnd();
            return regex.IsMatch(truncatedText);
        }

        /// <summary>
        /// Builds Text objects from the raw strings and sets the three left-context flags the other
        /// overload reads; the right side needs only its value.
        /// </summary>
        public bool CanLowerCaseNextWord(string leftContext, string rightContext)
        {
            var leftText = new TextInsertionCriteria.Text(leftContext);
            var rightText = new TextInsertionCriteria.Text(rightContext);
            leftText.IsBeginningOfDocument = IsBeginningOfDocument(leftText.AdjustedValue, true);
            leftText.IsEndOfSentence = IsEndOfSentence(leftText.AdjustedValue);
            leftText.IsEndOfLineOrParagraph = IsEndOfLineOrParagraph(leftText.AdjustedValue);

            return CanLowerCaseNextWord(leftText, rightText);
        }

        /// <summary>
        /// Lowercasing needs a visible word on the right, and the left side must be at document
        /// start, a sentence end or a line end, without an honorific as its last word. The right
        /// word must not be an honorific, listed abbreviation or letter-period run. With an
        /// evaluator, lowercasing happens when the word as written is not a dictionary word or its
        /// lowercase form is, so "The" is lowered but a word valid only when capitalized is not.
        /// Without an evaluator, the answer is true.
        /// </summary>
        public bool CanLowerCaseNextWord(TextInsertionCriteria.Text leftContextText, TextInsertionCriteria.Text rightContextText)
        {
            var leftContext = leftContextText.AdjustedValue;
            var rightContext = rightContextText.AdjustedValue;
            if (string.IsNullOrWhiteSpace(rightContext))
                return false;

            // lowercase right context text if left context ends with a sentence or document beginning
            if (!(leftContextText.IsBeginningOfDocument || leftContextText.IsEndOfSentence || leftContextText.IsEndOfLineOrParagraph))
                return false;

            var leftWord = GetLastWord(leftContext);
            if (IsWordInList(leftWord, _honorifics))
                return false;

            var rightWord = GetFirstWord(rightContext);
            if (string.IsNullOrEmpty(rightWord))
                return false;

            if (rightWord.Trim() == string.Empty)
                return false;

            // if text is an abbreviation/honorific, don't lowercase
            if (IsWordInList(rightWord, _honorifics) ||
                IsWordInList(rightWord, _abbreviations) ||
                IsSingleLetterPeriodPlus(rightWord))
                return false;

            if (_validWordEvaluator != null)
            {
                var rightWordFromCriteria = GetFirstWord(rightContext);
                bool[] isValidWord;
                if (_validWordEvaluator.TryEvaulateArray(new[] { rightWordFromCriteria, rightWordFromCriteria.ToLower() }, out isValidWord))
                    return !isValidWord[0] || isValidWord[1];
            }

            // else go ahead and lowercase it
            return true;
        }

        /// <summary>
        /// True when a visible word exists at start and equals the first word of the text from
        /// start. In "one two", position 4 is true, while 5 is false because the current word "two"
        /// differs from the right-side word "wo". A start at or past the end is false.
        /// </summary>
        public bool IsBeginningOfWord(string text, int start)
        {
            start = Math.Min(start, text.Length);

            var curr = GetCurrentWord(text, start);
            var right = text.Substring(start);
            if (right == string.Empty)
                return false;

            var rightCurr = GetLeadingWords(right, 1)[0].Trim();
            if (curr.Trim() == string.Empty)
                return false;

            return curr.Trim() == rightCurr;
        }

        /// <summary>
        /// True when the word at start - 1 equals the last word of the text before start; in "one
        /// two", position 3 is true. Callers must pass start &gt; 0, since start - 1 is handed to
        /// GetCurrentWord, which rejects negatives.
        /// </summary>
        public bool IsEndOfWord(string text, int start)
        {
            var curr = GetCurrentWord(text, start - 1);
            var left = text.Substring(0, start);
            if (left == string.Empty)
                return false;

            var leftCurr = GetTrailingWords(left, 1)[0].Trim();
            if (curr.Trim() == string.Empty)
                return false;

            return curr.Trim() == leftCurr;
        }
       
        /// <summary>
        /// Scans given text item for position boundaries to set basis for capitalization. This does not control punctuation. Terminal spaces may need to be mitigated.
        /// </summary>
        /// <param name="textCriteria"></param>
        /// <returns>Can Caps following</returns>
        public bool CanUpperCaseNextWord(TextInsertionCriteria.Text textCriteria, bool prevCanUpperCaseNextWord)
        {
            var text = textCriteria.AdjustedValue;
            // A boundary flag already computed for this piece decides at once.
            if (textCriteria.IsBeginningOfDocument || textCriteria.IsEndOfSentence || textCriteria.IsEndOfLineOrParagraph)
                return true;

            // EndsWith looks past trailing spaces and tabs, so "23.  " still counts as ending with
            // a period.
            var isMatch = EndsWith(text, c => c == '.');

            if (isMatch)
            {
                var lastWord = GetLastWord(text); // this is to validate periods in text like "23."
                var d = 0.0f;
                // A period-ending last word that parses as a number, such as "23.", allows a
                // capital after it.
                if (float.TryParse(lastWord.Trim(), out d))
                {
                    return true;
                }
            }

            // Finds where the last line starts so the list checks below look only at the current
            // line.
            var index = -1;
            if (text.Contains("\r\n"))
                index = text.LastIndexOf("\r\n") + 2;
            else if (text.Contains("\r"))
                index = text.LastIndexOf("\r") + 1;
            else if (text.Contains("\n"))
                index = text.LastIndexOf("\n") + 1;

            var lastLeftWord = index > 0 ? text.Substring(index).Trim() : text.Trim(); // used to rule out number lists.

            // #1, #2, etc.
            if (lastLeftWord.StartsWith("#") && int.TryParse(lastLeftWord.Substring(1), out int lastWordAfterNextPara))
            {
                return true;
            }

            // A, B, etc.
            if (lastLeftWord.Length == 2 && isMatch && char.IsLetter(lastLeftWord[0]))
            {
                return true;
            }

            // A lone quote, open bracket or hidden character inherits the previous piece's
            // permission. In the piece sequence "Done.", "“", "next", the quote piece returns
            // true, so "next" is capitalized.
            if (prevCanUpperCaseNextWord && text.Length == 1)
            {
                var isDoubleQuote = IsDoubleQuote(text[0]);
                var isOpenBracket = IsOpenBracket(text[0]);
                var isHiddenCharacter = IsHiddenCharacter(text[0]);
                if (isDoubleQuote || isOpenBracket || isHiddenCharacter)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Compares whole strings ignoring case; null, blank input or a null list gives false.
        /// </summary>
        public bool IsWordInList(string searchWord, string[] wordsList)
        {
            if (searchWord == null || searchWord.Trim() == string.Empty || wordsList == null)
                return false;

            foreach (var word in wordsList)
            {
                if (string.Compare(word, searchWord, true) == 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Letters and periods must strictly alternate, starting with a letter and ending with a
        /// period. "J.", "e.g." and "U.S.A." are true; "Dr." is false (two letters in a row), and
        /// "A.B" is false (no final period).
        /// </summary>
        public bool IsSingleLetterPeriodPlus(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            if (!char.IsLetter(text[0]))
                return false;

            if (text[text.Length - 1] != '.')
                return false;

            var foundLetter = true;
            for (int i = 0; i < text.Length; ++i)
            {
                if (char.IsLetter(text[i]))
                {
                    if (!foundLetter)
                        return false;

                    foundLetter = false;
                }
                else if (text[i] == '.')
                {
                    if (foundLetter)
                        return false;

                    foundLetter = true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region FindText Methods

        /// <summary>
        /// Searches both directions with whole-word matching off.
        /// </summary>
        public bool FindText(string findText, string searchText, int start, bool ignoreCase, out int textStart, out int textEnd)
        {
            return FindText(findText, searchText, true, true, false, start, ignoreCase, out textStart, out textEnd);
        }

        /// <summary>
        /// Searches both directions with the given whole-word setting.
        /// </summary>
        public bool FindText(string findText, string searchText, bool wholeWordsOnly, int start, bool ignoreCase, out int textStart, out int textEnd)
        {
            return FindText(findText, searchText, true, true, wholeWordsOnly, start, ignoreCase, out textStart, out textEnd);
        }

        /// <summary>
        /// Searches in the chosen directions with whole-word matching off.
        /// </summary>
        public bool FindText(string findText, string searchText, bool searchLeft, bool searchRight, int start, bool ignoreCase, out int textStart, out int textEnd)
        {
            return FindText(findText, searchText, searchLeft, searchRight, false, start, ignoreCase, out textStart, out textEnd);
        }

        /// <summary>
        /// Alternates outward from start: left candidates begin at start - 1 and move down, right
        /// candidates begin at start and move up. Each round tests left before right, so ties go
        /// left, and the first accepted match wins. Finding "ab" in "ab ab" from 2 tests 1, then 2,
        /// then 0, and returns 0..2. Empty input, or a find text longer than the search text,
        /// returns false with both offsets 0.
        /// </summary>
        public bool FindText(string findText, string searchText, bool searchLeft, bool searchRight, bool wholeWordsOnly, int start, bool ignoreCase, out int textStart, out int textEnd)
        {
            textStart = 0;
            textEnd = 0;

            if (string.IsNullOrEmpty(findText) || string.IsNullOrEmpty(searchText) || findText.Length > searchText.Length)
                return false;

            // A start past the end is clamped, so the left search can begin at the last character.
            start = Math.Min(start, searchText.Length);

            var leftStart = start > 0 ? start - 1 : 0;
            var rightStart = start;

            // At start 0 there is nothing to the left, so only the right search runs.
            var leftCanSearch = (start > 0) && searchLeft;
            var rightCanSearch = searchRight;
            do
            {
                // Left
                if (leftCanSearch)
                {
                    // A left candidate too close to the end to hold the find text is skipped, but
                    // the scan keeps moving left.
                    if (searchText.Length >= (leftStart + findText.Length))
                    {
                        var substring = searchText.Substring(leftStart, findText.Length);
                        if (string.Compare(findText, substring, ignoreCase) == 0)
                        {
                            if (!wholeWordsOnly || IsSubstringAWholeWord(searchText, leftStart, findText.Length))
                            {
                                textStart = leftStart;
                                textEnd = leftStart + findText.Length;
                                return true;
                            }
                        }
                    }

                    leftStart--;
                }

                // Right
                if (rightCanSearch)
                {
                    if (searchText.Length >= (rightStart + findText.Length))
                    {
                        var substring = searchText.Substring(rightStart, findText.Length);
                        if (string.Compare(findText, substring, ignoreCase) == 0)
                        {
                            if (!wholeWordsOnly || IsSubstringAWholeWord(searchText, rightStart, findText.Length))
                            {
                                textStart = rightStart;
                                textEnd = rightStart + findText.Length;
                                return true;
                            }
                        }
                    }
                    rightStart++;
                }

                // Each side stops once it runs out of positions, and the loop ends when both have.
                if (leftStart < 0)
                    leftCanSearch = false;
                if (searchText.Length < (rightStart + findText.Length))
                    rightCanSearch = false;

            } while (leftCanSearch || rightCanSearch);

            return false;
        }

        /// <summary>
        /// Matches startWord through the nearest following endWord as whole words, ignoring case.
        /// Without Singleline, the match stays on one line. Among all matches it picks the smallest
        /// sqrt((matchStart - start)^2 + (matchEnd - start)^2), with the earliest winning ties.
        /// From start 10, a match at 0..6 scores about 10.8 and one at 12..20 about 10.2, so the
        /// second is chosen.
        /// </summary>
        public bool FindTextBetweenWords(string startWord, string endWord, string searchText, int start, out int textStart, out int textEnd)
        {
            textStart = -1;
            textEnd = -1;

            var regex = new Regex(@"\b" + Regex.Escape(startWord) + @"\b.+?\b" + Regex.Escape(endWord) + @"\b", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            var matches = regex.Matches(searchText);
            var distance = -1d;
            Match closestMatch = null;

            if (matches.Count == 0)
                return false;

            foreach (Match match in matches)
            {
                double matchDistance = Math.Sqrt(Math.Pow((match.Index - start), 2) + Math.Pow((match.Index + match.Length - start), 2));

                if (closestMatch == null)
                {
                    closestMatch = match;
                    distance = matchDistance;
                }
                else if (matchDistance < distance)
                {
                    closestMatch = match;
                    distance = matchDistance;
                }
            }

            if (closestMatch != null)
            {
                textStart = closestMatch.Index;
                textEnd = closestMatch.Index + closestMatch.Length;
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A single punctuation mark (other than an apostrophe) or symbol always counts as a whole
        /// word, and so does a line-break sequence such as "\r\n". Any other span is judged by the
        /// characters on each side. The span must lie within the text, since only the length is
        /// checked against it.
        /// </summary>
        public bool IsSubstringAWholeWord(string text, int startIndex, int length)
        {
            var isWholeWord = false;
            if (!string.IsNullOrEmpty(text) && length > 0 && length <= text.Length)
            {
                if (length == 1 && (IsNonApostrophePunctuation(text[startIndex]) || char.IsSymbol(text[startIndex]))) // if it's a single char, check for punctuation
                {
                    isWholeWord = true;
                }
                else if ((length == 1 || length == 2) && IsCarriageReturnOrNewLine(text.Substring(startIndex, length))) // if the find text is \r on Mac, or \r\n on PC
                {
                    isWholeWord = true;
                }
                else
                {
                    char leftLeftChar = startIndex > 1 ? text[startIndex - 2] : NullChar;
                    char leftChar = startIndex > 0 ? text[startIndex - 1] : NullChar;
                    char firstChar = text[startIndex];

                    char lastChar = text[startIndex + length - 1];
                    char rightChar = text.Length > (startIndex + length) ? text[startIndex + length] : NullChar;
                    char rightRightChar = text.Length > (startIndex + length + 1) ? text[startIndex + length + 1] : NullChar;

                    if (IsLeftWordBoundary(leftLeftChar, leftChar, firstChar) && IsRightWordBoundary(lastChar, rightChar, rightRightChar))
                        isWholeWord = true;
                }
            }
            return isWholeWord;
        }

        /// <summary>
        /// The left side is a boundary at text start, or after whitespace, punctuation other than
        /// an apostrophe, a symbol or NegativeAckChar. It also is when the span's first character
        /// is one of those, or after an apostrophe that itself follows a boundary. So "x" in "'x"
        /// counts, but "t" in "don't" does not.
        /// </summary>
        public bool IsLeftWordBoundary(char llChar, char leftChar, char firstChar)
        {
            if (leftChar == NullChar)
                return true;

            if (char.IsWhiteSpace(leftChar) || IsNonApostrophePunctuation(leftChar) || char.IsSymbol(leftChar) || leftChar == NegativeAckChar)
                return true;

            if (char.IsWhiteSpace(firstChar) || IsNonApostrophePunctuation(firstChar) || char.IsSymbol(firstChar))
                return true;

            if (leftChar == '\'')
            {
                if (llChar == NullChar || char.IsWhiteSpace(llChar) || IsNonApostrophePunctuation(llChar) || char.IsSymbol(llChar))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Mirror of the left test. "cat" in "cat' " is a whole word, but "cat" in "cat's" is not,
        /// because the apostrophe is followed by a letter.
        /// </summary>
        public bool IsRightWordBoundary(char lastChar, char rightChar, char rrChar)
        {
            if (rightChar == NullChar)
                return true;

            if (char.IsWhiteSpace(rightChar) || IsNonApostrophePunctuation(rightChar) || char.IsSymbol(rightChar) || rightChar == NegativeAckChar)
                return true;

            if (char.IsWhiteSpace(lastChar) || IsNonApostrophePunctuation(lastChar) || char.IsSymbol(lastChar))
                return true;

            if (rightChar == '\'')
            {
                if (rrChar == NullChar || char.IsWhiteSpace(rrChar) || IsNonApostrophePunctuation(rrChar) || char.IsSymbol(rrChar))
                    return true;
            }

            return false;
        }

        #endregion

        #region Selectable Text Methods

        /// <summary>
        /// Select word back to front may cause issues if we select more than 15000 characters
        /// </summary>
        /// <param name="text"></param>
        /// <param name="selStart"></param>
        /// <returns></returns>
        public string GetSelectableText(string text, int selStart)
        {
            if (selStart > text.Length)
                selStart = text.Length;

            text = RemoveProtectedText(text);

            if (text.Length > MaxSelectableTextLength)
            {
                var start = selStart - (MaxSelectableTextLength / 2);
                if (start < 0)
                {
                    start = 0;
                }
                else if ((start + MaxSelectableTextLength) > text.Length)
                {
                    start -= start + MaxSelectableTextLength - text.Length;
                }
                text = text.Substring(start, MaxSelectableTextLength);
                text = TrimToWhiteSpace(text);
            }

            return text;
        }

        /// <summary>
        /// Trims both ends and moves start forward and end back by the whitespace removed. "  ab "
        /// at 10..15 becomes "ab" at 12..14.
        /// </summary>
        public string TrimWhiteSpace(string text, ref int start, ref int end)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            string text1 = text.TrimStart();
            start += text.Length - text1.Length;

            string text2 = text1.TrimEnd();
            end -= text1.Length - text2.Length;

            return text2;
        }

        /// <summary>
        /// Drops everything before the first whitespace character and after the last one, keeping
        /// those whitespace characters, so "lo world foo" becomes " world ". Text without any
        /// whitespace is returned unchanged.
        /// </summary>
        public string TrimToWhiteSpace(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return text;

            for (int i = 0; i < text.Length; ++i)
            {
                if (char.IsWhiteSpace(text[i]))
                {
                    text = text.Substring(i);
                    break;
                }
            }

            for (int i = text.Length - 1; i >= 0; --i)
            {
                if (char.IsWhiteSpace(text[i]))
                {
                    text = text.Substring(0, i + 1);
                    break;
                }
            }

            return text;
        }

        /// <summary>
        /// Checks only the first whitespace-delimited word of the text.
        /// </summary>
        public bool DoesStartWithProtectedText(string text)
        {
            var doesStartWithProtectedText = false;
            if (!string.IsNullOrEmpty(text))
            {
                var textStartWord = GetFirstWord(text);
                doesStartWithProtectedText = ContainsProtectedText(textStartWord);
            }
            return doesStartWithProtectedText;
        }

        /// <summary>
        /// Checks only the last whitespace-delimited word of the text.
        /// </summary>
        public bool DoesEndWithProtectedText(string text)
        {
            var doesEndWithProtectedText = false;
            if (!string.IsNullOrEmpty(text))
            {
                var textEndWord = GetLastWord(text);
                doesEndWithProtectedText = ContainsProtectedText(textEndWord);
            }
            return doesEndWithProtectedText;
        }

        /// <summary>
        /// A substring match anywhere in the text, so a word that merely contains a marker counts;
        /// null or empty text gives false.
        /// </summary>
        public bool ContainsProtectedText(string text)
        {
            var containsProtectedText = false;
            if (!string.IsNullOrEmpty(text))
            {
                foreach (var protectedText in _protectedText)
                {
                    var containsText = text.Contains(protectedText);
                    if (containsText)
                    {
                        containsProtectedText = true;
                        break;
                    }
                }
            }
            return containsProtectedText;
        }

        /// <summary>
        /// If any marker is present, the text is split on whitespace and the remaining words are
        /// rejoined with single spaces. Line breaks and runs of spaces therefore become single
        /// spaces, and a trailing space is added. Then brace groups of up to 100 characters
        /// containing a colon followed by a digit are removed, so "a {x:1} b" becomes "a  b". Null
        /// input becomes an empty string.
        /// </summary>
        public string RemoveProtectedText(string text)
        {
            var filteredText = string.Empty;
            if (ContainsProtectedText(text))
            {
                var words = text.Split();
                foreach (var word in words)
                {
                    if (!ContainsProtectedText(word))
                        filteredText += word + " ";
                }
            }
            else
            {
                filteredText = text ?? "";
            }

            // Get rid of the old section markers
            var rgxMarker = new Regex(@".*:[0-9].*");

            var startMarkIndex = filteredText.IndexOf('{');
            while (startMarkIndex >= 0)
            {
                var endMarkIndex = filteredText.IndexOf('}', startMarkIndex);
                if (endMarkIndex > startMarkIndex)
                {
                    // Groups longer than 100 characters, or without a colon followed by a digit,
                    // stay in the text.
                    var subsctringLen = endMarkIndex - startMarkIndex + 1;
                    if (subsctringLen <= 100) // arbitrary
                    {
                        var substring = filteredText.Substring(startMarkIndex, subsctringLen);
                        if (rgxMarker.IsMatch(substring))
                        {
                            filteredText = filteredText.Substring(0, startMarkIndex) + filteredText.Substring(endMarkIndex + 1);
                        }
                    }

                    // After a removal the string is shorter, so the search resumes after the
                    // current position. The length check stops the loop when nothing follows,
                    // because IndexOf throws for a start index beyond the string.
                    if (filteredText.Length <= startMarkIndex)
                        startMarkIndex = -1;
                    else
                        startMarkIndex = filteredText.IndexOf('{', startMarkIndex + 1);
                }
                else
                {
                    startMarkIndex = -1;
                }
            }

            return filteredText;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// The three boundary flags are computed first because CanUpperCaseNextWord and
        /// CanLowerCaseNextWord read them. The left context has no predecessor, so its inherited
        /// permission is false.
        /// </summary>
        private void GenerateLeftContextProperties(TextInsertionCriteria criteria)
        {
            var leftContext = criteria.LeftContext.AdjustedValue;

            criteria.LeftContext.IsEndOfSentence = IsEndOfSentence(leftContext);
            criteria.LeftContext.IsBeginningOfDocument = IsBeginningOfDocument(leftContext, true);
            criteria.LeftContext.IsEndOfLineOrParagraph = IsEndOfLineOrParagraph(leftContext);
            criteria.LeftContext.CanUpperCaseNextWord = CanUpperCaseNextWord(criteria.LeftContext, false);
            criteria.LeftContext.CanLowerCaseNextWord = CanLowerCaseNextWord(criteria.LeftContext, criteria.RightContext);
        }

        /// <summary>
        /// Each piece inherits the previous piece's CanUpperCaseNextWord, starting from the left
        /// context, so a quote piece after a sentence end keeps the permission for the word that
        /// follows. Pieces are not a left context, so only empty or whitespace pieces count as a
        /// document start.
        /// </summary>
        private void GenerateTextWordsProperties(TextInsertionCriteria criteria)
        {
            var textCanUpperCaseNextWord = criteria.LeftContext.CanUpperCaseNextWord;
            foreach (var text in criteria.InsertTextWords)
            {
                text.IsEndOfSentence = IsEndOfSentence(text.AdjustedValue);
                text.IsBeginningOfDocument = IsBeginningOfDocument(text.AdjustedValue, false);
                text.IsEndOfLineOrParagraph = IsEndOfLineOrParagraph(text.AdjustedValue);
                text.CanUpperCaseNextWord = CanUpperCaseNextWord(text, textCanUpperCaseNextWord);
                textCanUpperCaseNextWord = text.CanUpperCaseNextWord;
            }
        }

        /// <summary>
        /// The right context inherits from the last insert piece, or from the left context when
        /// there are none. It is not a left context, so only empty or whitespace text counts as a
        /// document start.
        /// </summary>
        private void GenerateRightContextProperties(TextInsertionCriteria criteria)
        {
            var textCanUpperCaseNextWord = criteria.HasInsertTextWords ? criteria.InsertTextWords.Last().CanUpperCaseNextWord : criteria.LeftContext.CanUpperCaseNextWord;

            criteria.RightContext.IsEndOfSentence = IsEndOfSentence(criteria.RightContext.AdjustedValue);
            criteria.RightContext.IsBeginningOfDocument = IsBeginningOfDocument(criteria.RightContext.AdjustedValue, false);
            criteria.RightContext.IsEndOfLineOrParagraph = IsEndOfLineOrParagraph(criteria.RightContext.AdjustedValue);
            criteria.RightContext.CanUpperCaseNextWord = CanUpperCaseNextWord(criteria.RightContext, textCanUpperCaseNextWord);
        }

        #endregion
    }
}
