/*
 * Shows a message bubble as a non-movable, shadowless, transparent, custom-shaped window placed at
 * an offset from a parent window. Show opens the window and closes it after an optional timeout or
 * when the view model raises ClosePage. Changing IsBubbleAbove switches the message content
 * between two margin layouts.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Pages
{
    public partial class MessageBubblePage : ContentPage
    {
        private readonly IWindowManager _windowManager;

        /// <summary>
        /// The default is true and the binding is one-way. The default value does not run
        /// OnPropertyChanged, so the margins change only once the value is actually set.
        /// </summary>
        public static readonly BindableProperty IsBubbleAboveProperty =
            BindableProperty.Create("IsBubbleAbove", typeof(bool), typeof(MessageBubblePage), true, BindingMode.OneWay);

        public bool IsBubbleAbove
        {
            get { return (bool)GetValue(IsBubbleAboveProperty); }
            set { SetValue(IsBubbleAboveProperty, value); }
        }

        public MessageBubblePage(IWindowManager windowManager)
        {
            InitializeComponent();
            _windowManager = windowManager;
        }

        public MessageBubblePageViewModel ViewModel => BindingContext as MessageBubblePageViewModel;

        /// <summary>
        /// xOffset and yOffset are passed as the offset from the parent window. showAsKey decides
        /// whether the bubble can become the key window.
        /// </summary>
        public void Show(float xOffset, float yOffset, bool showAsKey, double width, double height, int closeAfterMillis, string parentId)
        {
            var windowIdentifier = _windowManager.ShowModalWindow(this, new WindowFrame()
            {
                Width = width,
                Height = height
            }, new ModalWindowOptions()
            {
                Movable = false,
                XOffsetFromWindow = xOffset,
                YOffsetFromWindow = yOffset,
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                CustomShape = true,
                Opaque = false,
                CanBeKey = showAsKey,
                Parent = parentId,
                ContentLayoutExpandsUp = true
            });

            // A zero or negative closeAfterMillis keeps the bubble open until ClosePage. For
            // example, 3000 closes it about three seconds later from a task continuation.
            if (closeAfterMillis > 0)
            {
                Task.Delay(closeAfterMillis).ContinueWith(t =>
                {
                    if (!string.IsNullOrEmpty(windowIdentifier))
                    {
                        _windowManager.CloseWindow(windowIdentifier);
                    }
                });
            }

            // ClosePage closes the window by the identifier captured here, independent of the
            // timer.
            ViewModel.ClosePage += (sender, e) => { _windowManager.CloseWindow(windowIdentifier); };
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsBubbleAboveProperty.PropertyName)
            {
                if (IsBubbleAbove)
                {
                    // Thickness takes left, top, right, bottom. Above gives a 20 bottom margin;
                    // below gives a 15 top and a 10 bottom margin.
                    MessageContent.Margin = new Thickness(5, 5, 5, 20);
                }
                else
                {
                    MessageContent.Margin = new Thickness(5, 15, 5, 10);
                }
            }
        }
    }
}
