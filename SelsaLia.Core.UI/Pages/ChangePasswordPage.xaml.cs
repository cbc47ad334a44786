/*
 * Shows the change-password form either as its own dialog, app-modal or standard, or as a modal
 * attached to a parent window, and offers voice commands mapped to the view model's apply and
 * cancel commands. Both Show overloads close instead of opening when the view model reports it
 * should not open. The appModal flag set by Show decides how Close shuts the window, so Show must
 * run before Close.
 */
using System;
using System.Linq;
using ApplicationControl.Core.Recording;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel;
using SelsaLia.Contracts.UI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChangePasswordPage : ContentPage, IVoiceActivated, IDisposable, IClosablePage
	{
		private readonly IWindowManager windowManager;
		/// <summary>
		/// Static, so every instance shares the identifier of the last window shown.
		/// </summary>
		private static string windowIdentifier;
		private bool disposed;
		private bool appModal;

		private ChangePasswordViewModel ViewModel => BindingContext as ChangePasswordViewModel;

		public System.Collections.Generic.List<FieldCommand> VoiceCommands
		{
			get
			{
				var vm = BindingContext as ChangePasswordViewModel;
				return new FieldCommand[]
				{
					new FieldCommand("(save | safe | ok | apply)", o => { vm.ApplyCommand.Execute(null); }),
					new FieldCommand("(cancel | close window)", o => { vm.CancelCommand.Execute(null); })
				}.ToList();
			}
		}

		public ChangePasswordPage(IWindowManager windowManager)
		{
			InitializeComponent();
			this.windowManager = windowManager;
		}


		public void Show(bool appModal = false)
		{
			this.appModal = appModal;
			ViewModel.IsFullWindow = true;
			if (ViewModel.ShouldNotOpen)
			{
				Close();
				return;
			}

			// A live earlier window is closed before the new one opens, so only one stays on
			// screen.
			if (windowManager.IsWindowAlive(windowIdentifier))
			{
				Close();
			}

			ViewModel.OnClose += HandleClose;
			var options = this.appModal ? ModalWindowOptions.AppModalDialog : ModalWindowOptions.StandardDialog ;
			// Height is fixed at 100 here, against 200 for the form attached to a parent window;
			// only the width follows the page request.
			windowIdentifier = windowManager.ShowModalWindow(this, new WindowFrame() { Width = this.WidthRequest, Height = 100 }, options);
		}

		public void Show(string parentWindowIdentifier)
		{
			this.appModal = false;
			ViewModel.IsFullWindow = false;
			if (ViewModel.ShouldNotOpen)
			{
				Close();
				return;
			}
			ViewModel.OnClose += HandleClose;
			windowIdentifier = windowManager.OpenModal(this, new WindowFrame() { Width = this.WidthRequest, Height = 200 }, parentWindowIdentifier, null, null);
		}


		public FieldManagerGeneric GetFieldManagerGeneric(IRecordingControl recordingControl, DictationResultManager dictationResultManager)
		{
			return new FieldManagerGeneric(recordingControl, dictationResultManager, () => { return IsVisible && IsEnabled; });
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposing || disposed)
			{
				return;
			}

			ViewModel.OnClose -= HandleClose;
			disposed = true;
		}

		private void HandleClose()
		{
			Close();
		}

		public bool Close()
		{
			if (appModal)
			{
				windowManager.CloseModalWindow();
			}
			else
			{
				windowManager.CloseWindow(windowIdentifier);
			}

			return true;
		}
	}
}
