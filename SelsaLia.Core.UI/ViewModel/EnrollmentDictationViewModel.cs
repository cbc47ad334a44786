/*
 * Shows one enrollment page and turns recognizer results into highlighting on it. Setting Text
 * converts the RTF to plain text and builds one span per word and per separating space. It maps
 * each plain-text character index to its span, and while dictation is enabled it registers the
 * text as a read-along field with the async recognizer. The recognizer arrives through
 * ICommonResourceSubscriber updates, and its results are marked on the UI thread. Final results
 * for this field highlight character ranges and add audio time; field-less results highlight
 * matching substrings. DictationFinished is raised once the page end has been reached and at least
 * 85 percent is highlighted by final results.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ApplicationControl.Core;
using ApplicationControl.Core.Extensions;
using ApplicationControl.Core.Recording;
using DesktopDictation.Config;
using SelsaLia.Core.Enrollment;
using Range = SelsaLia.Core.UI.Element.RtfLabel.Range;
using Interop.AnyModalCaptureCLR;
using log4net;
using Newtonsoft.Json;
using ResourceManagement;
using Languages = ResourceManagement.Languages;
using IAsyncResult = Interop.AnyModalCaptureCLR.IAsyncResult;
using System.Diagnostics;
using System.Reflection;

namespace SelsaLia.Core.UI.ViewModel
{
    public class EnrollmentDictationViewModel : BaseViewModel, ICommonResourceSubscriber, IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public delegate void RecognizedContentHandler();
        public virtual event RecognizedContentHandler RecognizedContentChanged;
        /// <summary>
        /// Raised with the boxed milliseconds count as sender and null arguments.
        /// </summary>
        public virtual event EventHandler DictationFinished;

        public const string FieldNamePrefix = "DD.readAlongField";

        private Xamarin.Forms.FormattedString _enrollmentText = new Xamarin.Forms.FormattedString();

        public Xamarin.Forms.FormattedString EnrollmentText { get => _enrollmentText; }

        private readonly IRecordingControl _recordingControl;
        private readonly object _lockObject = new object();
        private readonly IRtfConverter _rtfConverter;

        private bool _endHasBeenMarked;
        /// <summary>
        /// Plain-text length without trailing punctuation and whitespace; it is both the end
        /// threshold and the denominator of the completion ratio.
        /// </summary>
        private double _enrollmentTextLength;
        /// <summary>
        /// Summed only from final results; partial-result highlights do not add to it.
        /// </summary>
        private double _enrollmentCharsHighlighted;
        private EnrollmentTextMarker _textMarker;
        /// <summary>
        /// The shared prefix plus a unique id, which lets ProcessResult pick out this page's
        /// results.
        /// </summary>
        private readonly string _readAlongFieldName;
        private IAsyncRecognizer _recognizer;
        /// <summary>
        /// Character position to displaying span; filled by UpdateText and read by Select.
        /// </summary>
        private readonly Dictionary<int, Xamarin.Forms.Span> _spanIndexDict = new Dictionary<int, Xamarin.Forms.Span>();

        private string _rawText;
        private string _rtfText;
        private ObservableCollection<Range> _highlightedRanges;

        private bool _IsDictationEnabled;

        private string _lostFocusText = Localization.Get("ProfileTraining.LostFocus");

        public virtual int MillisecondsOfNonSilentRecognizableDictation { get; private set; }
        public bool HasDictationFinished { get; private set; }
        public ResourceManagement.CommonResources DesiredResources => CommonResources.AsyncRecognizer;

        /// <summary>
        /// The getter returns the marker's plain text, not the RTF that was set. The setter
        /// rebuilds the display directly and again through RtfText, each time from _rawText.
        /// </summary>
        public string Text
        {
            get
            {
                return _textMarker.getText();
            }
            set
            {
                _rawText = value;
                if (EnrollmentText != null)
                {
                    UpdateText();
                }
                RtfText = _rawText;
                NotifyPropertyChanged(nameof(Text));
            }
        }

        public string RtfText
        {
            get { return _rtfText; }
            set
            {
                _rtfText = value;
                UpdateText();
                NotifyPropertyChanged(nameof(RtfText));
            }
        }
        /// <summary>
        /// Created on first read; every later change to the collection raises a notification for
        /// the whole property.
        /// </summary>
        public ObservableCollection<Range> HighlightedRanges
        {
            get
            {
                if (_highlightedRanges == null)
                {
                    _highlightedRanges = new ObservableCollection<Range>();
                    _highlightedRanges.CollectionChanged += delegate (object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
                    {
                        NotifyPropertyChanged(nameof(HighlightedRanges));
                    };
                }
                return _highlightedRanges;
            }
            set
            {
                _highlightedRanges = value;
                NotifyPropertyChanged(nameof(HighlightedRanges));
            }
        }
        public string LostFocusText
        {
            get { return _lostFocusText; }
            set
            {
                if (value != _lostFocusText)
                {
                    _lostFocusText = value;
                    NotifyPropertyChanged(nameof(LostFocusText));
                }
            }
        }
        /// <summary>
        /// Every assignment, even of an unchanged value, notifies and re-applies the recognizer
        /// registration.
        /// </summary>
        public bool IsDictationEnabled
        {
            get { return _IsDictationEnabled; }
            set
            {
                _IsDictationEnabled = value;
                NotifyPropertyChanged(nameof(IsDictationEnabled));
                UpdateRecognizerField();
            }

        }

        /// <summary>
        /// In design mode this returns before any field is set, leaving the marker and converter
        /// null. Otherwise it starts with an empty marker and subscribes for common resources,
        /// which later supply the recognizer.
        /// </summary>
        public EnrollmentDictationViewModel(IRecordingControl recordingControl, IRtfConverter rtfConverter)
        {

            if (UiThreadUtil.IsDesignTime())
                return;

            _recordingControl = recordingControl;
            _rtfConverter = rtfConverter;
            _readAlongFieldName = FieldNamePrefix + Util.GetNextUniqueFieldId();
            _textMarker = new EnrollmentTextMarker(String.Empty);
            _lostFocusText = Localization.Get("ProfileTraining.LostFocus");
            CommonResourceProvider.Instance.Subscribe(this);
        }

        public virtual int GetLongestConsecutiveRecognizedWordN()
        {
            return _textMarker.GetLongestConsecutiveRecognizedWordN();
        }


        /// <summary>
        /// Uses a culture-sensitive prefix comparison; null or empty names return false.
        /// </summary>
        public static bool IsEnrollmentField(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName)) return false;
            return fieldName.StartsWith(FieldNamePrefix, StringComparison.CurrentCulture);
        }

        #region IDisposable
        public void Dispose()
        {
            if (_recognizer != null)
            {
                _recognizer.resultFinalized -= ProcessResult;
            }
        }
        #endregion

        /// <summary>
        /// Must run on the main UI thread. Empty raw text only clears the spans; the marker,
        /// counters and audio time keep their previous values.
        /// </summary>
        private void UpdateText()
        {
            UiThreadUtil.AssertIsMainUiThread();

            EnrollmentText.Spans.Clear();

            if (string.IsNullOrEmpty(_rawText))
                return;

            // spanIndex grows once per word character and once per space span, so it stays equal
            // to the plain-text position even when repeated spaces make Split return empty
            // strings. Example: "Hi you" maps 0-1 to Hi, 2 to a space, 3-5 to you, and 6 to the
            // space span added after the last word.
            int spanIndex = 0;

            string textWithoutMarkup = LoadTextWithoutMarkup(_rawText);

            // test spans
            textWithoutMarkup.Split(' ').Select(s => new Xamarin.Forms.Span { Text = s }).ToList().ForEach(s =>
            {
                for (int i = 0; i < s.Text.Length; i++)
                {
                    _spanIndexDict[spanIndex] = s;
                    spanIndex++;
                }
                EnrollmentText.Spans.Add(s);
                var space = new Xamarin.Forms.Span { Text = " " };
                EnrollmentText.Spans.Add(space);
                _spanIndexDict[spanIndex] = space;
                spanIndex++;
            });

            _textMarker = new EnrollmentTextMarker(textWithoutMarkup);
            _enrollmentCharsHighlighted = 0;
            _endHasBeenMarked = false;

            // Do not count the end punctuation and whitespace against reaching the end.  
            _enrollmentTextLength = GetLengthExcludingFinalPunctAndWhitespace(textWithoutMarkup);

            UpdateRecognizerField();
            MillisecondsOfNonSilentRecognizableDictation = 0;
        }

        private string LoadTextWithoutMarkup(string value)
        {
            return _rtfConverter.ToPlainText(value);
        }

        /// <summary>
        /// Re-posts itself to the UI thread when called elsewhere, and does nothing until a
        /// recognizer exists. With dictation enabled and text present, it puts recording into the
        /// enrollment group and adds the read-along field in the dictation group. Otherwise it
        /// removes the field and lifts the enrollment restriction. Both paths commit the changes.
        /// </summary>
        private void UpdateRecognizerField()
        {
            if (!UiThreadUtil.IsMainUiThread())
            {
                UiThreadUtil.BeginInvoke(UpdateRecognizerField);
            }
            else if (_recognizer != null)
            {
                if (IsDictationEnabled && !string.IsNullOrEmpty(_textMarker.getText()))
                {
                    _recordingControl.SetRecordingGroup(RecordingGroup.Enrollment);
                    _recognizer.addReadAlongField(_readAlongFieldName, true, Text, 0, 0);
                    _recognizer.setFieldGroup(_readAlongFieldName, "dictation");
                    _recordingControl.CommitChanges();
                }
                else
                {
                    _recognizer.removeField(_readAlongFieldName);
                    _recordingControl.CommitChanges();
                    // We are not dictating, we don't want to take yes/no wordcommands.
                    _recordingControl.ClearRecordingGroupRestriction(RecordingGroup.Enrollment);
                }
            }

        }

        /// <summary>
        /// Only the best alternative is used; sleepMode results and empty texts are dropped. A
        /// final result for this field goes to range marking. A result with an empty field id goes
        /// to substring marking while dictation is enabled. Anything else is ignored, including
        /// partial results for this field.
        /// </summary>
        private void ProcessResult(IAsyncRecognizer rec, IAsyncResult result)
        {
            IAsyncResultAlternative alt = result.getBestAlternative();

            var groupName = AsyncResultExtension.GetActiveGroupFromJsonDetail(alt.detail);
            // Filtering 'sleepmode' readalongs from the enrollment field.
            if (groupName == "sleepMode")
                return;

            bool partial = alt.isPartial();
            if (!string.IsNullOrEmpty(alt.text))
            {
                if (alt.fieldId == _readAlongFieldName && !partial)
                {
                    _log.Info("readAlong result fieldType=" + alt.fieldType + " text=" + alt.text + " detail=" + alt.detail);
                    UiThreadUtil.Invoke(() =>
                    {
                        MarkTextAsReadForFinalResult(result, alt);
                    });
                }
                else
                {
                    if (IsDictationEnabled && alt.fieldId.Length == 0)
                    {
                        string text = alt.text;
                        UiThreadUtil.Invoke(() =>
                        {
                            MarkTextAsReadForPartialResult(text);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Both operands are double, so a zero length gives infinity or NaN rather than an
        /// exception.
        /// </summary>
        private bool IsAtLeastThisPercentComplete(double percent)
        {
            return _enrollmentCharsHighlighted / _enrollmentTextLength >= percent;
        }

        private void MarkPageAsComplete()
        {
            HasDictationFinished = true;

            if (DictationFinished != null)
            {
                _log.Info("EnrollmentDictationViewModel sending DictationFinished event");
                DictationFinished(MillisecondsOfNonSilentRecognizableDictation, null);
            }
        }

        /// <summary>
        /// The audio length is added first, so it counts even if marking fails. Only the length of
        /// the range the marker returns counts toward completion. Example: with an effective length
        /// of 200, a result ending at 205 sets the end flag, and 172 highlighted characters (0.86)
        /// complete the page.
        /// </summary>
        private void MarkTextAsReadForFinalResult(IAsyncResult result, IAsyncResultAlternative alt)
        {
            try
            {
                MillisecondsOfNonSilentRecognizableDictation += result.resultAudioLength;

                KeyValuePair<int, int> pair = GetCharRangeFromJsonDetail(alt.detail);
                int rangeStart = pair.Key;
                int rangeEnd = pair.Value;

                MarkedTextRange range = _textMarker.markTextRangeForFinalResult(rangeStart, rangeEnd);
                if (range != null)
                {
                    _enrollmentCharsHighlighted += range.length;
                    Select(range.startIndex, range.length);
                }

                // A missing range arrives as -1, which never reaches the end.
                if (!_endHasBeenMarked && rangeEnd >= _enrollmentTextLength)
                {
                    _endHasBeenMarked = true;
                }
                if (_endHasBeenMarked && IsAtLeastThisPercentComplete(0.85))
                {
                    MarkPageAsComplete();
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
            finally
            {
                // Recognition resumes even when marking throws.
                _recognizer.continueRecognition();
            }

        }

        /// <summary>
        /// The marker searches the page for the text, and any match is highlighted without counting
        /// toward completion.
        /// </summary>
        private void MarkTextAsReadForPartialResult(string text)
        {
            try
            {

                // Partials are often just noises, we don't want to mark them as speech recognition.
                if (text.Split().Length < 3)
                {
                    return;
                }

                MarkedTextRange range = _textMarker.markTextSubstringForPartialResult(text);

                if (range != null)
                {
                    Select(range.startIndex, range.length);
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        /// <summary>
        /// Colors positions index through index + length inclusive; with the map above, Select(3,
        /// 3) colors the you span and the space after it. Spans that already have the highlight
        /// color are skipped. The range is then recorded and RecognizedContentChanged is raised.
        /// </summary>
        internal void Select(int index, int length)
        {
            for (int i = index; i <= index + length; i++)
            {
                if (!_spanIndexDict[i].BackgroundColor.Equals(Xamarin.Forms.Color.FromHex("aad8ff")))
                {
                    UiThreadUtil.Invoke(() =>
                    {
                        _spanIndexDict[i].BackgroundColor = Xamarin.Forms.Color.FromHex("aad8ff");
                    });
                }
            }
            HighlightedRanges.Add(new Range(index, length));

            RecognizedContentChanged?.Invoke();
        }

        /// <summary>
        /// Values are parsed from their string forms. A null result or a missing key gives (-1,
        /// -1), and malformed JSON or numbers throw to the caller, which logs them.
        /// </summary>
        private KeyValuePair<int, int> GetCharRangeFromJsonDetail(string detail)
        {
            var jsonDetail = JsonConvert.DeserializeObject<Dictionary<string, object>>(detail);
            if (jsonDetail != null && jsonDetail.ContainsKey("rangeStart") && jsonDetail.ContainsKey("rangeEnd"))
            {
                var rangeStart = int.Parse(jsonDetail["rangeStart"].ToString());
                var rangeEnd = int.Parse(jsonDetail["rangeEnd"].ToString());
                return new KeyValuePair<int, int>(rangeStart, rangeEnd);
            }
            return new KeyValuePair<int, int>(-1, -1);
        }

        /// <summary>
        /// Returns the position after the last character that is neither punctuation nor
        /// whitespace: "Read this.  " gives 9 of 12, and text made only of such characters gives 0.
        /// </summary>
        private static int GetLengthExcludingFinalPunctAndWhitespace(string text)
        {
            // Do not count the end punctuation and whitespace against reaching the end.  
            for (int i = text.Length; i > 0; i--)
            {
                char c = text[i - 1];
                if (!char.IsPunctuation(c) && !char.IsWhiteSpace(c))
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Bundles without a user manager are ignored. Otherwise the handler moves from the old
        /// recognizer to the new one; a detach failure is only logged at debug level, and a null
        /// new recognizer gets nothing attached.
        /// </summary>
        void ICommonResourceSubscriber.UpdateCommonResources(CommonResourcesBundle bundle)
        {
            if (bundle.UserManager == null)
            {
                return;
            }

            if (_recognizer != null)
            {
                try
                {
                    _recognizer.resultFinalized -= ProcessResult;
                }
                catch (Exception ex)
                {
                    _log.Debug("Exception while detaching AsyncRecognizer.resultFinalized event. msg=" + ex);
                }
            }

            lock (_lockObject)
            {
                _recognizer = bundle.AsyncRecognizer;
            }

            if (_recognizer != null)
            {
                _recognizer.resultFinalized += ProcessResult;
            }
        }
    }
}
