/*
 * Test page for the spinner control: one button shows it empty, one shows it with a random command
 * phrase, and one toggles a loop that repeats the phrase display every five seconds.
 */
using SelsaLia.Core.UI.NativeWindow;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DemoPage : ContentPage
	{
		IWindowManager _windowManager;
		SpinnerControl _spinner;
		bool _timerStarted = false;
		/// <summary>
		/// Sample phrases shown as spinner text.
		/// </summary>
		string[] _cmds = { "go to beginning of the document", "bold that", "italic that","insert before sometext" };

		public DemoPage(SpinnerControl spinner, IWindowManager windowManager)
		{
			InitializeComponent();
			_windowManager = windowManager;
			_spinner = spinner;
		}

		private void HandleSpinnerClicked(object sender, EventArgs e)
		{
			_spinner.Show(null, 1000, false);
		}

		private void HandleSpinnerWithTextClicked(object sender, EventArgs e)
		{
			// Next's upper bound is exclusive, so with four phrases Next(1, 5) gives 1 to 4, and
			// subtracting 1 gives a valid index from 0 to 3.
			var i = new Random().Next(1, _cmds.Length + 1) - 1;
			_spinner.Show(_cmds[i], 1000, false);
		}

		private async void HandleSpinnerWithTimerClicked(object sender, EventArgs e)
		{
			// The first click starts the loop. The next click sets the flag to false, and the
			// running loop then stops after its current delay.
			_timerStarted = !_timerStarted;
			while (_timerStarted)
			{
				var i = new Random().Next(1, _cmds.Length + 1) -1;
				_spinner.Show(_cmds[i], 1000, true);
				await Task.Delay(5000);
			}
		}

		private void CorrectionDialogClicked(object sender, EventArgs e)
		{
		}

	}
}
