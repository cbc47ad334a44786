/*
 * Shows the advanced sign-in form as a standard dialog, bringing an existing window to the front
 * instead of opening another. Pressing Enter in the password box runs the view model's sign-in
 * command, and the view model's close event shuts the window. Disposing unhooks that event and
 * disposes the view model once.
 */
using System;
using SelsaLia.Core;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel;
using SelsaLia.Contracts.UI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AdvancedLoginPage : ContentPage, IDisposable
	{
		private static string windowIdentifier;
		private bool disposed;
		private readonly IWindowManager windowManager;

		private AdvancedLoginViewModel ViewModel => BindingContext as AdvancedLoginViewModel;

		public AdvancedLoginPage(IWindowManager windowManager)
		{
			InitializeComponent();
			this.windowManager = windowManager;
			txtPassword.Completed += (s, args) => { ViewModel.SignInCommand.Execute(null); };
		}

		public void Show()
		{
			if (windowManager.IsWindowAlive(windowIdentifier))
			{
				windowManager.MakeWindowFrontAndKey(windowIdentifier);
			}
			else
			{
				// The close handler is attached only when a new window is opened, not when an
				// existing one is brought forward.
				ViewModel.OnClose += HandleClose;
				var options = ModalWindowOptions.StandardDialog;
				windowIdentifier = windowManager.ShowModalWindow(this, new WindowFrame() { Width = this.WidthRequest, Height = this.HeightRequest }, options);
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing && !disposed)
			{
				ViewModel.OnClose -= HandleClose;
				ViewModel.Dispose();
			}

			disposed = true;
		}

		private void HandleClose()
		{
			if (windowManager.IsWindowAlive(windowIdentifier))
			{
				windowManager.CloseWindow(windowIdentifier);
			}
		}
	}
}
