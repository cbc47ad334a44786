/*
 * Shows an about dialog as a fixed-position standard modal window and keeps the returned window
 * identifier. Later Show calls bring the existing window forward instead of opening a second one.
 * Close shuts the window only while it is still alive.
 */
using System;
using SelsaLia.Core;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.UI.NativeWindow;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AboutPage : ContentPage, IClosablePage
	{
		private IWindowManager _windowManager;
		private string windowIdentifier;

		public void ClosePage(object sender, EventArgs e)
		{
			this.Close();
		}

		public AboutPage(IWindowManager windowManager)
		{
			_windowManager = windowManager;
			InitializeComponent();
		}

		public bool Close()
		{
			// Close always reports success, whether or not a window was open.
			if (_windowManager.IsWindowAlive(windowIdentifier))
			{
				_windowManager.CloseWindow(windowIdentifier);
			}

			return true;
		}

		public void Show()
		{
			if (!_windowManager.IsWindowAlive(windowIdentifier))
			{
				var options = ModalWindowOptions.StandardDialog;
				options.Movable = false;
				windowIdentifier = _windowManager.ShowModalWindow(this,
					new WindowFrame() {Width = this.WidthRequest, Height = this.HeightRequest}, options);
			}
			else
			{
				_windowManager.MakeWindowFrontAndKey(windowIdentifier);
			}
		}
	}
}
