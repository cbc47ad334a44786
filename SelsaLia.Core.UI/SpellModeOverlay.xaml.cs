/*
 * Code-behind for a spell-mode overlay that builds three single-row grids of buttons, for the
 * alphabet, numbers and symbols, from the bound view model's collections. Changing the binding
 * context rewires event handlers, enables voice commands and rebuilds all rows; later property
 * changes rebuild only the matching row. Recognized voice commands "save" and "cancel" run the
 * view model's commands, and each button reports clicks through the view model's
 * SpellButtonClicked.
 */
using System.Linq;
using ApplicationControl.Core;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.ViewModel.Dictionary;
using WelreVan.Common;

namespace SelsaLia.Core.UI
{
    public partial class SpellModeOverlay : Xamarin.Forms.ContentView
    {
        public SpellModeOverlay()
        {
            InitializeComponent();
        }
        
        SpellModeOverlayViewModel _viewModel;

        /// <summary>
        /// The handlers move from the earlier view model to the new one, so each runs once and an
        /// earlier view model no longer drives this view. A null context attaches nothing.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (_viewModel != null)
            {
                _viewModel.CommandRecognized -= ViewModel_CommandRecognized;
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
            _viewModel = ViewModel;
            if (_viewModel == null)
                return;

            _viewModel.CommandRecognized += ViewModel_CommandRecognized;
            ViewModel.VoiceCommandsEnabled = true;

            // Primary Alphabet
            RefreshPrimaryAlphabet();
            RefreshNumbers();
            RefreshSymbols();
            // Subscribing after the three direct refreshes means the first build comes from those
            // calls, not from change events.
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        void ViewModel_CommandRecognized(object sender, EventArgs<string> e)
        {
            // Matching is exact and case-sensitive; any other command text is ignored, and both
            // commands get a null parameter.
            if(e.Value == "save")
                ViewModel.SaveCommand.Execute(null);
            else if (e.Value == "cancel")
                ViewModel.CancelCommand.Execute(null);
        }

        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Property names outside the three collections are ignored, so unrelated changes cause
            // no rebuild.
            if (e.PropertyName == nameof(ViewModel.PrimaryAlphabet))
            {
                RefreshPrimaryAlphabet();
            }
            else if (e.PropertyName == nameof(ViewModel.Numbers))
            {
                RefreshNumbers();
            }
            else if (e.PropertyName == nameof(ViewModel.Symbols))
            {
                RefreshSymbols();
            }
        }

        /// <summary>
        /// The as cast yields null when the binding context is not a SpellModeOverlayViewModel,
        /// which OnBindingContextChanged treats as having no view model.
        /// </summary>
        public SpellModeOverlayViewModel ViewModel => BindingContext as SpellModeOverlayViewModel;

        void RefreshPrimaryAlphabet()
        {
            // Runs the rebuild through UiThreadUtil; the collection must be non-null since ToList
            // is called on it, and ToList copies it first, so the buttons match the items at that
            // moment.
            UiThreadUtil.Invoke(() =>
            {


                var i = 0;

                // Clearing children and columns first keeps a rebuild from stacking onto the old
                // buttons; with 26 letters the row ends with 26 equal star-width columns, button i
                // in column i.
                alphaKeyRow.Children.Clear();
                alphaKeyRow.ColumnDefinitions.Clear();

                ViewModel.PrimaryAlphabet.ToList().ForEach(obj =>
                {
                    SpellModeAlphaNumericButton alphaNumButton = new SpellModeAlphaNumericButton(obj, ViewModel.SpellButtonClicked);

                    Xamarin.Forms.Grid.SetRow(alphaNumButton, 0);
                    alphaKeyRow.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition());
                    Xamarin.Forms.Grid.SetColumn(alphaNumButton, i);
                    alphaKeyRow.Children.Add(alphaNumButton);
                    i++;
                });
            });
        }

        void RefreshNumbers()
        {
            var i = 0;

            numberKeyRow.Children.Clear();
            numberKeyRow.ColumnDefinitions.Clear();

            ViewModel.Numbers.ToList().ForEach(obj =>
            {
                SpellModeAlphaNumericButton alphaNumButton = new SpellModeAlphaNumericButton(obj, ViewModel.SpellButtonClicked);

                Xamarin.Forms.Grid.SetRow(alphaNumButton, 0);
                // Auto width sizes each number column to its button instead of sharing the width
                // equally as the alphabet and symbol rows do.
                numberKeyRow.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition() { Width = Xamarin.Forms.GridLength.Auto });
                Xamarin.Forms.Grid.SetColumn(alphaNumButton, i);
                numberKeyRow.Children.Add(alphaNumButton);
                i++;
            });
        }

        void RefreshSymbols()
        {
            var i = 0;

            specialCharacterRow.Children.Clear();
            specialCharacterRow.ColumnDefinitions.Clear();

            ViewModel.Symbols.ToList().ForEach(obj =>
            {
                SpellModeAlphaNumericButton alphaNumButton = new SpellModeAlphaNumericButton(obj, ViewModel.SpellButtonClicked);

                Xamarin.Forms.Grid.SetRow(alphaNumButton, 0);
                specialCharacterRow.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition());
                Xamarin.Forms.Grid.SetColumn(alphaNumButton, i);
                specialCharacterRow.Children.Add(alphaNumButton);
                i++;
            });
        }
    }
}
