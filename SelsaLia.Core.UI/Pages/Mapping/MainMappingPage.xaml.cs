/*
 * Main window for browsing device button mappings, shown as a resizable modal dialog whose
 * position is saved and restored through a repository. Show closes any live earlier window tracked
 * by the static identifier, opens a new one at the stored rectangle or a default one, gives the
 * identifier to the view model, and wires the view model's close, minimize and maximize events to
 * the window manager. Close saves the location before closing. The mappings reload whenever the
 * window becomes key, unless the view model has a child window open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel;
using SelsaLia.Core.UI.ViewModel.Mapping;
using Xamarin.Forms;
using SelsaLia.Core.UI.Repository;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.Mapping
{
    public partial class MainMappingPage : ContentPage, IPositionRestorable, IVoiceActivated, IClosablePage
    {
        private readonly IWindowManager _windowManager;
        private readonly WindowPositionRepository windowPositionRepository;
        /// <summary>
        /// Static, so every instance shares one identifier, and Show on any instance closes a
        /// window that another instance opened.
        /// </summary>
        private static string windowIdentifier;

        private MainMappingViewModel ViewModel { get => BindingContext as MainMappingViewModel; }

        public bool WindowLocationSharable => true;

        public string WindowPrefix => "DeviceButtonMapping";

        public bool ShouldRestoreLocation => true;

        public bool ShouldPersistLocation => true;

        public List<FieldCommand> VoiceCommands
        {
            get
            {
                var vm = ViewModel;
                return new FieldCommand[]
                {
                    new FieldCommand("search", o =>
                        {
                            txtSearch.Focus();
                        }),
                    new FieldCommand("add [a] [[button] mapping]", o=>
                    {
                        vm.AddMappingCommand.Execute(null);
                    }),
                    new FieldCommand("(cancel | close window)", o =>
                    {
                        this.Close();
                    })
                }.ToList();
            }
        }


        public MainMappingPage(IWindowManager windowManager, WindowPositionRepository windowPositionRepository)
        {
            InitializeComponent();
            _windowManager = windowManager;
            this.windowPositionRepository = windowPositionRepository;

        }

        public bool Close()
        {
            // Saving before closing lets the next Show restore this position from the repository.
            this.windowPositionRepository.PersistLocation(windowIdentifier, this);
            this._windowManager.CloseWindow(windowIdentifier);
            return true;
        }

        public void Show()
        {
            if (!string.IsNullOrEmpty(windowIdentifier) && this._windowManager.IsWindowAlive(windowIdentifier))
                this.Close();

            // With nothing stored, X and Y of -1 and the requested size are used; only a stored
            // Rectangle.Zero makes the window maximize after it opens.
            var rect = this.windowPositionRepository.RetrieveLocation(this) ?? new Rectangle(-1, -1, this.WidthRequest, this.HeightRequest);

            var options = ModalWindowOptions.StandardDialog;
            options.Resizable = true;
            options.OnWindowBecomeKey += OnBecomeKey;

            windowIdentifier = _windowManager.ShowModalWindow(this, new WindowFrame { X = rect.Left, Y = rect.Top, Width = rect.Width, Height = rect.Height }, options);
            // The static identifier is replaced on every Show, so the view model is updated each
            // time as well.
            ViewModel.WindowIdentifier = windowIdentifier;

            if (rect == Rectangle.Zero)
            {
                this.Maximize();
            }

            // The close and minimize handlers are added on every Show, so a view model that is reused
            // across calls collects one of each per call.
            this.ViewModel.OnClose += () =>
            {
                this.Close();
            };

            this.ViewModel.MinimizeWindow += (sender, e) =>
            {
                this._windowManager.MinimizeWindow(windowIdentifier);
            };

            // Removing before adding keeps exactly one Maximize handler however many times Show
            // runs, unlike the close and minimize handlers above.
            this.ViewModel.MaximizeWindow -= this.Maximize;
            this.ViewModel.MaximizeWindow += this.Maximize;
        }
        public FieldManagerGeneric GetFieldManagerGeneric(ApplicationControl.Core.Recording.IRecordingControl recordingControl, DictationResultManager dictationResultManager)
        {
            return new FieldManagerGeneric(recordingControl, dictationResultManager, () => this.IsVisible && this.IsEnabled);
        }
        void OnBecomeKey(object sender, EventArgs args)
        {
            if (ViewModel == null || ViewModel.ChildWindow != null)
                return;
            ViewModel.RefreshMappings();
        }
        private void Maximize()
        {
            this._windowManager.MaximizeWindow(this, windowIdentifier);
            // IsMaximized is flipped on each call rather than set, so starting from false it reads
            // true after one call and false after two.
            ViewModel.IsMaximized = !ViewModel.IsMaximized;
        }

    }
}
