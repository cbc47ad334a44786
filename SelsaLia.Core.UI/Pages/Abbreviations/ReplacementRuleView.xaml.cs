/*
 * Shows the editor for one replacement rule as a modal window attached to a parent window. It
 * exposes voice commands to focus its two text boxes, save or close. Show first closes any window
 * already tracked, then opens a new one sized from the page's requested width and height, and
 * stores its identifier for later closing.
 */
using System.Collections.Generic;
using System.Linq;
using ApplicationControl.Core.Recording;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel.Abbreviations;
using SelsaLia.Contracts.UI;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Pages.Abbreviations
{
    /// <summary>
    ///     Interaction logic for ReplacementRuleView.xaml
    /// </summary>
    public partial class ReplacementRuleView : ContentPage, IVoiceActivated
    {
        private IWindowManager _windowManager;
        /// <summary>
        /// Static, so all instances track one window, and opening a second editor closes the first.
        /// </summary>
        private static string _identifier;

        public ReplacementRuleView(IWindowManager windowManager)
        {
            _windowManager = windowManager;
            InitializeComponent();
        }

        public ReplacementRuleViewModel ViewModel => BindingContext as ReplacementRuleViewModel;

        public FieldManagerGeneric GetFieldManagerGeneric(IRecordingControl recordingControl,
            DictationResultManager dictationResultManager)
        {
            return new FieldManagerGeneric(recordingControl, dictationResultManager, () => IsVisible && IsEnabled);
        }

        public List<FieldCommand> VoiceCommands
        {
            get
            {
                var vm = ViewModel;
                return new List<FieldCommand>
                {
                    new FieldCommand("edit (outcome | replacement)", o => ReplacementTextBox.Focus() ),
                    new FieldCommand("edit (spoken form | original)", o => OriginalTextBox.Focus()),
                    new FieldCommand("(save | safe | ok)", o => vm.SaveCommand.Execute(null)),
                    new FieldCommand("(cancel | close window)", o => Close()),
                }.ToList();
            }
        }

        public void Show(string parentIdentifier)
        {
            Close();

            // A new close handler is attached on each Show and never removed, so repeated shows
            // add further handlers to the same view model.
            ViewModel.CloseWindow += (sender, args) =>
            {
                Close();
            };

            _identifier = _windowManager.OpenModal(this,
                new WindowFrame { Width = WidthRequest, Height = HeightRequest }, parentIdentifier);
        }

        /// <summary>
        /// Does nothing when no window was opened or it is no longer alive.
        /// </summary>
        public void Close()
        {
            if (_identifier != null && _windowManager.IsWindowAlive(_identifier))
                _windowManager.CloseWindow(_identifier);
        }

        private void OriginalTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
