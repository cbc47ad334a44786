/*
 * Shows a two-button dialog in a modal window and lets the buttons be triggered by speaking their
 * captions. Show applies button widths from the view model and wires its CloseWindow event to
 * Close. It then opens the window either as a child of a given parent or as a standard app dialog.
 * The window id is static, so every Dialog instance shares it: showing any dialog first closes
 * whichever one is still open.
 */
using ApplicationControl.Core.Recording;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Dialog : ContentPage, IVoiceActivated
	{

		private IWindowManager _windowManager;
		/// <summary>
		/// Shared by all Dialog instances; it holds the id of the most recently opened dialog
		/// window.
		/// </summary>
		private static string _identifier = null;

		public Dialog(IWindowManager windowManager)
		{
			InitializeComponent();
			_windowManager = windowManager;
		}

		public DialogViewModel ViewModel => BindingContext as DialogViewModel;

		public void Show(string parentIdentifer = null)
		{
			if (_identifier != null && _windowManager.IsWindowAlive(_identifier))
			{
				_windowManager.CloseWindow(_identifier);
			}

			// A width of zero or less keeps the size set in the layout.
			if (ViewModel.PositiveButtonWidth > 0)
			{
				PostiveButton.WidthRequest = ViewModel.PositiveButtonWidth;
			}
			if (ViewModel.NegativeButtonWidth > 0)
			{
				NegativeButton.WidthRequest = ViewModel.NegativeButtonWidth;
			}

			ViewModel.CloseWindow += (sender, e) => Close();

			// When a parent id is given, the title bar is hidden and the window opens modally
			// against that parent.
			if (parentIdentifer != null)
			{
				ViewModel.DisplayTitleBar = false;
				_identifier = _windowManager.OpenModal(
								 this,
								 new Contracts.UI.WindowFrame() { Width = this.WidthRequest, Height = this.HeightRequest },
								 parentIdentifer,
								 null,
								 null);
			}
			else
			{
				// Only reached when parentIdentifer is null, so the frame lookup yields null, both
				// offsets come out as 0, and Parent is set to null.
				var parentWindowFrame = parentIdentifer != null ? _windowManager.GetWindowFrame(parentIdentifer) : null;
				var modalWindowOptions = ModalWindowOptions.StandardDialog;
				modalWindowOptions.XOffsetFromWindow = parentWindowFrame != null ? (float)(parentWindowFrame.Width / 2 - this.WidthRequest / 2) : 0;
				modalWindowOptions.YOffsetFromWindow = parentWindowFrame != null ? (float)(parentWindowFrame.Height / 2 - this.HeightRequest / 2) : 0;
				modalWindowOptions.Parent = parentIdentifer;
				modalWindowOptions.Activate = true;
				modalWindowOptions.CanBeKey = true;
				modalWindowOptions.Level = WindowLevel.Modal;
				_identifier = _windowManager.ShowModalWindow(
								 this,
								 new Contracts.UI.WindowFrame() { Width = WidthRequest, Height = HeightRequest },
								 modalWindowOptions);
			}
		}

		public void Close()
		{
			if (_identifier != null && _windowManager.IsWindowAlive(_identifier))
			{
				_windowManager.CloseWindow(_identifier);
			}
		}

		#region Voice
		public FieldManagerGeneric GetFieldManagerGeneric(IRecordingControl recordingControl, DictationResultManager dictationResultManager)
		{
			return new FieldManagerGeneric(recordingControl, dictationResultManager, () => IsVisible && IsEnabled);
		}

		public List<FieldCommand> VoiceCommands
		{
			get
			{
				var vm = ViewModel;
				return new[] {
					new FieldCommand(ViewModel.PositiveButtonText.ToLower(), o => ViewModel.OkCommand.Execute(null), ViewModel.OkCommand.CanExecute),
					new FieldCommand(ViewModel.NegativeButtonText.ToLower(), o => Close()),
				}.ToList();
			}
		}

		#endregion
	}
}
