/*
 * Shows a spinner page in a non-activating, top-level modal window at the caret or at screen
 * centre. The window is created on the first Show and then repositioned and faded in on later
 * ones. A timer polls Spinner every 500 ms and calls Show with its command text whenever Spinner
 * says it should be visible. Each Show replaces the cancellation source, so only the latest
 * pending delay fades the window out.
 */
namespace SelsaLia.Core.UI
{
	using System.Threading;
	using System.Threading.Tasks;
	using ApplicationControl.Core;
	using Contracts.UI;
	using Core.UI.Layouts;
	using Core.UI.NativeWindow;
	using Core.UI.Pages;
	using Core.UI.Spinner;
	using Core.UI.ViewModel;
	using Xamarin.Forms;

	public class SpinnerControl
	{
		private readonly ITextRenderer _textRenderer;
		private readonly IWindowManager _windowManager;
		private readonly Spinner.Spinner _spinner;
		private readonly System.Threading.Timer _timer;
		private string _spinnerWindowId;
		private SpinnerPage _spinnerPage;
		private bool _isShowing;
		private CancellationTokenSource _tokenSource = new CancellationTokenSource();

		public SpinnerControl(Spinner.Spinner spinner, ITextRenderer textRenderer, IWindowManager windowManager)
		{
			this._textRenderer = textRenderer;
			this._windowManager = windowManager;
			this._spinner = spinner;

			var spinnerViewModel = new SpinnerViewModel { MessageText = "", ToolTipVisible = false };
			this._spinnerPage = new SpinnerPage(spinnerViewModel, _textRenderer);
			// The first tick comes 500 ms after construction and ticks repeat every 500 ms off the
			// UI thread; Show moves its work onto the UI thread itself.
			this._timer = new System.Threading.Timer(OnTimerTick, null, 500, 500);
		}

		public void Show(string commandText = null, int closeAfterMillis = 1000, bool cursorPosition = false)
		{
			UiThreadUtil.BeginInvokeIfRequired(() =>
			{
				var viewModel = new SpinnerViewModel
				{
					MessageText = commandText,
					ToolTipVisible = !string.IsNullOrWhiteSpace(commandText)
				};

				// The rectangle has zero size, so the frame's X and Y below are exactly the chosen
				// point.
				var position = new Rectangle(cursorPosition ? _windowManager.GetScreenCaretPosition() : _windowManager.GetScreenCenterPosition(), new Size(0, 0));

				// On the first call, the page keeps the view model set in the constructor; the new
				// view model is bound only on later calls.
				if (_spinnerWindowId == null)
				{
					_spinnerWindowId = _windowManager.ShowModalWindow(
						_spinnerPage,
						new WindowFrame
						{
							X = position.X + position.Width,
							Y = position.Y - position.Height,
							Width = this._spinnerPage.WidthRequest,
							Height = this._spinnerPage.HeightRequest,
						},
						new ModalWindowOptions
						{
							Activate = false,
							CanBeKey = false,
							Level = WindowLevel.TopToAll,
							CustomShape = true,
							BackgroundColor = Color.Transparent,
							AbsolutePosition = true
						});
				}
				else
				{
					this._spinnerPage.BindingContext = viewModel;
					this._windowManager.UpdateWindowPosition(
						_spinnerWindowId,
						new WindowFrame
						{
							X = position.X + position.Width,
							Y = position.Y - position.Height,
							Width = this._spinnerPage.WidthRequest,
							Height = this._spinnerPage.HeightRequest,
						});

					_windowManager.FadeInWindow(_spinnerWindowId, 0f);
				}

				_isShowing = _spinner.Visible = true;

				// A new Show supersedes any pending fade-out from an earlier one.
				_tokenSource.Cancel();
				_tokenSource.Dispose();
				_tokenSource = new CancellationTokenSource();

				// With a zero or negative delay, no fade-out is scheduled. With the default 1000
				// ms and ticks every 500 ms, each tick cancels the previous delay, so the window
				// fades about one second after the last Show.
				if (closeAfterMillis > 0)
				{
					var token = _tokenSource.Token;
					Task.Delay(closeAfterMillis, token).ContinueWith((t) =>
					{
						// The continuation also runs when its delay is cancelled, so it checks the
						// token before fading.
						if (!token.IsCancellationRequested && !string.IsNullOrEmpty(_spinnerWindowId))
						{
							_windowManager.FadeOutWindow(_spinnerWindowId, 1f);
							_isShowing = false;
							_spinner.Visible = _isShowing;
						}
					});
				}
			});
		}

		private void OnTimerTick(object state)
		{
            var commandVisible = _spinner.ShouldCommandBeVisible();
            if (!_spinner.ShouldSpinnerBeVisible(commandVisible)) return;
            Show(_spinner.GetCommandText());
		}
	}
}
