/*
 * Opens the excluded-word editor as a modal window through the window manager and closes it again,
 * both on the view model's close request and on a spoken command. The window identifier lives in a
 * static field, so Show first closes whatever window that field points to before opening a new
 * one. Voice commands are built on demand from the current view model.
 */
using System.Collections.Generic;
using System.Linq;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel.Dictionary;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.Dictionary
{
    public partial class ExcludedWordView : ContentPage, IVoiceActivated
    {
        /// <summary>
        /// Window manager that opens, checks and closes the modal window for this view.
        /// </summary>
        IWindowManager _windowManager = null;

        /// <summary>
        /// Static, so every instance shares one identifier and Close on any instance acts on the
        /// most recently opened window.
        /// </summary>
        static string _identifier;

        public ExcludedWordView(IWindowManager windowManager)
        {
            _windowManager = windowManager;
            InitializeComponent();
        }

        /// <summary>
        /// Yields null when BindingContext is not an ExcludedWordViewModel, so the binding context
        /// must be set before Show or VoiceCommands are used.
        /// </summary>
        public ExcludedWordViewModel ViewModel => BindingContext as ExcludedWordViewModel;

        public void Show(string parentIdentifier)
        {
            Close();
            // When the view model raises CloseWindow, the lambda closes the window this view
            // opened.
            ViewModel.CloseWindow += (sender, e) => { Close(); };
            _identifier = _windowManager.OpenModal(this, new WindowFrame { Width = WidthRequest, Height = HeightRequest }, parentIdentifier, null, null);
        }

        public void Close()
        {
            if (_identifier != null && _windowManager.IsWindowAlive(_identifier))
            {
                _windowManager.CloseWindow(_identifier);
            }
        }

        /// <summary>
        /// The delegate is evaluated each time it is called, so the field manager sees the view's
        /// current IsVisible and IsEnabled rather than their values at creation.
        /// </summary>
        public FieldManagerGeneric GetFieldManagerGeneric(ApplicationControl.Core.Recording.IRecordingControl recordingControl, DictationResultManager dictationResultManager)
        {
            return new FieldManagerGeneric(recordingControl, dictationResultManager, () => IsVisible && IsEnabled);
        }

        public List<FieldCommand> VoiceCommands
        {
            get
            {
                // Captures the view model once, so the spoken commands keep using this instance
                // even if BindingContext changes later.
                ExcludedWordViewModel vm = ViewModel;
                return new FieldCommand[]
                {
                    new FieldCommand("(save | safe | ok)", o => { vm.SaveCommand.Execute(null); }),
                    new FieldCommand("(cancel | close window)", o => { Close(); }),
                }.ToList();
            }
        }
    }
}
