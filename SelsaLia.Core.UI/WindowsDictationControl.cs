/*
 * Connects built-in command events and recognizer state changes to the Windows dialogs of the
 * dictation client. The constructor subscribes handlers to the command executor, the remote app
 * manager, the dictation target and the recording state, and each dialog handler builds a page
 * through the page factory, binds a view model and shows it. The correction, spelling and add-word
 * handlers check three shared fields before opening, so none of them opens while a correction or
 * spelling page is tracked as open. Words accepted in add-word prompts are built into user words,
 * configured on the current user settings and saved asynchronously, and text snippets are built
 * from the selection clipboard as macros saved through a macros view model. Dispose detaches the
 * remote, target and recording handlers and the correction, spelling, speech box, add-word and
 * snippet command handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ApplicationControl.Core;
using ApplicationControl.Core.ApplicationState;
using ApplicationControl.Core.Macros;
using ApplicationControl.Core.Remote;
using ApplicationControl.Core.Speechbox;
using ApplicationInterfaceLib.Core;
using DesktopDictation;
using DesktopDictation.Config;
using DesktopDictation.DictationTarget;
using SelsaLia.Core.BuiltInCommands;
using SelsaLia.Core.Correction;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.Dictionary;
using SelsaLia.Core.Extensions;
using SelsaLia.Core.RecognizerMonitoring;
using SelsaLia.Core.ScreenScraper;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.Pages.Abbreviations;
using SelsaLia.Core.UI.Pages.Dictionary;
using SelsaLia.Core.UI.Pages.Formatting;
using SelsaLia.Core.UI.Pages.MacroEditor;
using SelsaLia.Core.UI.Pages.Mapping;
using SelsaLia.Core.UI.Pages.ProfiileTraining;
using SelsaLia.Core.UI.Pages.Settings;
using SelsaLia.Core.UI.ViewModel;
using SelsaLia.Core.UI.ViewModel.Abbreviations;
using SelsaLia.Core.UI.ViewModel.Dictionary;
using SelsaLia.Core.UI.ViewModel.Formatting;
using SelsaLia.Core.UI.ViewModel.MacroEditor;
using SelsaLia.Core.UI.ViewModel.MacroEditor.Actions;
using SelsaLia.Core.UI.ViewModel.Mapping;
using SelsaLia.Core.UI.ViewModel.ProfileTraining;
using SelsaLia.Core.UI.ViewModel.Settings;
using SelsaLia.Core.WelreVan;

using Interop.AnyModalCaptureCLR;
using RecordingState = SelsaLia.Core.RecognizerMonitoring.RecordingState;
using log4net;
using WelreVan.Common;
using ResourceManagement;
using ResourceManagement.UI;
using Xamarin.Forms;
using static SelsaLia.Core.ButtonMapping.ButtonMappingModel;
using Color = System.Drawing.Color;

namespace SelsaLia.Core.UI
{
    /// <summary>
    /// The base DictationControl receives the shared monitors and managers, while this subclass
    /// keeps its own references to them plus the page factory, focus tracking and macro
    /// dependencies its dialogs need.
    /// </summary>
    public class WindowsDictationControl : DictationControl, IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly FieldManagers _fieldManagers;
        private readonly RecordingState _recordingState;
        private readonly RecordingControl _recordingControl;
        private readonly IApplicationTextFieldMonitor _textFieldMonitor;

        private readonly RemoteAppManager _remoteApps;
        private readonly Client_BuiltInCommandExecutor _builtInCommandExecutor;
        private readonly IPageFactory _pageFactory;
        private readonly UserSettingsMonitor _settingsMonitor;
        private readonly IGraphicalUserInterface _gui;
        private readonly IApplicationTextFieldFactory _applicationTextFieldFactory;
        private readonly IFocusTracker _focusTracker;
        private readonly DictationTextProcessing _dtp;
        private readonly TextEditorScreenScraper _screenScraper;
        private readonly AudioTrackerForEmr _audioTrackerForEmr;
        private readonly RecordingDevicesMonitor _devicesMonitor;
        private readonly UserSessionDetails _sessionDetails;
        private readonly SelsaLia.Core.ButtonMapping.ButtonMappingExecutor _btnExecutor;
        private readonly HidControl.Core.IUnifiedHidHandler _unifiedHidHandler;
        private readonly IMouseCapture _mouseCapture;
        private readonly DictationResultManager _dictationResultManager;
        private readonly IWindowManager _windowManager;
        /// <summary>
        /// True only while ShowAddWordDialog is setting up and showing its page; the correction,
        /// spelling and add-word paths refuse to open while it is set.
        /// </summary>
        private bool _addWordBusy;
        /// <summary>
        /// Non-null while a correction page is open: it is set when the page is created and reset
        /// to null in the page's CorrectionComplete handler, and the spelling and add-word paths
        /// use it as a guard.
        /// </summary>
        private CorrectionPage _correctionWindow;
        /// <summary>
        /// Holds the open spell-mode page until that page's Closed handler resets it, so spelling,
        /// correction and add-word requests are ignored until then.
        /// </summary>
        private ContentPage _spellingWindow;

        public WindowsDictationControl(IApplicationTextFieldMonitor textFieldMonitor, FieldManagers fieldManagers,
            RecordingControl recordingControl, UserSettingsMonitor settingsMonitor, RecordingState recordingState,
            TextEditorScreenScraper screenScraper,
            ApplicationStateChangeManager appStateManager, RemoteAppManager remoteApps,
            Client_BuiltInCommandExecutor builtInCommandExecutor, IPageFactory pageFactory,
            IGraphicalUserInterface gui, IApplicationTextFieldFactory applicationTextFieldFactory,
            IFocusTracker focusTracker, DictationTextProcessing dictationTextProcessing,
            AudioTrackerForEmr audioTrackerForEmr, RecordingDevicesMonitor devicesMonitor, UserSessionDetails sessionDetails,
            SelsaLia.Core.ButtonMapping.ButtonMappingExecutor buttonMappingExecutor,
            HidControl.Core.IUnifiedHidHandler unifiedHidHandler,
            IMouseCapture mouseCapture, IWindowManager windowManager,
            DictationResultManager dictationResultManager, IUserActivityHook userActivityHook = null)
            : base(textFieldMonitor, fieldManagers, settingsMonitor, recordingControl, recordingState, screenScraper, appStateManager, remoteApps, userActivityHook)
        {
            // Checks that construction happens on the main UI thread before any handler below is
            // attached.
            UiThreadUtil.AssertIsMainUiThread();

            _textFieldMonitor = textFieldMonitor;
            _recordingControl = recordingControl;
            _builtInCommandExecutor = builtInCommandExecutor;
            _pageFactory = pageFactory;
            _settingsMonitor = settingsMonitor;
            _gui = gui;
            _applicationTextFieldFactory = applicationTextFieldFactory;
            _focusTracker = focusTracker;
            _dtp = dictationTextProcessing;
            _screenScraper = screenScraper;
            _audioTrackerForEmr = audioTrackerForEmr;
            _devicesMonitor = devicesMonitor;
            _sessionDetails = sessionDetails;
            _btnExecutor = buttonMappingExecutor;
            _unifiedHidHandler = unifiedHidHandler;
            _mouseCapture = mouseCapture;
            _windowManager = windowManager;
            _dictationResultManager = dictationResultManager;

            _remoteApps = remoteApps;
            // Each of the remote, target and recording subscriptions made here has a matching
            // removal in Dispose.
            _remoteApps.ConnectedToServer += RemoteApps_ConnectedToServer;

            _fieldManagers = fieldManagers;
            _fieldManagers.DictationTarget.TargetSet += FieldManagerDictationTarget_TargetSet;

            _recordingState = recordingState;
            _recordingState.RecordingStatusChanged += RecordingState_RecordingStatusChanged;

            // Event handlers run on whatever thread raises the event, so most show handlers below
            // marshal through UiThreadUtil before creating a page, while the correction, spelling
            // and add-word paths assert the main UI thread instead.
            _builtInCommandExecutor.ShowCorrectionDialog += OnShowCorrectionDialog;
            _builtInCommandExecutor.ShowSpellingDialog += OnShowSpellingDialog;
            _builtInCommandExecutor.ShowSpeechBox += OnShowSpeechBox;
            _builtInCommandExecutor.ShowAddWordDialog += OnShowAddWordDialog;
            _builtInCommandExecutor.ShowCreateTextSnippetDialog += OnShowCreateTextSnippetDialog;
            _builtInCommandExecutor.ShowMicSetup += OnShowMicSetupDialog;
            _builtInCommandExecutor.ShowAbbreviation += OnShowAbbreviationsDialog;
            _builtInCommandExecutor.ShowDictionary += OnShowDictionaryDialog;
            _builtInCommandExecutor.ShowCommands += OnShowCommandsDialog;
            _builtInCommandExecutor.ShowButtonMappings += OnShowButtonMappingsDialog;
            _builtInCommandExecutor.ShowSpecialties += OnShowSpecialtiesDialog;
            _builtInCommandExecutor.ShowProfileTraining += OnShowProfileTrainingDialog;
            _builtInCommandExecutor.ShowFormatting += OnShowFormattingDialog;
            _builtInCommandExecutor.ShowSettings += OnShowSettingsDialog;
            _builtInCommandExecutor.ShowActivityLog += OnShowActivityDialog;
            _builtInCommandExecutor.TransferText += OnTransferText;
        }

        private void OnTransferText(object sender, EventArgs e)
        {
            // Only an existing speech box page that is not disposed is used; with none open, the
            // command is logged and dropped.
            var speechboxWin = _windowManager.RetrieveExistingPageIfNotDisposed(typeof(SpeechBoxPage));
            if (speechboxWin == null)
            {
                _log.Info("speech box is not opened, cannot transfer text");
                return;
            }
            // The view model is read inside BeginInvokeIfRequired, so the transfer may run after
            // this handler has returned.
            UiThreadUtil.BeginInvokeIfRequired(() =>
            {
                var speechboxVModel = speechboxWin.BindingContext as SpeechBoxViewModel;
                if (speechboxVModel == null)
                {
                    _log.Info("cannot get data context of speech box");
                    return;
                }

                speechboxVModel.TransferText(false);
            });
        }

        /// <summary>
        /// This and the following show handlers call the page factory again on every command,
        /// inside UiThreadUtil.Invoke, and show the resulting page bound to the paired view model
        /// type.
        /// </summary>
        private void OnShowActivityDialog(object sender, EventArgs e)
        {
            UiThreadUtil.Invoke(() =>
            {
                var activityLogView = _pageFactory.Create<ActivityLogView, ActivityLogViewModel>();
                activityLogView.Show();
            });
        }

        private void OnShowFormattingDialog(object sender, EventArgs e)
        {
            UiThreadUtil.Invoke(() =>
            {
                var formattingPage = _pageFactory.Create<FormattingPage, FormattingViewModel>();
                formattingPage.Show();
            });
        }

        private void OnShowSettingsDialog(object sender, EventArgs e)
        {
            UiThreadUtil.Invoke(() =>
            {
                var settings = _pageFactory.Create<AccountSettingsWizard, AccountSettingsWizardViewModel>();
                settings.Show();
            });
        }

        private void OnShowProfileTrainingDialog(object sender, EventArgs e)
        {
            UiThreadUtil.Invoke(() =>
            {
                var profileTrainingPage = _pageFactory.Create<ProfileTrainingPage, ProfileTrainingViewModel>();
                profileTrainingPage.Show();
            });
        }

        private void OnShowSpecialtiesDialog(object sender, EventArgs e)
        {
            UiThreadUtil.Invoke(() =>
            {
                var specialties = _pageFactory.Create<MedicalSpecialtyPage, MedicalSpecialtyViewModel>();
                specialties.Show();
            });
        }

        /// <summary>
        /// The mapping page is built from the same factory pattern, pairing MainMappingPage with
        /// MainMappingViewModel.
        /// </summary>
        private void OnShowButtonMappingsDialog(object sender, EventArgs e)
        {
            UiThreadUtil.Invoke(() =>
            {
                var mainMappingPage = _pageFactory.Create<MainMappingPage, MainMappingViewModel>();
                mainMappingPage.Show();
            });
        }

        private void OnShowCommandsDialog(object sender, EventArgs e)
        {
            UiThreadUtil.Invoke(() =>
            {
                var commands = _pageFactory.Create<MainMacrosView, MainMacrosViewModel>();
                commands.Show();
            });
        }

        private void OnShowDictionaryDialog(object sender, EventArgs e)
        {
            UiThreadUtil.Invoke(() =>
            {
                var dictionary = _pageFactory.Create<MainDictionaryView, MainDictionaryViewModel>();
                dictionary.Show();
            });
        }

        private void OnShowAbbreviationsDialog(object sender, EventArgs e)
        {
            UiThreadUtil.Invoke(() =>
            {
                var abbrevs = _pageFactory.Create<AbbreviationsPage, AbbreviationsPageViewModel>();
                abbrevs.Show();
            });
        }

        /// <summary>
        /// The microphone setup command follows the same pattern, with no guard against repeated
        /// requests.
        /// </summary>
        private void OnShowMicSetupDialog(object sender, EventArgs e)
        {
            UiThreadUtil.Invoke(() =>
            {
                var micSetupPage = _pageFactory.Create<MicrophoneSetupPage, MicrophoneSetupPageViewModel>();
                micSetupPage.Show();
            });
        }

        /// <summary>
        /// Stores the connector version reported on connection as a string in the machine-user
        /// settings, and records the session info in the offline annotation log.
        /// </summary>
        private void RemoteApps_ConnectedToServer(string sessionInfo, Version connectorVersion)
        {
            MachineUserSettings.Set(MachineUserSettingsKeys.ConnectorVersion, connectorVersion.ToString());

            OfflineResultAnnotationLog.Singleton.AddLog(0, "FDConnect:SessionInfo", sessionInfo);
        }

        /// <summary>
        /// True only while at least one handler is attached to TransferFromSpeechBox, so callers
        /// can tell whether ApiTransferText will reach anyone.
        /// </summary>
        public bool ApiTransferTextEnabled => TransferFromSpeechBox != null;
        public event EventHandler<string> TransferFromSpeechBox ;
        /// <summary>
        /// Raises TransferFromSpeechBox synchronously on the calling thread; with no subscribers
        /// the text is discarded.
        /// </summary>
        public void ApiTransferText(string text)
        {
            TransferFromSpeechBox?.Invoke(this, text);
        }

        /// <summary>
        /// Detaches the handlers attached in the constructor for the remote connection, target
        /// change, recording status and the correction, spelling, speech box, add-word and snippet
        /// commands.
        /// </summary>
        public void Dispose()
        {
            _remoteApps.ConnectedToServer -= RemoteApps_ConnectedToServer;

            _fieldManagers.DictationTarget.TargetSet -= FieldManagerDictationTarget_TargetSet;

            _recordingState.RecordingStatusChanged -= RecordingState_RecordingStatusChanged;

            _builtInCommandExecutor.ShowCorrectionDialog -= OnShowCorrectionDialog;
            _builtInCommandExecutor.ShowSpellingDialog -= OnShowSpellingDialog;
            _builtInCommandExecutor.ShowSpeechBox -= OnShowSpeechBox;
            _builtInCommandExecutor.ShowAddWordDialog -= OnShowAddWordDialog;
            _builtInCommandExecutor.ShowCreateTextSnippetDialog -= OnShowCreateTextSnippetDialog;
        }

        /// <summary>
        /// Forwards each new dictation target window to the text field monitor, passing empty
        /// strings for the two remaining arguments.
        /// </summary>
        private void FieldManagerDictationTarget_TargetSet(IAppWindow targetWindow)
        {
            _textFieldMonitor.SetTargetWindow(targetWindow, string.Empty, string.Empty);
        }

        /// <summary>
        /// Calls IsCloudRecognizer with null only when recording starts and a current user settings
        /// object exists; other status changes are ignored.
        /// </summary>
        private void RecordingState_RecordingStatusChanged(RecordingStatusType status)
        {
            if (CommonResourceProvider.CurrentUserSettings != null && status == RecordingStatusType.Recording)
            {
                _recordingControl.IsCloudRecognizer(null);
            }
        }

        /// <summary>
        /// Shows the correction page for the selection in activeApp. The request is dropped when
        /// there is no app, the correction feature setting is off (it defaults to on), a
        /// correction, spelling or add-word dialog is in progress, or the selected text is blank.
        /// </summary>
        private void OnShowCorrectionDialog(IApplicationTextField activeApp, IAppWindow targetAppWin)
        {
            if (activeApp == null)
            {
                _log.Info("ignoring due to ActiveApp being null");
                return;
            }

            if (!AppSettings.Get(SettingKeys.FeatureCorrection, true))
                return;

            if (_addWordBusy || _correctionWindow != null || _spellingWindow != null)
                return;

            // This correction data gets its own DictationTextProcessing with a fresh
            // ValidWordEvaluator, rather than the shared _dtp that spell mode uses.
            var correctionData = new CorrectionData(activeApp, targetAppWin, new DictationTextProcessing(new ValidWordEvaluator()));

            if (string.IsNullOrWhiteSpace(correctionData.OriginalText))
            {
                _log.Info("ignoring due to selectedText being null/empty");
                return;
            }

            // Logs the app id, the app itself, the selection and both contexts, each text passed
            // through EscapeCRLF and wrapped in single quotes.
            var msg = string.Format("id={0}", activeApp.Id) + string.Format(" type={0}", activeApp) +
                      " selectedText=\'" + correctionData.OriginalText.EscapeCRLF() + "\'" +
                      " leftContext=\'" + correctionData.LeftContext.EscapeCRLF() + "\'" +
                      " rightContext=\'" + correctionData.RightContext.EscapeCRLF() + "\'";
            _log.Info(msg);

            // For a remote app the remote correction app is saved before the page opens, and it is
            // cleared again in CorrectionComplete once the correction has been applied.
            if (activeApp.IsRemoteApp)
                _textFieldMonitor.SaveRemoteCorrectionApp(null);

            UiThreadUtil.AssertIsMainUiThread();

            // _correctionWindow is set before Show, so any correction, spelling or add-word
            // request that arrives while the page is open is rejected by the guards.
            _correctionWindow = _pageFactory.Create<CorrectionPage>();
            var page = new CorrectionPageViewModel(correctionData, _textFieldMonitor, _settingsMonitor.GetWords(), _gui,
                            WelreVanSpell.GetSingleton());
            // Runs when the page reports completion; clearing _correctionWindow first reopens the
            // other dialogs even if a later step throws.
            page.CorrectionComplete += (sender, e) =>
            {
                _correctionWindow = null;

                var data = e.Value;
                if (data != null)
                {
                    // Focus returns to the stored target window before InsertOrCancelCorrection
                    // runs against it.
                    data.TargetAppWin.Focus();
                    data.InsertOrCancelCorrection();

                    var app = data.TargetApp;
                    if (app != null && app.IsRemoteApp)
                        _textFieldMonitor.ClearRemoteCorrectionApp(correctionData.TargetAppWin);

                    // The count logs as 0 when AddToDictionary is null, and a null or empty list
                    // ends the handler at the next check; otherwise each word is prompted in its
                    // own WordView.
                    _log.Info(string.Format("{0} words to be prompted for add to dictionary", correctionData.AddToDictionary?.Count() ?? 0));

                    if (correctionData.AddToDictionary.IsNullOrEmpty())
                        return;

                    // savedWords is shared by every prompt opened in this loop, so when a later
                    // prompt is saved, the words from earlier saved prompts are configured again
                    // along with it.
                    var savedWords = new List<DDUserWord>();

                    foreach (var word in correctionData.AddToDictionary)
                    {
                        try
                        {
                            _log.Info("prompting for " + word);
                            var addDicWin = _pageFactory.Create<WordView>();
                            // Each prompt starts with the trimmed word and the NonMedical
                            // category.
                            var wordViewModel = new WordViewModel(null, _settingsMonitor.GetWords(), _settingsMonitor, 
                                _devicesMonitor, _sessionDetails,_textFieldMonitor, _recordingControl, _dictationResultManager, false);
                            wordViewModel.WordText = word.Trim();
                            wordViewModel.Category = Category.NonMedical;

                            // A WordSaved event with a null Value is treated as cancel: the prompt
                            // closes and nothing is added to savedWords.
                            wordViewModel.WordSaved += (s, args) =>
                            {
                                if (args.Value != null)
                                {
                                    var spelling = wordViewModel.WordText.Trim();
                                    var displayAs = string.IsNullOrWhiteSpace(wordViewModel.SpokenForm)
                                        ? null
                                        : wordViewModel.SpokenForm.Trim();
                                    // When Category is null, ToWordClass is skipped and the prefix
                                    // adds nothing, so the first constructWord argument is just
                                    // the spelling; displayAs is null when no spoken form was
                                    // entered.
                                    var newWord = new DDUserWord(ApplicationControl.Core.AmccFactories.RecognizerFactory.constructWord(wordViewModel.Category?.ToWordClass() + spelling, displayAs, spelling, null, 0));
                                    // A voice-recorded pronunciation, when present, is passed as a
                                    // one-element pronunciation list.
                                    if (!string.IsNullOrWhiteSpace(wordViewModel._voiceRecordedPron))
                                    {
                                        newWord.setPronunciations(new[] { wordViewModel._voiceRecordedPron });
                                    }

                                    newWord.setActiveForDictation(true);
                                    newWord.setWordClass(wordViewModel.Category?.ToWordClass());
                                    // over-ride the cost to a custom one.
                                    newWord.setWordCost(-2.3f);
                                    newWord.IsHidden = wordViewModel.IsHidden;
                                    savedWords.Add(newWord);
                                }
                                else
                                {
                                    _log.Info("cancel clicked for " + word);
                                    addDicWin.Close();
                                    return;
                                }

                                if (savedWords.IsNullOrEmpty())
                                    return;

                                // Each saved word is configured on the current user settings, the
                                // asynchronous save is started with the session details, and then
                                // the prompt is closed.
                                savedWords.ForEach(w => CommonResourceProvider.CurrentUserSettings.configureWord(w.getWrapped()));
                                CommonResourceProvider.CurrentUserManager.AsyncSaveSettings(CommonResourceProvider.CurrentUserSettings, _sessionDetails);

                                addDicWin.Close();
                            };

                            addDicWin.BindingContext = wordViewModel;
                            addDicWin.Show();
                        }
                        catch (Exception ex)
                        {
                            _log.Error("", ex);
                        }
                    }
                }
            };
            // The page is bound to its view model before Show.
            _correctionWindow.BindingContext = page;
            // after dialog closes, the IAppWindow stored with the correction data is refocused
            _correctionWindow.Show();
        }

        private void OnShowSpellingDialog(object sender, EventArgs e)
        {
            // Opens spell mode over the focused window when the spell-mode feature setting is on
            // (default on). It also needs no open correction or spelling page, no add-word in
            // progress and a focused window; each refusal in the second check logs the same debug
            // message, including the case with no focused window.
            if (!AppSettings.Get(SettingKeys.FeatureSpellMode, true))
                return;

            if (_addWordBusy || _correctionWindow != null || _spellingWindow != null || _focusTracker.FocusedWindow == null)
            {
                _log.Debug("ignoring because the Add Word Dialog, Correction Window, or Spelling Window is already open");
                return;
            }

            // Unlike the correction path, this correction data is built from the focused window
            // through the text field factory, and it uses the shared _dtp.
            var correctionData = new CorrectionData(_applicationTextFieldFactory.GetInstance(_focusTracker.FocusedWindow, ""), _focusTracker.FocusedWindow, _dtp);
            var page = _pageFactory.Create<SpellModePage, SpellModePageViewModel>(correctionData);

            var activeAppWin = _focusTracker.FocusedWindow;

            // Centers the page on the focused window. With the window at X=100 and Width=800 and a
            // 400-wide page, X = 100 + 400 - 200 = 300; Y is computed the same way from the
            // heights.
            var rect = activeAppWin.GetDimensions();
            var centerFrame = new SelsaLia.Contracts.UI.WindowFrame
            {
                X = rect.X + (rect.Width / 2) - (page.WidthRequest / 2),
                Y = rect.Y + (rect.Height / 2) - (page.HeightRequest / 2),
                Width = page.WidthRequest,
                Height = page.HeightRequest,
            };

            // Stored before Show so the guards treat the page as open from the moment it appears.
            _spellingWindow = page;

            // A local function so it can remove itself from Closed and run once per page; it
            // clears _spellingWindow and, for a remote target, the remote correction app.
            void closeCallback(object s, EventArgs a)
            {
                page.Closed -= closeCallback;

                _spellingWindow = null;

                // ViewModel may be null here, in which case targetApp is null and nothing is
                // cleared.
                var targetApp = page.ViewModel?.CorrectionData.TargetApp;
                if (targetApp != null && targetApp.IsRemoteApp)
                    _textFieldMonitor.ClearRemoteCorrectionApp(page.ViewModel?.CorrectionData.TargetAppWin);
            }
          

            page.Closed += closeCallback;
            page.Show(centerFrame);
        }

        /// <summary>
        /// Creates a new speech box page bound to a fresh SpeechBoxViewModel and shows it in the
        /// requested mode. The dictation window is captured before the page exists, so the close
        /// handler clears the remote correction app for the window that was active when the box
        /// opened.
        /// </summary>
        private void OnShowSpeechBox(SpeechboxDisplayMode mode)
        {
            _log.Info("Opening speechbox");

            var activeApp = _textFieldMonitor.GetActiveApp();
            var activeAppWin = _textFieldMonitor.DictationAppWin;
            // A remote active app has its correction app saved here; the matching clear happens in
            // onCloseSpeechBox, which is attached only for remote apps.
            if (activeApp != null && activeApp.IsRemoteApp)
                _textFieldMonitor.SaveRemoteCorrectionApp(null);

            var viewModel = new SpeechBoxViewModel(_textFieldMonitor, _focusTracker, this, _screenScraper, _audioTrackerForEmr, _sessionDetails, true);
            var speechbox = _pageFactory.Create<SpeechBoxPage>();
            // Removes itself after the first Closed event so the clear runs once.
            void onCloseSpeechBox(object sender, EventArgs args) {

                speechbox.Closed -= onCloseSpeechBox;
                _textFieldMonitor.ClearRemoteCorrectionApp(activeAppWin);
            }
            speechbox.BindingContext = viewModel;
            
            // Modal, Topmost and Bottommost set their flags and then jump to the Floating case,
            // which shows the page. Modal sets IsModal and IsTopmost, Topmost sets IsTopmost, and
            // Bottommost sets IsBottomMost; any other value throws after the page and view model
            // have been created.
            switch (mode)
            {
                case SpeechboxDisplayMode.Modal:
                    viewModel.IsModal = true;
                    viewModel.IsTopmost = true;
                    goto case SpeechboxDisplayMode.Floating;

                case SpeechboxDisplayMode.Topmost:
                    viewModel.IsTopmost = true;
                    goto case SpeechboxDisplayMode.Floating;

                case SpeechboxDisplayMode.Bottommost:
                    viewModel.IsBottomMost = true;
                    goto case SpeechboxDisplayMode.Floating;

                case SpeechboxDisplayMode.Floating:
                    // The active app is read again here; when it is an ApplicationTextField with
                    // IsAthena set, its current selection is saved before the speech box is shown.
                    var activeAppTextField = _textFieldMonitor?.GetActiveApp() as ApplicationTextField;

                    if (activeAppTextField != null && activeAppTextField.IsAthena)
                        _textFieldMonitor.GetActiveApp().SaveCurrentSelection();

                    if (activeApp != null && activeApp.IsRemoteApp)
                    {
                        speechbox.Closed += onCloseSpeechBox;
                    }

                    speechbox?.Show();
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }

        /// <summary>
        /// Prefills the add-word dialog with the active app's selection, or with an empty string
        /// when GetSelectedText returns null; with no active app, no dialog opens.
        /// </summary>
        private void OnShowAddWordDialog(object sender, EventArgs e)
        {
            var activeApp = _textFieldMonitor.GetActiveApp();
            if (activeApp == null)
            {
                _log.Info("ignoring due to ActiveApp being null");
                return;
            }

            var text = activeApp.GetSelectedText() ?? string.Empty;
            ShowAddWordDialog(text);
        }

        /// <summary>
        /// Public entry point for the add-word dialog. It is refused when the dictionary feature
        /// setting is off (default on), when a correction or spelling page is open, or while
        /// another call is between setting and clearing _addWordBusy.
        /// </summary>
        public void ShowAddWordDialog(string word)
        {
            if (!AppSettings.Get(SettingKeys.FeatureDictionary, true))
                return;

            if (_addWordBusy || _correctionWindow != null || _spellingWindow != null)
                return;

            UiThreadUtil.AssertIsMainUiThread();
            _addWordBusy = true;

            // enforce 6-word limit
            if (word == null || word.Trim().Split(' ').Length > 6)
            {
                // Split counts the parts between single spaces, so "a b c d e f g" gives 7 parts
                // and is cleared, and doubled spaces inside the text also count as extra empty
                // parts; a null word is also replaced by an empty one.
                word = string.Empty;
            }

            // Each call creates its own WordView and view model.
            var addDicWin = _pageFactory.Create<WordView>();
            var vm = new WordViewModel(null, _settingsMonitor.GetWords(), _settingsMonitor, _devicesMonitor,
                _sessionDetails, _textFieldMonitor, _recordingControl, _dictationResultManager, false);
            vm.WordText = word.Trim();
            vm.Category = Category.NonMedical;

            // A non-null Value means the word was saved: it is built as in the correction prompts,
            // configured on the base class's _userSettings and saved through _userManager. In
            // either case the dialog is closed afterwards.
            vm.WordSaved += (s, args) =>
            {
                if (args.Value != null)
                {
                    var spelling = vm.WordText.Trim();
                    var displayAs = string.IsNullOrWhiteSpace(vm.SpokenForm) ? null : vm.SpokenForm.Trim();
                    var newWord = new DDUserWord(ApplicationControl.Core.AmccFactories.RecognizerFactory.constructWord(vm.Category?.ToWordClass() + spelling, displayAs, spelling, null, 0));
                    if (!string.IsNullOrWhiteSpace(vm._voiceRecordedPron))
                    {
                        newWord.setPronunciations(new[] { vm._voiceRecordedPron });
                    }
                    newWord.setActiveForDictation(true);
                    newWord.setWordClass(vm.Category?.ToWordClass());
                    // over-ride the cost to a custom one.
                    newWord.setWordCost(-2.3f);
                    newWord.IsHidden = vm.IsHidden;
                    _userSettings.configureWord(newWord.getWrapped());
                    _userManager.AsyncSaveSettings(_userSettings, _sessionDetails);
                }

                addDicWin.Close();
            };

            addDicWin.BindingContext = vm;

            addDicWin.Show();
            // Cleared as soon as Show returns.
            _addWordBusy = false;

        }

        /// <summary>
        /// Turns the active app's selection into a new macro with one text snippet action and opens
        /// the macro editor for it. It needs the commands feature setting (default on), an active
        /// app and a clipboard result that is neither null nor empty.
        /// </summary>
        private void OnShowCreateTextSnippetDialog(object sender, EventArgs e)
        {
            if (!AppSettings.Get(SettingKeys.FeatureCommands, true))
                return;

            var activeApp = _textFieldMonitor.GetActiveApp();
            if (activeApp == null)
            {
                _log.Info("ignoring due to ActiveApp being null");
                return;
            }

            CompressedClipboardData clip = null;
            try
            {
                clip = activeApp.GetSelectionClipboard();
            }
            catch (Exception ex)
            {
                _log.Warn("Failed to get full clipboard. Resortingto stardard get plain text", ex);
                // When the full selection clipboard cannot be read, only the selected plain text
                // is wrapped in a CompressedClipboardData, with its other two parts null.
                clip = new CompressedClipboardData(activeApp.GetSelectedText(), null, null);
            }

            if (clip == null || clip.IsEmpty())
            {
                _log.Info("ignoring due to selectedText being null/empty");
                return;
            }

            // The macros view model stays alive while the snippet page is open, since applying
            // changes on that page saves through it, and is disposed when the page closes.
            var currentmainMacrosVM = new MainMacrosViewModel(_pageFactory, _settingsMonitor, _sessionDetails,
                _recordingControl, _btnExecutor, _unifiedHidHandler, _mouseCapture);
            {
                // Each clipboard format is read once, and the value from GetRtf decides which
                // action type is created.
                var textClip = clip.GetPlainText();
                var jsonClip = clip.GetRtf();
                var htmlClip = clip.GetHtml();

                // Without an RTF part, the snippet becomes a legacy insert-text action that holds
                // only the plain text.
                if (jsonClip == null)
                {
                    
                    // The new macro is offered the main macros view model's groups and current
                    // group, and its ApplyingChanges event saves through that view model.
                    var mvm = new MacroViewModel(null, currentmainMacrosVM.Groups.ToList(), currentmainMacrosVM.CurrentGroup, 
                        _settingsMonitor, _recordingControl, _btnExecutor, _unifiedHidHandler, _mouseCapture);
                 
                    mvm.Actions.Add(new TextSnippetViewModel(new ApplicationInterfaceLib.Core.Macros.ActionInsertText_Legacy { Text = textClip }));
                    mvm.ApplyingChanges += currentmainMacrosVM.SaveMacroUsing;
                    var cpage = _pageFactory.Create<MacroView>();
                    cpage.Closing += currentmainMacrosVM.Dispose;
                    cpage.BindingContext = mvm; ;
                    cpage.Show();
                    return;
                }
                // With an RTF part, the action stores both the RTF and the plain text and has its
                // format set to Rtf.
                var currentvm = new MacroViewModel(null, currentmainMacrosVM.Groups.ToList(), currentmainMacrosVM.CurrentGroup, 
                    _settingsMonitor, _recordingControl, _btnExecutor, _unifiedHidHandler, _mouseCapture);
                
                currentvm.Actions.Add(new TextSnippetViewModel(new ApplicationInterfaceLib.Core.Macros.ActionText
                {
                    Format = ApplicationInterfaceLib.Core.Macros.ActionText.FormatType.Rtf,
                    RtfText = jsonClip,
                    PlainText = textClip
                    
                }));
              
                currentvm.ApplyingChanges += currentmainMacrosVM.SaveMacroUsing;
                var currentpage = _pageFactory.Create<MacroView>();
                // Closing disposes the main macros view model, so its lifetime ends with this
                // page.
                currentpage.Closing += currentmainMacrosVM.Dispose;
                currentpage.BindingContext = currentvm; ;
                currentpage.Show();
            }
        }
    }
}
