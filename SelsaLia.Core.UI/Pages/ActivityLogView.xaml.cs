/*
 * Hosts the activity log as a movable, resizable, transparent modal window and offers voice
 * commands for copying results and closing. Show runs on the UI thread: it closes any live earlier
 * window, opens a new one and wires the view model's close, minimize and resize events to the
 * window manager. The window identifier is static, so every instance shares one window slot, and a
 * second Show replaces the window opened by the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApplicationControl.Core;
using ApplicationControl.Core.Recording;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages
 {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ActivityLogView : ContentPage, IClosablePage, IPositionRestorable, IVoiceActivated
	{
		private IWindowManager _windowManager;
		private static string _windowIdentifier;

		public ActivityLogView(IWindowManager windowManager)
		{
			_windowManager = windowManager;
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			// The view model's size is the requested page size less fixed margins of 40 wide and
			// 100 high; a 640 by 480 request gives a 600 by 380 log area.
			ViewModel.Width = WidthRequest - 40;
			ViewModel.Height = HeightRequest - 100;
		}

		public ActivityLogViewModel ViewModel => BindingContext as ActivityLogViewModel;

		public string WindowPrefix => "DebugWindow";
		public bool ShouldRestoreLocation => true;
		public bool ShouldPersistLocation => true;
		public bool WindowLocationSharable => true;

		public List<FieldCommand> VoiceCommands
		{
			get
			{
				var vm = ViewModel;
				// Each call builds a fresh command list bound to whatever view model is current at
				// that moment.
				return new FieldCommand[]
				{
					new FieldCommand("(copy results | copy)", o => { vm.Copy(); }),
					new FieldCommand("(close | cancel | close window)", o => { this.Close(); })
					
				}.ToList();
			}
		}

		public void MinimizeTapped(object sender, EventArgs e)
		{
			_windowManager.MinimizeWindow(_windowIdentifier);
		}

		public void CloseButtonTapped(object sender, EventArgs e)
		{
			_windowManager.CloseWindow(_windowIdentifier);
		}

		public void Show()
		{
			UiThreadUtil.Invoke(() =>
			{
				if (_windowIdentifier != null && _windowManager.IsWindowAlive(_windowIdentifier))
				{
					_windowManager.CloseWindow(_windowIdentifier);
				}
				var modalOptions = new ModalWindowOptions()
				{
					Movable = true,
					XOffsetFromWindow = 0,
					YOffsetFromWindow = 0,
					HasShadow = true,
					BackgroundColor = Color.Transparent,
					CustomShape = false,
					Opaque = false,
					Activate = true,
					CanBeKey = true,
					Level = WindowLevel.Normal,
					Resizable = true
				};
				_windowManager.GetScreenRect();
				_windowIdentifier = _windowManager.ShowModalWindow(this,
					new WindowFrame() {Width = this.WidthRequest, Height = this.HeightRequest}, modalOptions);
				ViewModel.CloseWindow += (sender, e) =>
				{
					this.Close();
				};
				ViewModel.MinimizeWindow += (sender, e) =>
				{
					_windowManager.MinimizeWindow(_windowIdentifier);
				};
				// After maximizing, the view model is resized with the same margins as OnAppearing
				// so the log area follows the new window size.
				ViewModel.ResizeWindow += (sender, e) =>
				{
					_windowManager.MaximizeWindow(this, _windowIdentifier);
					this.ViewModel.Width = this.WidthRequest - 40;
					this.ViewModel.Height = this.HeightRequest - 100;
				};
			});
		}


		public bool Close()
		{
			// The null check covers the case where Show has never run, so no identifier has been
			// stored yet.
			if (_windowIdentifier != null && _windowManager.IsWindowAlive(_windowIdentifier))
			{
				_windowManager.CloseWindow(_windowIdentifier);
			}

			return true;
		}

		public FieldManagerGeneric GetFieldManagerGeneric(IRecordingControl recordingControl, DictationResultManager dictationResultManager)
		{
			// Dictated fields on this page accept input only while the page is both visible and
			// enabled.
			return new FieldManagerGeneric(recordingControl, dictationResultManager, () => { return this.IsVisible && this.IsEnabled; });
		}
	}
}
