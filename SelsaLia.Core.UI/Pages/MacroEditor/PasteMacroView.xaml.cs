/*
 * Small paste-macro dialog opened as a child modal window, with spoken commands to save, open the
 * full editor or close. Its identifier is static, so showing it again closes any live copy before
 * a new one opens. Close checks that the window is still alive and always returns true, even when
 * nothing was open.
 */
using System.Collections.Generic;
using System.Linq;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel.MacroEditor;
using ApplicationControl.Core.Recording;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.MacroEditor
{
    public partial class PasteMacroView : ContentPage, IClosablePage, IVoiceActivated
    {
        private static string _identifier;

        private IWindowManager _windowManager;

        public PasteMacroView(IWindowManager windowManager)
        {
            InitializeComponent();

            _windowManager = windowManager;
        }

        public PasteMacroViewModel ViewModel => BindingContext as PasteMacroViewModel;

        /// <summary>
        ///     Called when [appearing].
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        public void Show(string parentIdentifier = null)
        {
            // Unlike a refocus, an existing window is closed and replaced, so any state in that
            // window goes with it.
            if (_identifier != null && _windowManager.IsWindowAlive(_identifier))
                _windowManager.CloseWindow(_identifier);

            if (parentIdentifier != null) _windowManager.GetWindowFrame(parentIdentifier);

            // A null parentIdentifier is passed straight to OpenModal.
            _identifier = _windowManager.OpenModal(this,
                new WindowFrame {Width = WidthRequest, Height = HeightRequest}, parentIdentifier);

            // ViewModel must be bound before Show is called; a new CloseWindow handler is attached
            // on each Show.
            ViewModel.CloseWindow += (sender, e) => Close();
        }

        public bool Close()
        {
            if (_identifier != null && _windowManager.IsWindowAlive(_identifier))
                _windowManager.CloseWindow(_identifier);
            return true;
        }

        public FieldManagerGeneric GetFieldManagerGeneric(IRecordingControl recordingControl,
            DictationResultManager dictationResultManager)
        {
            // Commands through this manager are gated on the page being visible and enabled when
            // the predicate is checked.
            return new FieldManagerGeneric(recordingControl, dictationResultManager, () => IsVisible && IsEnabled);
        }

        #region Voice Commands

        public List<FieldCommand> VoiceCommands
        {
            get
            {
                // Captured once per read, so the save and full-editor commands use the view model
                // bound when the list was built.
                var vm = ViewModel;

                return new FieldCommand[]
                {
                    new FieldCommand("[open] full command editor", o => vm.OpenFullEditorCommand.Execute(null)),
                    new FieldCommand("(save | safe | ok | apply)", o => vm.SaveCommand.Execute(null)),
                    new FieldCommand("(cancel | close window)", o => Close())
                }.ToList();
            }
        }

        #endregion
    }
}
