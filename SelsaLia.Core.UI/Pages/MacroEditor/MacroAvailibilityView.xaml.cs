/*
 * Modal page for editing macro availability that can also be driven by voice. Show opens it
 * through the window manager after closing any earlier window still tracked by the static
 * identifier. Close, the view model's ClosePageTriggered event and the spoken cancel command all
 * shut it the same way. The voice commands map spoken phrases to focusing the hint box, running
 * the view model's save command, or closing the window.
 */
using System.Collections.Generic;
using System.Linq;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel.MacroEditor.Actions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.DictationTarget;
using ApplicationControl.Core.Recording;

namespace SelsaLia.Core.UI.Pages.MacroEditor
{
    public partial class MacroAvailibilityView : ContentPage, IVoiceActivated
    {
        private IWindowManager _windowManager;
        private static string _identifier;
        public MacroAvailibilityView(IWindowManager windowManager)
        {
            InitializeComponent();
            _windowManager = windowManager;
        }
        public MacroAvailabilityViewModel ViewModel
        {
            get { return this.BindingContext as MacroAvailabilityViewModel; }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing can run more than once, and each run adds another close handler to the
            // view model.
            this.ViewModel.ClosePageTriggered += (sender, e) =>
            {
                this.Close();
            };
        }
        public void Show(string parentIdentifier = null)
        {
            if (_identifier != null && this._windowManager.IsWindowAlive(_identifier))
                this._windowManager.CloseWindow(_identifier);

            if (parentIdentifier != null)
            {
                this._windowManager.GetWindowFrame(parentIdentifier);
            }
            _identifier = _windowManager.OpenModal(this, new WindowFrame { Width = this.WidthRequest, Height = this.HeightRequest }, parentIdentifier);
        }
        internal void Close()
        {
            if (_identifier != null && this._windowManager.IsWindowAlive(_identifier))
                this._windowManager.CloseWindow(_identifier);
        }

        public FieldManagerGeneric GetFieldManagerGeneric(IRecordingControl recordingControl, DictationResultManager dictationResultManager)
        {
            // The field manager treats the page as active only while it is both visible and
            // enabled, checked afresh each time the lambda runs.
            return new FieldManagerGeneric(recordingControl, dictationResultManager, () => this.IsVisible && this.IsEnabled);
        }

        public List<FieldCommand> VoiceCommands
        {
            get
            {
                var vm = this.ViewModel;
                // The view model is captured once when the list is built, so a later binding
                // context change does not reach commands already handed out.
                return new FieldCommand[]
                {
                    new FieldCommand("Edit Hint", o =>
                    {
                        HintTextBox.Focus();
                    }),
                    new FieldCommand("(save | safe | ok | apply)", o =>
                    {
                        vm.SaveCommand.Execute(null);
                    }),
                    new FieldCommand("(cancel | close window)", o =>
                    {
                        this.Close();
                    })
                }.ToList();

            }
        }
    }
}
