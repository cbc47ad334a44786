/*
 * Builds help-site URLs that carry a UI language, an optional context id with a page anchor, and
 * time-based credentials, then opens them through the Xamarin.Essentials launcher. Initialize must
 * run before any ShowHelp call, because it creates the credentials generator that every URL build
 * uses and reads whether help is enabled. The public ShowHelp overloads turn a topic, or nothing,
 * into a URL, and the private ShowHelp checks Enabled before opening. The URL is built, and fresh
 * credentials generated, before that check, so a disabled provider still computes them and only
 * skips opening.
 */
using SelsaLia.Core.UI;
using log4net;
using System;
using System.Linq;
using System.Reflection;
using Xamarin.Essentials;

namespace SelsaLia.Core
{
    public static class HelpProvider
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public const string HelpUrl = "https://docs.example/download/secured/help/library";
        public const string DefaultLanguage = "en";

        /// <summary>
        /// Set by Initialize from the FeatureOnlineHelp app setting; its public setter lets other
        /// code turn help off or on later, and the private ShowHelp reads it on each call.
        /// </summary>
        public static bool Enabled { get; set; }

        private static IHelpCredentialsGenerator _helpCredentialsGenerator;

        public static void Initialize()
        {
            Enabled = DesktopDictation.Config.AppSettings.Get(DesktopDictation.Config.SettingKeys.FeatureOnlineHelp, true);
            _helpCredentialsGenerator = new HelpCredentialsGenerator();
        }

        public static void ShowHelp(HelpTopicIds topic)
        {
            ShowHelp(GetHelpUrl(topic));
        }
        
        public static void ShowHelp()
        {
            // Passing null as the context id selects the index page, where no topic or anchor is
            // added.
            ShowHelp(BuildHelpUrl(null));
        }

        private static string BuildHelpUrl(string contextId, string jump = "")
        {
            // Normalizes the anchor: "calibration" becomes "#calibration", "#x" stays as is, and
            // null or empty leaves no fragment.
            if (!string.IsNullOrEmpty(jump) && jump.First() != '#')
            {
                jump = "#" + jump;
            }
            string language = GetLanguage();
            string credentials = GetCredentials();
            // String.Format replaces a {0} in HelpUrl with the language; when HelpUrl has no
            // placeholder, baseUrl is HelpUrl unchanged.
            string baseUrl = string.Format(HelpUrl, language);

            // Example: ErrorCorrectionMac with language "en" yields
            // baseUrl/en/index-en.html?contextId=1215633&k=<timestamp>&p=<hash>#in-line-correction.
            // The null branch drops the jump, so the index page never gets an anchor.
            if (contextId is object)
            {
                return $"{baseUrl}/{language}/index-{language}.html?contextId={contextId}&{credentials}{jump}";
            }
            else
            {
                // For pages which have no topic, we should go to the index.html page which is a different page.
                // From index.html, they can browse the index.
                return $"{baseUrl}/index.html?lang={language}&{credentials}";
            }
        }

        private static string GetLanguage()
        {
            // Falls back to "en" when the localization gives null or an empty string for
            // HelpSite.Language.
            string language = ResourceManagement.Localization.Get("HelpSite.Language");
            if (string.IsNullOrEmpty(language))
                language = DefaultLanguage;

            return language;
        }

        private static string GetCredentials()
        {
            (string username, string password) = _helpCredentialsGenerator.GenerateKeyPassword();
            // The key is a digit timestamp and the password uppercase hex, so both go into the
            // query without escaping.
            string credentials = $"k={username}&p={password}";
            password = null;
            return credentials;
        }

        private static string GetHelpUrl(HelpTopicIds topic)
        {
            string cId = GetContextId(topic);
            string topicJump = GetTopicJump(topic);
            return BuildHelpUrl(cId, topicJump);
        }

        private static string GetContextId(HelpTopicIds topicId)
        {
            // Several topics share one id, such as the three GettingStarted Mac, MacWindowed and
            // Windows variants, and AlwaysListeningMac with AlwaysListeningMacWindowed; any topic
            // not listed gets null, which makes BuildHelpUrl open the index page instead of a
            // topic page.
            switch (topicId)
            {
                case HelpTopicIds.ImportDocument:
                    return "1266157";
                case HelpTopicIds.ConfigureWindows:
                    return "1200935";
                case HelpTopicIds.ConfigureMac:
                    return "1266156";
                case HelpTopicIds.GettingStarted:
                    return "1266155";
                case HelpTopicIds.GettingStartedMac:
                case HelpTopicIds.GettingStartedMacWindowed:
                case HelpTopicIds.GettingStartedWindows:
                    return "1254191";
                case HelpTopicIds.SignIn:
                    return "1266749";
                case HelpTopicIds.PasswordManagementDialog:
                    return "1265841";
                case HelpTopicIds.ErrorCorrectionMac:
                case HelpTopicIds.ErrorCorrectionWin:
                case HelpTopicIds.ErrorCorrectionWinOverlay:
                    return "1215633";
                case HelpTopicIds.AlwaysListeningMac:
                    return "1215653";
                case HelpTopicIds.AlwaysListeningWin:
                    return "1215643";
                case HelpTopicIds.AlwaysListeningMacWindowed:
                    return "1215653";
                case HelpTopicIds.Confirmation:
                    return "1216061";
                case HelpTopicIds.ConfirmationWindowed:
                    return "1216049";
                case HelpTopicIds.DictationModeWindowWin:
                case HelpTopicIds.DictationModeMac:
                case HelpTopicIds.DictationModeWindowMac:
                    return "1215592";
                case HelpTopicIds.DictionaryManagement:
                    return "1215901";
                case HelpTopicIds.ExportReport:
                    return "1215906";
                case HelpTopicIds.Glossary:
                    return "1215909";
                case HelpTopicIds.GlossaryAdd:
                case HelpTopicIds.GlossaryEdit:
                    return "1215774";
                case HelpTopicIds.GlossaryForm:
                    return "1215774A";
                case HelpTopicIds.GlossaryMapping:
                    return "1215774B";
                case HelpTopicIds.Help:
                    return "1215724";
                case HelpTopicIds.GlossaryReports:
                    return "1215757";
                case HelpTopicIds.HistoryClear:
                    return "1215678";
                case HelpTopicIds.History:
                    return "1215684";
                case HelpTopicIds.Macro:
                    return "1215695";
                case HelpTopicIds.MacroEditor:
                    return "1215693";
                case HelpTopicIds.Options:
                    return "1215948";
                case HelpTopicIds.ErrorNotificationLog:
                    return "1215934";
                case HelpTopicIds.ErrorNotification:
                    return "1215943";
                case HelpTopicIds.ErrorNavigation:
                    return "1215656";
                case HelpTopicIds.PasswordManagement:
                    return "1215914";
                case HelpTopicIds.ProductUpdate:
                    return "1215917";
                case HelpTopicIds.Proofing:
                    return "1215923";
                case HelpTopicIds.TermsAndConditionsDialog:
                    return "1215968";
                case HelpTopicIds.UserFeedback:
                    return "1215972A";
                case HelpTopicIds.WindowMode:
                    return "1215992";
                case HelpTopicIds.HomePath:
                    return "1215988";
                case HelpTopicIds.CloudProfileItem:
                    return "1215988A";
                case HelpTopicIds.ManageProfilesWindows:
                    return "1215981";
                case HelpTopicIds.ManageProfilesMac96:
                    return "1215981A";
                case HelpTopicIds.ManageProfilesMac97:
                    return "1215981B";
                default:
                    return null;
            }
        }

        private static string GetTopicJump(HelpTopicIds topicId)
        {
            // Only four topics have an anchor; every other topic gets an empty string, so no
            // fragment is added. ErrorCorrectionWinOverlay shares ErrorCorrectionWin's context id
            // but gets no anchor.
            switch (topicId)
            {
                case HelpTopicIds.ErrorCorrectionWin:
                    return "error-correction-window";
                case HelpTopicIds.ErrorCorrectionMac:
                    return "in-line-correction";
                case HelpTopicIds.DictationModeWindowMac:
                    return "calibration";
                case HelpTopicIds.DictationModeMac:
                    return "linking-with-the-mobile-microphone";
                default:
                    return string.Empty;
            }
        }

        private static void ShowHelp(string url)
        {
            // Logs and returns without opening anything when help is disabled.
            if (Enabled == false)
            {
                _log.Info("help has been disabled, not opening help");
                return;
            }

            OpenUrl(url);
        }

        /// <summary>
        /// Declared async void, so callers return at once and do not wait for the browser; any
        /// exception from Uri construction or the launcher is caught and logged here because
        /// nothing above can observe it.
        /// </summary>
        private async static void OpenUrl(string url)
        {
            // Only the part before '?' is logged, keeping the credentials query out of the log; a
            // null url gives a null safeUrl, and new Uri then throws inside the try, which is
            // logged.
            string safeUrl = url?.Split('?')[0];
            try
            {
                _log.Info($"opening '{safeUrl}'");
                await Launcher.OpenAsync(new Uri(url));
            }
            catch (Exception x)
            {
                _log.Error($"failed to open '{safeUrl}'", x);
            }
        }
    }
}
