/*
 * Shows the spell mode window. It fills three grid rows with buttons built from the view model's
 * alphabet, numbers and symbols, and rebuilds a row whenever the matching property changes. Show
 * opens the modal window on the UI thread: gaining focus forces recording to the Spellmode group,
 * and losing focus or a close request from the view model goes through Handle_Close. Handle_Close
 * either gives focus back to the window after a mic click or closes it and lifts the recording
 * restriction. The recognized commands "save" and "cancel" are mapped to view model commands when
 * the binding context changes.
 */
using ApplicationControl.Core;
using ApplicationControl.Core.Recording;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SpellModePage : ContentPage, IDisposable
	{
        private readonly IWindowManager _windowManager;
        private readonly IRecordingControl _recordingControl;

        private bool _disposed = false;
        /// <summary>
        /// Assigned inside the UI-thread callback in Show, so it stays null until the window has
        /// actually been opened.
        /// </summary>
        private String spellModeWindowId;
        public SpellModePageViewModel ViewModel => BindingContext as SpellModePageViewModel;

        public event EventHandler Closed;

        public SpellModePage (IWindowManager windowManager, IRecordingControl recordingControl)
		{
            _windowManager = windowManager;
            _recordingControl = recordingControl;
            InitializeComponent();
        }

        /// <summary>
        /// Each row is built once from current values; its handler then rebuilds it only when the
        /// property with that name changes. Handlers are added on every call to Show.
        /// </summary>
        public void Show(WindowFrame frame = null)
        {
            // unfortunately no way to collapse in xaml
            RefreshPrimaryAlphabet();
            ViewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(ViewModel.PrimaryAlphabet))
                {
                    RefreshPrimaryAlphabet();
                }
            };

            RefreshNumbers();
            ViewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(ViewModel.Numbers))
                {
                    RefreshNumbers();
                }
            };

            RefreshSymbols();
            ViewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(ViewModel.Symbols))
                {
                    RefreshSymbols();
                }
            };

            // Show page
            var options = ModalWindowOptions.StandardDialog;

            // The window opens asynchronously on the UI thread. Without a frame it uses the
            // requested width and height.
            UiThreadUtil.BeginInvoke(() =>
            {
                options.OnKeyWindowForfeit += Handle_Close;
                options.OnWindowBecomeKey += OnFocus;

                spellModeWindowId = _windowManager.ShowModalWindow(this, frame ?? new WindowFrame { Width = WidthRequest, Height = HeightRequest }, options);

                // A close request from the view model takes the same path as losing key focus.
                ViewModel.OnClosePage += Handle_Close;
            });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The null check allows disposal when no view model is bound.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                ViewModel?.Dispose();

                _disposed = true;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Expects a SpellModePageViewModel as the binding context. Recognized values other than
        /// "save" and "cancel" are ignored.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ViewModel.CommandRecognized += (sender, e) =>
            {
                if (e.Value == "save")
                {
                    ViewModel.Save.Execute(null);
                }
                else if (e.Value == "cancel")
                {
                    ViewModel.ClosePage.Execute(null);
                }
            };
            ViewModel.VoiceCommandsEnabled = true;
        }

        /// <summary>
        /// Runs on a background task. Closed is raised with the original sender even when the
        /// window stays open. After a 400 ms wait, the static MicIsClicked flag is read: if it is
        /// set, it is cleared and the window gets focus again on the UI thread; otherwise the
        /// window closes and the Spellmode recording restriction is removed.
        /// </summary>
        private void Handle_Close(object sender, EventArgs e)
        {
            Task.Run(() =>
            {
                Closed?.Invoke(sender, e);
                System.Threading.Thread.Sleep(400);
                if (SelsaLia_Core_UIPage.MicIsClicked)
                {
                    SelsaLia_Core_UIPage.MicIsClicked = false;
                    UiThreadUtil.BeginInvokeIfRequired(() =>
                    {
                        _windowManager.MakeWindowFrontAndKey(spellModeWindowId);
                    });
                }
                else
                {
                    _windowManager.CloseWindow(spellModeWindowId);
                    _recordingControl.ClearRecordingGroupRestriction(RecordingGroup.Spellmode);
                }
            });
        }

        /// <summary>
        /// While this window has focus, recording is limited to the Spellmode group; Handle_Close
        /// lifts this when it closes the window.
        /// </summary>
        private void OnFocus(object sender, EventArgs e)
        {
            _recordingControl.ForceRecordingGroupTo(RecordingGroup.Spellmode);
        }

        /// <summary>
        /// Runs on the UI thread. Existing buttons and columns are cleared, then each item gets its
        /// own column in order; for example, 26 letters fill columns 0 to 25. ToList takes a
        /// snapshot of the collection before the loop.
        /// </summary>
        private void RefreshPrimaryAlphabet()
        {
            UiThreadUtil.Invoke(() =>
            {
                int startCol = 0;
                alphaKeyRow.Children.Clear();
                alphaKeyRow.ColumnDefinitions.Clear();

                this.ViewModel.PrimaryAlphabet.ToList().ForEach(obj =>
                {
                    var control = new SpellModeAlphaNumericButton(obj, ViewModel.SpellButtonClicked);

                    Grid.SetRow(control, 0);
                    alphaKeyRow.ColumnDefinitions.Add(new ColumnDefinition());
                    Grid.SetColumn(control, startCol);
                    alphaKeyRow.Children.Add(control);

                    startCol++;
                });
            }
            );
        }

        private void RefreshNumbers()
        {
            int startCol = 0;
            numberKeyRow.Children.Clear();
            numberKeyRow.ColumnDefinitions.Clear();

            this.ViewModel.Numbers.ToList().ForEach(obj =>
            {
                var control = new SpellModeAlphaNumericButton(obj, ViewModel.SpellButtonClicked);

                Grid.SetRow(control, 0);
                // Number columns size to their content, while the letter and symbol rows use
                // default columns.
                numberKeyRow.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                Grid.SetColumn(control, startCol);
                numberKeyRow.Children.Add(control);

                startCol++;
            });
        }

        /// <summary>
        /// Same rebuild as the numbers row, but its columns use the default width.
        /// </summary>
        private void RefreshSymbols()
        {
            int startCol = 0;
            specialCharacterRow.Children.Clear();
            specialCharacterRow.ColumnDefinitions.Clear();

            this.ViewModel.Symbols.ToList().ForEach(obj =>
            {
                var control = new SpellModeAlphaNumericButton(obj, ViewModel.SpellButtonClicked);

                Grid.SetRow(control, 0);
                specialCharacterRow.ColumnDefinitions.Add(new ColumnDefinition());
                Grid.SetColumn(control, startCol);
                specialCharacterRow.Children.Add(control);

                startCol++;
            });
        }
    }
}
