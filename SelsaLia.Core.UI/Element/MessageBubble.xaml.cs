/*
 * A content view that shows a string in a label inside a frame, with the frame's background set to
 * a fixed blue at construction. Whether set by binding or by assignment, MessageText flows through
 * the bindable property's change callback into the label.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Element
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageBubble : ContentView
    {
        public static readonly BindableProperty MessageTextProperty = BindableProperty.Create
        (
            nameof(MessageText),
            typeof(string),
            typeof(MessageBubble),
            default(string),
            propertyChanged: OnMessageTextChanged
        );

        public MessageBubble()
        {
            InitializeComponent();
            // This must follow InitializeComponent, which creates ContentFrame, and it overrides
            // any background given in markup.
            ContentFrame.BackgroundColor = Color.FromRgb(69, 137, 213);
        }

        public string MessageText
        {
            get { return (string)GetValue(MessageTextProperty); }
            set { SetValue(MessageTextProperty, value); }
        }

        /// <summary>
        /// This is static as BindableProperty.Create requires, so the changed instance arrives as
        /// the bindable argument and is cast back.
        /// </summary>
        private static void OnMessageTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as MessageBubble;
            if (view != null)
            {
                view.MessageLabel.Text = (string)newValue;
            }
        }
    }
}
