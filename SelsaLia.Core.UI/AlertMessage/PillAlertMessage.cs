using System;
using System.Threading.Tasks;
using ApplicationControl.Core;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Pages;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.AlertMessage
{
    /// <summary>
    /// A short message in a small pill-shaped window at the top centre of the screen. It fades in,
    /// stays for the display time (milliseconds) and then fades out and closes by itself.
    /// </summary>
    public class PillAlertMessage
    {
        /// <summary>
        /// Used for both the fade-in and the fade-out, in seconds, while _displayTime is in
        /// milliseconds.
        /// </summary>
        private const double FadeSeconds = 0.3;

        private readonly string _message;
        private readonly IWindowManager _windowManager;
        private readonly IPageFactory _pageFactory;
        private readonly float _width;
        private readonly float _height;
        private readonly int _displayTime;

        public PillAlertMessage(string message, IWindowManager windowManager, IPageFactory pageFactory, float width, float height, int displayTime)
        {
            _message = message;
            _windowManager = windowManager;
            _pageFactory = pageFactory;
            _width = width;
            _height = height;
            _displayTime = displayTime;
        }

        /// <summary>
        /// activate: whether the alert window takes the keyboard focus; a passing notice does not.
        /// </summary>
        public void Show(bool activate)
        {
            UiThreadUtil.BeginInvokeIfRequired(() =>
            {
                // A corner radius and side padding of half the height make the ends full
                // semicircles. For example, a 40-high pill gets radius 20 and 20 units of padding
                // each side.
                var page = new ContentPage
                {
                    BackgroundColor = Color.Transparent,
                    Content = new Frame
                    {
                        CornerRadius = _height / 2,
                        BackgroundColor = Color.FromRgb(0x33, 0x33, 0x33),
                        Padding = new Thickness(_height / 2, 0),
                        Content = new Label
                        {
                            Text = _message,
                            TextColor = Color.White,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                            LineBreakMode = LineBreakMode.TailTruncation
                        }
                    }
                };

                Rectangle screen = _windowManager.GetScreenRect();
                // Centred horizontally: screen width 1000 and width 300 give left = X + 350. The
                // top is one pill height below the screen's top edge.
                double left = screen.X + (screen.Width - _width) / 2;
                double top = screen.Y + _height;
                // Left/X and Top/Y are duplicated, and Right/Bottom are worked out here, because
                // WindowFrame computes none of them itself.
                var frame = new WindowFrame
                {
                    Left = left, X = left, Top = top, Y = top, Width = _width, Height = _height,
                    Right = left + _width, Bottom = top + _height
                };

                string identifier = _windowManager.ShowModalWindow(page, frame, new ModalWindowOptions
                {
                    Level = WindowLevel.Floating,
                    Activate = activate,
                    CanBeKey = activate,
                    CustomShape = true,
                    HasShadow = true,
                    AbsolutePosition = true,
                    BackgroundColor = Color.Transparent
                });
                _windowManager.FadeInWindow(identifier, FadeSeconds);

                // The timer runs off the UI thread and is not cancelled if the window closes
                // early, so the close is sent back to the UI thread.
                Task.Delay(_displayTime).ContinueWith(_ => UiThreadUtil.BeginInvoke(() =>
                {
                    // The window may already be gone, for example closed elsewhere during the
                    // delay, so a dead identifier is skipped instead of faded and closed.
                    if (!_windowManager.IsWindowAlive(identifier))
                        return;
                    _windowManager.FadeOutWindow(identifier, FadeSeconds);
                    _windowManager.CloseWindow(identifier);
                }));
            });
        }
    }
}
