/*
 * Shows a grammar-editing page as a modal window through the window manager and closes it when its
 * view model raises CloseWindow. The window identifier lives in a static field, so all instances
 * share one tracked window: Show first closes it if it is still alive before opening a new one,
 * and Close acts only while it is alive.
 */
using SelsaLia.Contracts.UI;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel.MacroEditor;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.MacroEditor
{
    public partial class EditGrammarView : ContentPage 
    {
        private static string _identifier;
        private IWindowManager _windowManager;
        public EditGrammarView(IWindowManager windowManager)
        {
            InitializeComponent();
            _windowManager = windowManager;

        }
        public EditGrammarViewModel ViewModel
        {
            get { return this.BindingContext as EditGrammarViewModel; }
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

            // Each call to Show adds another handler to the same view model; repeated Close calls
            // do nothing once the window is gone.
            this.ViewModel.CloseWindow += (sender, e) =>
            {
                this.Close();
            };
        }
        internal void Close()
        {
            if (_identifier != null && this._windowManager.IsWindowAlive(_identifier))
                this._windowManager.CloseWindow(_identifier);
        }
    }
}
