/*
 * Page that binds to itself, exposing localized mouse-position instructions plus coordinate and
 * window-title text. RelativeX, RelativeY and WindowTitle raise change notifications when set, so
 * bound controls update. OverlaySize, ActualX and ActualY are plain auto-properties whose changes
 * bindings will not see.
 */
using System.ComponentModel;
using System.Drawing;
using ResourceManagement;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.MacroEditor
{
    public partial class CoordinatesWindowPage : ContentPage, INotifyPropertyChanged
    {
        string _relativeX, _relativeY, _windowTitle;

        public CoordinatesWindowPage()
        {
            this.InitializeComponent();
            // Binding the page to itself lets the XAML bind straight to the properties below.
            this.BindingContext = this;
        }

        public string MousePositionInstructionsText => Localization.Get("Macros.Actions.Mouse.Pos.Instructions");

        public System.Drawing.Size OverlaySize { get; set; }

        public double ActualX { get; set; }

        public string RelativeX
        {
            get { return _relativeX; }
            set { _relativeX = value; OnPropertyChanged(nameof(RelativeX)); }
        }

        public double ActualY { get; set; }

        public string RelativeY
        {
            get { return _relativeY; }
            set { _relativeY = value; OnPropertyChanged(nameof(RelativeY)); }
        }
        public string WindowTitle
        {
            get { return _windowTitle; }
            set { _windowTitle = value; OnPropertyChanged(nameof(WindowTitle)); }
        }
    }
}
