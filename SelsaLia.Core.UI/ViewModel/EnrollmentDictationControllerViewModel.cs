/*
 * Runs a multi-page read-aloud enrollment on top of one EnrollmentDictationViewModel. The training
 * RTF is split into pages, and each page is rebuilt with the document's shared header and footer.
 * The page at _currentSnippetX is pushed into the field's Text. When the field raises
 * DictationFinished, the controller writes the resume page and the total milliseconds of
 * recognized audio into user settings and starts an asynchronous save. It then moves to the next
 * page and raises CurrentPageChanged, or raises EnrollmentComplete after the last page. Construct
 * it on the main UI thread, then call LoadState to restore progress and show a page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ApplicationControl.Core;
using ApplicationControl.Core.Recording;
using DesktopDictation.Config;
using Range = SelsaLia.Core.UI.Element.RtfLabel.Range;
using Interop.AnyModalCaptureCLR;
using log4net;
using WelreVan.Common;
using ResourceManagement;
using Languages = ResourceManagement.Languages;

namespace SelsaLia.Core.UI.ViewModel
{
    public class EnrollmentDictationControllerViewModel : BaseViewModel, IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly UserSessionDetails _sessionDetails;
        private readonly List<string> _textSnippets;
        /// <summary>
        /// Zero-based index into _textSnippets of the page being shown; it is also the value sent
        /// with CurrentPageChanged.
        /// </summary>
        private int _currentSnippetX;
        /// <summary>
        /// Running total of milliseconds of recognized audio: the value restored from
        /// DD.enrollmentProgress plus what each page adds as the controller moves past it.
        /// </summary>
        private int _enrollmentProgress;

        private EnrollmentDictationViewModel _EnrollmentDictationField;

        /// <summary>
        /// Fetched from the shared resource bundle on every access, not held in a field.
        /// </summary>
        private IUserSettings _userSettings => CommonResourceProvider.Instance.GetBundle().UserSettings;

        public EnrollmentDictationControllerViewModel(UserSessionDetails sessionDetails, IRecordingControl recordingControl, IRtfConverter rtfConverter) : this(ResourceManagement.Localization.Get("ProfileTraining-macOS.rtf"), sessionDetails, recordingControl, rtfConverter)
        {
        }

        /// <summary>
        /// The main UI thread is asserted first. A null or empty trainingRtf falls back to the
        /// localized training resource. Pages are parsed once here, and a document that fails to
        /// parse leaves the list empty, so HasEnrollmentText returns false. Assigning the field
        /// through its property subscribes to DictationFinished.
        /// </summary>
        public EnrollmentDictationControllerViewModel(string trainingRtf, UserSessionDetails sessionDetails, IRecordingControl recordingControl, IRtfConverter rtfConverter)
        {
            ApplicationControl.Core.UiThreadUtil.AssertIsMainUiThread();
            if (string.IsNullOrEmpty(trainingRtf))
            {
                trainingRtf = ResourceManagement.Localization.Get("ProfileTraining-macOS.rtf");
            }

            _sessionDetails = sessionDetails;
            _textSnippets = loadSnippits(trainingRtf);
            _currentSnippetX = 0;
            EnrollmentDictationField = new EnrollmentDictationViewModel(recordingControl, rtfConverter);
        }

        public EnrollmentDictationViewModel EnrollmentDictationField
        {
            get => _EnrollmentDictationField;
            set
            {
                if (value == _EnrollmentDictationField)
                {
                    return;
                }

                // The handler moves from the old field to the new one, so only the current field
                // can advance pages; reassigning the same instance returned early above to avoid a
                // double subscription.
                if (_EnrollmentDictationField != null)
                {
                    _EnrollmentDictationField.DictationFinished -= enrollmentDictation_dictationFinished;
                }

                _EnrollmentDictationField = value;
                _EnrollmentDictationField.DictationFinished += enrollmentDictation_dictationFinished;
                NotifyPropertyChanged(nameof(EnrollmentDictationField));
            }
        }
        public event EventHandler<global::WelreVan.Common.EventArgs<int>> CurrentPageChanged;
        protected void OnCurrentPageChanged()
        {
            CurrentPageChanged?.Invoke(this, new global::WelreVan.Common.EventArgs<int>(_currentSnippetX));
        }
        public event EventHandler EnrollmentComplete;
        protected void OnEnrollmentComplete()
        {
            EnrollmentComplete?.Invoke(this, EventArgs.Empty);
        }

        public bool HasEnrollmentText()
        {
            return _textSnippets != null && _textSnippets.Count > 0;
        }

        public int GetEnrollmentProgress()
        {
            return _enrollmentProgress;
        }

        /// <summary>
        /// DD.enrollmentPage from user settings is used (0 when absent or when there are no
        /// settings) unless the application setting EnrollmentDictationPage holds something other
        /// than -1. For example, a user value of 3 with an app value of -1 gives 3, while an app
        /// value of 5 gives 5.
        /// </summary>
        private int GetEnrollmentDictationPage()
        {
            var currentSavedPage = 0;
            if (_userSettings != null)
            {
                currentSavedPage = _userSettings.getIntProperty("DD.enrollmentPage", 0);
            }

            var desktopSettingsPage = AppSettings.Get(SettingKeys.EnrollmentDictationPage, -1);

            if (desktopSettingsPage == -1)
            {
                desktopSettingsPage = currentSavedPage;
            }

            _log.Info($"{SettingKeys.EnrollmentDictationPage} key is set to {desktopSettingsPage}");

            return desktopSettingsPage;
        }

        public static int GetEnrollmentProgress(IUserSettings userSettings)
        {
            return userSettings.getIntProperty("DD.enrollmentProgress", 0);
        }

        /// <summary>
        /// Returns -1 without touching state when there are no pages; otherwise it restores the
        /// audio total and page, shows that page and returns its index.
        /// </summary>
        public int LoadState()
        {
            if (!HasEnrollmentText())
            {
                _log.Error("No enrollment files to show");
                return -1;
            }

            _enrollmentProgress = GetEnrollmentProgress(_userSettings);
            _currentSnippetX = _userSettings.getIntProperty("DD.enrollmentPage", -1);
            // A missing key (-1), the -1 stored after the final page and a stored 0 all start at
            // the first page.
            if (_currentSnippetX < 1)
            {
                _currentSnippetX = 0;
            }

            if (_currentSnippetX >= 0)
            {
                ShowCurrentSnippit();
            }

            return _currentSnippetX;
        }


        /// <summary>
        /// Dictation is switched off around the write, so the read-along field is removed from and
        /// re-added to the recognizer. An exception from the AsyncSaveSettings call is logged and
        /// swallowed, so the page flow continues.
        /// </summary>
        private void SaveState(int snippetCurrentlyOn)
        {
            SetEnabled(false);
            // The saved total includes the current page's audio; the running total itself
            // comes from ShowCurrentSnippit and SkipToNextSnippet.
            var progressToSave = _enrollmentProgress;
            if (EnrollmentDictationField.MillisecondsOfNonSilentRecognizableDictation > 0)
            {
                progressToSave += EnrollmentDictationField.MillisecondsOfNonSilentRecognizableDictation;
            }
            _userSettings.setIntProperty("DD.enrollmentProgress", progressToSave);
            // This is the page to resume at, not the one just read; see
            // GetNextPageOrResetIfIsLastPage.
            _userSettings.setIntProperty("DD.enrollmentPage", snippetCurrentlyOn);

            try
            {
                CommonResourceProvider
                    .Instance
                    .GetBundle()
                    .UserManager
                    .AsyncSaveSettings(_userSettings, _sessionDetails);
            }
            catch (Exception ex)
            {
                _log.Error("An unexpected error has occurred while asynchronously saving the enrollment dictation state.", ex);
            }
            SetEnabled(true);
        }

        public void SetEnabled(bool enabled)
        {
            EnrollmentDictationField.IsDictationEnabled = enabled;
        }

        public int GetMilliSecondsDictated()
        {
            return _enrollmentProgress;
        }

        /// <summary>
        /// Rounds to the nearest second, then formats minutes:seconds with two-digit seconds.
        /// Example: 125600 ms gives (125600 + 500) / 1000 = 126 s, which is 2:06min.
        /// </summary>
        internal static string MilliSecs2MMSS(int millisecs)
        {
            int secs = (millisecs + 500) / 1000;
            int mins = secs / 60;
            secs = secs % 60;
            return
                mins.ToString()
                + ":"
                + (secs < 10 ? "0" : "")
                + secs.ToString()
            + "min";
        }

        /// <summary>
        /// Rounds to the nearest second, then returns fractional minutes: 90400 ms gives 90 s,
        /// which is 1.5.
        /// </summary>
        internal static float MilliSecs2MM(int millisecs)
        {
            int secs = (millisecs + 500) / 1000;
            return secs / 60f;
        }

        /// <summary>
        /// Blank input and any parse exception give an empty list; ToList forces the lazy query
        /// inside the try.
        /// </summary>
        private List<string> loadSnippits(string trainingRtf)
        {
            if (string.IsNullOrWhiteSpace(trainingRtf))
            {
                return new List<string>();
            }

            try
            {
                return GetListFromDelimitedText(trainingRtf).ToList();
            }
            catch (Exception e)
            {
                _log.Error("Could not parse enrollment RTF string", e);
                return new List<string>();
            }
        }

        /// <summary>
        /// The first piece supplies the header, the last the footer, and each piece between becomes
        /// a page. Example: H~~~~~~~~p1~~~~~~~~p2~~~~~~~~F gives trimmedH+p1+F and trimmedH+p2+F.
        /// Fewer than three pieces give no pages.
        /// </summary>
        private static IEnumerable<string> GetListFromDelimitedText(string profileTrainingText)
        {
            string[] profileTrainingTextSplit = profileTrainingText.Split(new string[] { "~~~~~~~~" }, StringSplitOptions.None);
            string header = GetHeaderOfRtf(profileTrainingTextSplit);
            string footer = GetFooterOfRtf(profileTrainingTextSplit);

            IEnumerable<string> textSnippets = profileTrainingTextSplit.Where((text, index) => index > 0 && index < profileTrainingTextSplit.Length - 1);
            return GetSnippetsWithHeaderAndFooter(textSnippets, header, footer);
        }

        private static IEnumerable<string> GetSnippetsWithHeaderAndFooter(IEnumerable<string> snippetList, string header, string footer)
        {
            return snippetList.Select(text => header + text + footer);
        }

        private static string GetFooterOfRtf(IEnumerable<string> profileTrainingTextSplit)
        {
            return profileTrainingTextSplit.Last();
        }

        private static string GetHeaderOfRtf(IEnumerable<string> profileTrainingTextSplit)
        {
            string header = profileTrainingTextSplit.First();
            // Keeps only the text before the last opening brace; with no brace, LastIndexOf
            // returns -1 and Substring throws.
            return header.Substring(0, header.LastIndexOf('{'));
        }

        /// <summary>
        /// Also true when there are no pages.
        /// </summary>
        private bool IsLastPage()
        {
            return _currentSnippetX + 1 >= _textSnippets.Count;
        }
        public int GetPageCount()
        {
            return _textSnippets.Count;
        }

        private void ShowCurrentSnippit()
        {
            EnrollmentDictationField.Text = _textSnippets[(_currentSnippetX)];
            
            // iterate progress for the resumption
            _enrollmentProgress += EnrollmentDictationField.MillisecondsOfNonSilentRecognizableDictation;
        }
        /// <summary>
        /// On the last page this raises EnrollmentComplete and returns without adding to the
        /// running total. Otherwise it adds this page's audio before the new Text resets the
        /// field's counter. It then advances, raises CurrentPageChanged with the new index and
        /// shows the page.
        /// </summary>
        public void SkipToNextSnippet()
        {
            if (IsLastPage())
            {
                OnEnrollmentComplete();
                return;
            }

            // iterate progress for the resumption
            _enrollmentProgress += EnrollmentDictationField.MillisecondsOfNonSilentRecognizableDictation;

            _currentSnippetX++;
            OnCurrentPageChanged();
            ShowCurrentSnippit();
        }
        
        /// <summary>
        /// The resume page is computed before SkipToNextSnippet changes _currentSnippetX. State is
        /// saved before the running total grows, because SaveState adds the current page's audio
        /// itself.
        /// </summary>
        void enrollmentDictation_dictationFinished(object sender, EventArgs args)
        {
            int currentPage = GetNextPageOrResetIfIsLastPage();
            SaveState(currentPage);

            // move to next snippet
            SkipToNextSnippet();
        }

        /// <summary>
        /// With 4 pages, index 1 gives 2 and index 3 gives -1, which LoadState later treats as page
        /// 0.
        /// </summary>
        private int GetNextPageOrResetIfIsLastPage()
        {
            return IsLastPage() ? -1 : _currentSnippetX + 1;
        }

        #region IDisposable
        /// <summary>
        /// Detaches the page handler and disposes the field, which detaches it from the recognizer.
        /// </summary>
        public void Dispose()
        {
            if (_EnrollmentDictationField != null)
            {
                _EnrollmentDictationField.DictationFinished -= enrollmentDictation_dictationFinished;
            }
            EnrollmentDictationField.Dispose();
        }
        #endregion
    }
}
