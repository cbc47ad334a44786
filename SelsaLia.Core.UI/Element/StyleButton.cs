/*
 * Extends StandardButton with a bindable Icon string and makes a tap run the inherited Command.
 * The constructor sets black, start-aligned text and attaches a single-tap recognizer, whose
 * handler checks CanExecute with CommandParameter before calling Execute.
 */
using System;

using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class StyleButton : StandardButton
    {
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(StyleButton), null, defaultBindingMode: BindingMode.TwoWay);
        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }


        TapGestureRecognizer _tapRecognizer;
        public StyleButton()
        {
            TextColor = Xamarin.Forms.Color.Black;
            HorizontalTextAlignment = TextAlignment.Start;

            _tapRecognizer = new TapGestureRecognizer();
            _tapRecognizer.NumberOfTapsRequired = 1;
            _tapRecognizer.Tapped += _tapRecognizer_Tapped;

            GestureRecognizers.Add(_tapRecognizer);
        }

        /// <summary>
        /// Command is null when nothing is bound, so it is checked first. A command whose
        /// CanExecute returns false is skipped, and both calls receive the same CommandParameter.
        /// </summary>
        private void _tapRecognizer_Tapped(object sender, EventArgs e)
        {
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
