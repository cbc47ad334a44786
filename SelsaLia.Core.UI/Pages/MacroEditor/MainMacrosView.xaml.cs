/*
 * Main macro editor window. It opens itself as a resizable, minimizable modal at a remembered
 * position, and opens child windows for command groups and single macros when the view model
 * raises events. Window identifiers are static, so a second Show while the window is alive only
 * brings it forward, and opening a group window first closes the previous one. Open macro editors
 * are tracked so the logout checks can ask whether any has unsaved edits, and ForceClose can close
 * them all. Closing the main window saves its position first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.Macros;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Repository;
using SelsaLia.Core.UI.ViewModel.MacroEditor;
using WelreVan.Common;
using ApplicationControl.Core.NotificationDisplay;
using ApplicationControl.Core.Recording;
using ResourceManagement;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.MacroEditor
{
    public partial class MainMacrosView : ContentPage, IDisposable, IFluencyFormLogoutBlocker, IPositionRestorable, IVoiceActivated
    {
        /// <summary>
        /// Static, so every instance shares one main window identifier; Show on any instance reuses
        /// a live window.
        /// </summary>
        private static string _identifier;
        /// <summary>
        /// Identifier of the current group window; it is closed before another group window opens.
        /// </summary>
        private static string _commandGroupWindowIdentifier;

        /// <summary>
        /// Macro editor pages opened from this window. A page is removed when it raises Closing.
        /// </summary>
        private readonly List<Page> _editMacroWindows = new List<Page>();

        private IWindowManager _windowManager;
        private IPageFactory _pageFactory;
        private readonly WindowPositionRepository windowPositionRepository;
        
        public MainMacrosView(IWindowManager windowManager, IPageFactory pageFactory,
            WindowPositionRepository windowPositionRepository)
        {
            InitializeComponent();

            _windowManager = windowManager;
            _pageFactory = pageFactory;
            this.windowPositionRepository = windowPositionRepository;
        }

        public MainMacrosViewModel ViewModel => BindingContext as MainMacrosViewModel;

        #region IPositionRestorable

        public bool WindowLocationSharable => true;

        public string WindowPrefix => "MainMacrosView";

        public bool ShouldRestoreLocation => true;
        public bool ShouldPersistLocation => true;

        #endregion

        /// <summary>
        ///     Called when [appearing].
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ViewModel comes from BindingContext, so a context must be bound before the page
            // appears or these subscriptions throw.
            ViewModel.ShowCommandGroupWindow += Vm_ShowCommandGroupWindow;
            ViewModel.ShowMacro += Vm_ShowMacro;
        }

        /// <summary>
        ///     Shows this instance.
        /// </summary>
        public void Show()
        {
            // A live window is brought forward instead of being opened twice. A null or dead
            // identifier falls through, and a new window opens.
            if (_identifier != null && _windowManager.IsWindowAlive(_identifier))
            {
                _windowManager.MakeWindowFrontAndKey(_identifier);
                return;
            }

            var options = ModalWindowOptions.StandardDialog;
            options.Resizable = true;
            options.Minimizable = true;

            var maybeLocation = windowPositionRepository.RetrieveLocation(this);
            // With no stored position, X and Y of -1 and the requested size are used; for example,
            // -1, -1, WidthRequest, HeightRequest.
            var location = maybeLocation != null
                ? maybeLocation.GetValueOrDefault()
                : new Rectangle(-1, -1, WidthRequest, HeightRequest);

            // A Rectangle.Zero location skips the clamp and triggers HandleResize after the window
            // opens. Otherwise a stored width of 200 with MinimumWidthRequest 600 opens at 600.
            if (location != Rectangle.Zero)
            {
                if (location.Width < MinimumWidthRequest)
                    location.Width = MinimumWidthRequest;
                if (location.Height < MinimumHeightRequest)
                    location.Height = MinimumHeightRequest;
            }

            // The identifier is kept both in the static field and on the view model, because
            // HandleResize and MinimizeTapped read it from the view model.
            ViewModel.WindowIdentifier = _identifier = _windowManager.ShowModalWindow(this,
                new WindowFrame
                {
                    X = location.Left,
                    Y = location.Top,
                    Width = location.Width,
                    Height = location.Height
                }, options);

            //open fully maximized or as last opened size
            //this needs to be done after ShowModalWindow -- OS dependent seemingly
            if (location == Rectangle.Zero) HandleResize(this, EventArgs.Empty);

            // These handlers are attached on each fresh Show; any earlier subscription is removed first.
            ViewModel.CloseWindow -= ViewModel_CloseWindow;
            ViewModel.CloseWindow += ViewModel_CloseWindow;
            ViewModel.MinimizeWindow -= ViewModel_MinimizeWindow;
            ViewModel.MinimizeWindow += ViewModel_MinimizeWindow;
            ViewModel.ResizeWindow -= HandleResize;
            ViewModel.ResizeWindow += HandleResize;

        }

        private void ViewModel_CloseWindow(object sender, EventArgs e)
        {
            Close();
        }

        private void ViewModel_MinimizeWindow(object sender, EventArgs e)
        {
            _windowManager.MinimizeWindow(_identifier);
        }

        /// <summary>
        /// IsMaximized is inverted on every call rather than read back from the window, so it
        /// tracks the window only by counting calls.
        /// </summary>
        public void HandleResize(object sender, EventArgs e)
        {
            _windowManager.MaximizeWindow(this, ViewModel.WindowIdentifier);
            ViewModel.IsMaximized = !ViewModel.IsMaximized;
        }

        #region Title Bar Events

        public void MinimizeTapped(object sender, EventArgs e)
        {
            _windowManager.MinimizeWindow(ViewModel.WindowIdentifier);
        }

        public void CloseButtonTapped(object sender, EventArgs e)
        {
            // Goes through the identifier overload, so the main window's position is saved before
            // it closes.
            Close(_identifier);
        }

        #endregion

        #region Command Window Events

        private void Vm_ShowCommandGroupWindow(object sender, MacroGroupViewModel commandGroupVm)
        {
            var groupView = new MacroGroupView(commandGroupVm);

            // The handler reads the static group identifier when it fires, not when it is
            // attached.
            commandGroupVm.ClosePageTriggered += (_, e) =>
            {
                Close(_commandGroupWindowIdentifier);
            };

            //close prior group cmd window first
            Close(_commandGroupWindowIdentifier);

            // Opened with the main window's identifier as parent, sized from the group view's
            // requested width and height.
            _commandGroupWindowIdentifier = _windowManager.OpenModal(
                groupView,
                new WindowFrame { Width = groupView.WidthRequest, Height = groupView.HeightRequest },
                _identifier);
        }

        #endregion

        private void Vm_ShowMacro(object sender, MacroViewModel macroVm)
        {
            var page = _pageFactory.Create<MacroView>();
            page.BindingContext = macroVm;

            // The editor is opened with the main window as its parent before the Closing removal
            // is wired up and the page is tracked.
            page.Show(_identifier);

            //tracking isn't perfect, but come close enough
            page.Closing += () => _editMacroWindows.Remove(page);
            _editMacroWindows.Add(page);
        }

        /// <summary>
        /// Does nothing for a null or dead identifier. Position is saved only for the main window's
        /// own identifier, so closing a group window never overwrites it.
        /// </summary>
        public void Close(string identifier)
        {
            if (identifier != null && _windowManager.IsWindowAlive(identifier))
            {
                if (identifier == _identifier) windowPositionRepository.PersistLocation(identifier, this);
                _windowManager.CloseWindow(identifier);
            }
        }

        /// <summary>
        /// Always returns true; callers never see a refused close.
        /// </summary>
        public bool Close()
        {
            Close(_identifier);
            return true;
        }

        public FieldManagerGeneric GetFieldManagerGeneric(IRecordingControl recordingControl,
            DictationResultManager dictationResultManager)
        {
            return new FieldManagerGeneric(recordingControl, dictationResultManager, () => IsVisible && IsEnabled);
        }

        #region IDisposable

        /// <summary>
        /// Only the bound view model is disposed; open child windows are left as they are.
        /// </summary>
        public void Dispose()
        {
            ViewModel?.Dispose();
        }

        #endregion       
        
        #region IFluencyFormLogoutBlocker
        
        /// <summary>
        /// Returns true as soon as one tracked editor bound to a MacroViewModel has IsDirty set.
        /// Pages bound to anything else are ignored.
        /// </summary>
        public bool HasUnsavedChanges()
        {
            //any changes to the open command editors?
            foreach (var page in _editMacroWindows)
            {
                var vm = page.BindingContext as MacroViewModel;
                if (vm != null && vm.IsDirty) return true;
            }

            return false;
        }

        public void ForceClose()
        {          
            //force the close of any command editors w/o checking
            var editWindows = _editMacroWindows.ToList();
            // A snapshot is walked, so removals from _editMacroWindows while pages close cannot
            // disturb the loop.
            for (var i = 0; i <= editWindows.Count - 1; i++)
            {
                // Pages that do not implement IClosablePage are skipped and stay open.
                var page = editWindows[i] as IClosablePage;
                page?.Close();       
            }

            Close();
        }

        private bool AttemptToCloseCommandWindow(Page target)
        {
            var vm = target.BindingContext as MacroViewModel;
            // Returns false only for a dirty, non-inherited macro when the user picks Continue
            // Editing. In every other case the page is asked to close and true is returned.
            if (vm != null && vm.IsDirty && !vm.IsInherited && !ShowCannotCloseMessage(target)) return false;

            var closablePage = target as IClosablePage;
            closablePage?.Close();
            return true;
        }

        private bool ShowCannotCloseMessage(Page target)
        {
            //bring command window to front so the message will have parent, if the identifier is in the manager, if so
            var identifier = _windowManager.GetWindowIdentifier(target);
            // With no registered identifier, the dialog still shows, but the editor is not brought
            // forward first.
            if (identifier != null) _windowManager.MakeWindowFrontAndKey(identifier);

            // The yes and no buttons are relabelled, so Yes reads Close Anyway and No reads
            // Continue Editing.
            var request = new DialogRequest(Localization.Get("Macros.Main.Message.CannotClose"))
            {
                Title = Localization.Get("Common.ErrorDialogTitle"),
                Buttons = MessageBoxButton.YesNo,
                OverrideButtonText = new[] { Localization.Get("Common.CloseAnyway"),
                    Localization.Get("Common.ContinueEditing") }
            };

            var response = Notification.ShowDialog(request);

            // True means the user chose to close anyway.
            return response == DialogResult.Yes;
        }

        #endregion IFluencyFormLogoutBlocker

        #region Voice Commands

        public List<FieldCommand> VoiceCommands
        {
            get
            {
                // ViewModel is captured once per read, so the commands act on that view model even
                // if BindingContext changes later.
                var vm = ViewModel;

                return new FieldCommand[]
                {
                    new FieldCommand("search", o => { txtSearch.Focus(); }),
                    new FieldCommand("(cancel | close window)", o => Close()),
                    new FieldCommand("(add | create) [a] command", o => vm.AddMacroCommand.Execute(null)),
                    new FieldCommand("(add | create) [a] group", o => vm.AddCommandGroup.Execute(null))
                }.ToList();
            }
        }

        #endregion

        public void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
        }
    }
}
