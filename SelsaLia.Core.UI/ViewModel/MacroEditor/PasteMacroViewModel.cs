using System;
using System.Windows.Input;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.Pages.MacroEditor;
using SelsaLia.Core.UI.ViewModel.MacroEditor.Actions;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor
{
    /// <summary>
    /// Saves a piece of text as a command that types it: a name and the text, stored into the
    /// command manager's current group, or opened in the full command editor for more steps.
    /// </summary>
    public class PasteMacroViewModel : BaseViewModel
    {
        private readonly MainMacrosViewModel _macros;
        private readonly IPageFactory _pageFactory;
        private string _name;
        private string _text;

        public PasteMacroViewModel(MainMacrosViewModel macros, IPageFactory pageFactory)
        {
            _macros = macros;
            _pageFactory = pageFactory;
        }

        public event EventHandler CloseWindow;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                NotifyPropertyChanged(nameof(Name));
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                NotifyPropertyChanged(nameof(Text));
            }
        }

        /// <summary>
        /// Validates and stores the command as the full editor would; the window stays open when
        /// that fails.
        /// </summary>
        public ICommand SaveCommand => new Command(() =>
        {
            var editor = CreateEditor();
            editor.ApplyCommand.Execute(null);
            if (!editor.IsDirty)
            {
                CloseWindow?.Invoke(this, EventArgs.Empty);
            }
        });

        public ICommand OpenFullEditorCommand => new Command(() =>
        {
            var page = _pageFactory.Create<MacroView>();
            page.BindingContext = CreateEditor();
            CloseWindow?.Invoke(this, EventArgs.Empty);
            page.Show(null);
        });

        public ICommand CancelCommand => new Command(() => CloseWindow?.Invoke(this, EventArgs.Empty));

        private MacroViewModel CreateEditor()
        {
            var editor = _macros.CreateMacroEditor(Name, null);
            editor.Actions.Add(new TextSnippetViewModel { Text = Text });
            return editor;
        }
    }
}
