/*
 * Shows an error in a transparent, custom-shaped modal window that sits above all other windows
 * and blocks the whole app. It also offers spoken commands for whichever buttons are visible. Show
 * runs on the UI thread and opens the window at most once per page instance. The view model's
 * close request dismisses it through the window manager.
 */
using ApplicationControl.Core;
using ApplicationControl.Core.Recording;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel;
using SelsaLia.Core.UI.ViewModel.Error;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ErrorPage : ContentPage, IVoiceActivated
	{
		public ErrorPageViewModel ViewModel => BindingContext as ErrorPageViewModel;
		private readonly IWindowManager _windowManager;
        /// <summary>
        /// Starts empty; once ShowModalWindow returns an id, later calls to Show are ignored.
        /// </summary>
        string windowIdentifier = string.Empty;

		public ErrorPage(IWindowManager windowManager)
		{
			InitializeComponent();
			_windowManager = windowManager;
		}

		public void Show()
		{
			UiThreadUtil.InvokeIfRequired(() =>
			{
				if (windowIdentifier == string.Empty)
				{
					// Closes through CloseModalWindow rather than by this page's stored window id.
					ViewModel.ClosePageTriggered += (sender, e) => _windowManager.CloseModalWindow();
					windowIdentifier = _windowManager.ShowModalWindow(this, new Contracts.UI.WindowFrame() { Width = WidthRequest, Height = HeightRequest },
					   new ModalWindowOptions()
					   {
						   Movable = true,
						   XOffsetFromWindow = 0,
						   YOffsetFromWindow = 0,
						   HasShadow = true,
						   BackgroundColor = Color.Transparent,
						   CustomShape = true,
						   Opaque = false,
						   Level = WindowLevel.TopToAll,
						   AppModal = true
					   });
				}
			});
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
				_ = ViewModel;
				var commands = new List<FieldCommand>();
				// Only buttons visible when the list is read get a phrase, so a page showing just
				// OK answers only to "ok".
				var buttonsVm = ViewModel.Buttons.ViewModel;
				if (buttonsVm.CancelButtonVisible)
				{
					commands.Add(new FieldCommand("cancel", _ => buttonsVm.Cancel.Execute(null)));
				}
				if (buttonsVm.NoButtonVisible)
				{
					commands.Add(new FieldCommand("no", _ => buttonsVm.No.Execute(null)));
				}
				if (buttonsVm.OkButtonVisible)
				{
					commands.Add(new FieldCommand("ok", _ => buttonsVm.Ok.Execute(null)));
				}
				if (buttonsVm.YesButtonVisible)
				{
					commands.Add(new FieldCommand("yes", _ => buttonsVm.Yes.Execute(null)));
				}

				return commands;
			}
		}
		#endregion

	}
}
