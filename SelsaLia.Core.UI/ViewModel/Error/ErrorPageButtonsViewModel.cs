using System;
using System.Windows.Input;
using ApplicationControl.Core.NotificationDisplay;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.Error
{
    /// <summary>
    /// The button row of the error page: the buttons shown follow the requested MessageBoxButton
    /// set, and each reports its DialogResult through OnResult. Override texts replace the
    /// button captions in the order the buttons appear (OK or Yes first, then No, then Cancel).
    /// </summary>
    public class ErrorPageButtonsViewModel : BaseViewModel
    {
        public event Action<DialogResult> OnResult;

        /// <summary>
        /// Each read builds a new Command. With no OnResult subscriber, a press does nothing.
        /// </summary>
        public ICommand Ok => new Command(() => OnResult?.Invoke(DialogResult.OK));
        public ICommand Cancel => new Command(() => OnResult?.Invoke(DialogResult.Cancel));
        public ICommand Yes => new Command(() => OnResult?.Invoke(DialogResult.Yes));
        public ICommand No => new Command(() => OnResult?.Invoke(DialogResult.No));

        public bool OkButtonVisible { get; }
        public bool CancelButtonVisible { get; }
        public bool YesButtonVisible { get; }
        public bool NoButtonVisible { get; }

        public string OkButtonText { get; }
        public string CancelButtonText { get; }
        public string YesButtonText { get; }
        public string NoButtonText { get; }

        public ErrorPageButtonsViewModel(MessageBoxButton buttons, string[] overrideButtonTexts)
        {
            OkButtonVisible = buttons == MessageBoxButton.OK || buttons == MessageBoxButton.OKCancel;
            YesButtonVisible = buttons == MessageBoxButton.YesNo || buttons == MessageBoxButton.YesNoCancel;
            NoButtonVisible = YesButtonVisible;
            CancelButtonVisible = buttons == MessageBoxButton.OKCancel || buttons == MessageBoxButton.YesNoCancel;

            // Override slots are used only by visible buttons, in order. With YesNoCancel and {
            // "Save", "Discard", "Back" }, Yes shows Save, No shows Discard and Cancel shows Back;
            // OK gets -1 and its localized text.
            var index = 0;
            OkButtonText = Text(overrideButtonTexts, OkButtonVisible ? index++ : -1, "Common.Ok");
            YesButtonText = Text(overrideButtonTexts, YesButtonVisible ? index++ : -1, "Common.Yes");
            NoButtonText = Text(overrideButtonTexts, NoButtonVisible ? index++ : -1, "Common.No");
            // Cancel is always last, so its index is not advanced.
            CancelButtonText = Text(overrideButtonTexts, CancelButtonVisible ? index : -1, "Common.Cancel");
        }

        private static string Text(string[] overrideButtonTexts, int index, string key)
        {
            // A null array, a missing slot or an empty entry falls back to the localized key.
            return overrideButtonTexts != null && index >= 0 && index < overrideButtonTexts.Length && !string.IsNullOrEmpty(overrideButtonTexts[index])
                ? overrideButtonTexts[index]
                : Localization.Get(key);
        }
    }
}
