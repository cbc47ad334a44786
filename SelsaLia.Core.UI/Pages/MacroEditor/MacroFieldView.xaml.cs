/*
 * Macro editor view that offers a single spoken command, adding a restriction. It also builds a
 * field manager tied to the view's own visibility and enabled state.
 */
using System.Collections.Generic;
using System.Linq;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.ViewModel.MacroEditor;
using ApplicationControl.Core.Recording;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.MacroEditor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MacroFieldView : ContentView, IVoiceActivated
    {
        public MacroFieldView()
        {
            InitializeComponent();
        }

        public MacroFieldViewModel ViewModel => BindingContext as MacroFieldViewModel;

        public FieldManagerGeneric GetFieldManagerGeneric(IRecordingControl recordingControl, DictationResultManager dictationResultManager)
        {
            // The predicate reads IsVisible and IsEnabled each time it is invoked, not once when
            // the manager is built.
            return new FieldManagerGeneric(recordingControl, dictationResultManager, () => IsVisible && IsEnabled);
        }

        #region Voice Commands

        public List<FieldCommand> VoiceCommands
        {
            get
            {
                // A new list with new command objects is built on every read, and ViewModel is
                // looked up only when the phrase is spoken.
                return new FieldCommand[]
                {
                    new FieldCommand("add [a] restriction", o => ViewModel.AddRestrictionsCommand.Execute(null))
                }.ToList();
            }
        }

        #endregion
    }
}
