/*
 * An Entry that adds bindable Bold, Italic and Underline flags, each false by default. This class
 * only stores the flags; whatever reads them has to apply them to the text. Because they are
 * bindable properties, they can be set from bindings, styles or XAML.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class FormattedEntry : Entry
    {
        public static readonly BindableProperty BoldProperty =
            BindableProperty.Create(nameof(Bold), typeof(bool), typeof(FormattedEntry), false);

        public static readonly BindableProperty ItalicProperty =
            BindableProperty.Create(nameof(Italic), typeof(bool), typeof(FormattedEntry), false);

        public static readonly BindableProperty UnderlineProperty =
            BindableProperty.Create(nameof(Underline), typeof(bool), typeof(FormattedEntry), false);

        public FormattedEntry() : base()
        {

        }

        /// <summary>
        /// Like Italic and Underline, the getter and setter go through GetValue and SetValue, so
        /// bindings see every change.
        /// </summary>
        public bool Bold
        {
            get { return (bool)GetValue(BoldProperty); }
            set { SetValue(BoldProperty, value); }
        }

        public bool Italic
        {
            get { return (bool)GetValue(ItalicProperty); }
            set { SetValue(ItalicProperty, value); }
        }

        public bool Underline
        {
            get { return (bool)GetValue(UnderlineProperty); }
            set { SetValue(UnderlineProperty, value); }
        }
    }
}
