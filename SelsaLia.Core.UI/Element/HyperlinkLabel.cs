/*
 * A Label that acts as a tappable link. Setting Command attaches it through a single-tap gesture
 * recognizer, and changing CommandParameter re-evaluates CanExecute into IsEnabled. After every
 * property change, the text is recolored from EnabledTextColor or DisabledTextColor depending on
 * IsEnabled. _tapGestureRecognizer keeps the current recognizer so that a later Command can
 * replace it rather than be added alongside it.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class HyperLinkLabel : Label
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(HyperLinkLabel), default(ICommand), BindingMode.OneWay);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Changing the parameter asks the current Command whether it can execute with the new
        /// value, and writes the answer to IsEnabled.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Button), default(object), BindingMode.OneWay,
                propertyChanged: (bindable, oldvalue, newvalue) => ((HyperLinkLabel)bindable).CommandCanExecuteChanged(bindable, EventArgs.Empty));

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public static readonly BindableProperty EnabledTextColorProperty = BindableProperty.Create(
            nameof(EnabledTextColor),
            typeof(Color),
            typeof(HyperLinkLabel),
            Color.FromHex("#0962ac"),
            BindingMode.OneWay);

        public Color EnabledTextColor
        {
            get => (Color)GetValue(EnabledTextColorProperty);
            set => SetValue(EnabledTextColorProperty, value);
        }

        public static readonly BindableProperty DisabledTextColorProperty = BindableProperty.Create(
            nameof(DisabledTextColor),
            typeof(Color),
            typeof(HyperLinkLabel),
            Color.DimGray,
            BindingMode.OneWay);

        public Color DisabledTextColor
        {
            get => (Color)GetValue(DisabledTextColorProperty);
            set => SetValue(DisabledTextColorProperty, value);
        }

        /// <summary>
        /// Holds the recognizer now in GestureRecognizers; it stays null until Command is first
        /// set.
        /// </summary>
        private TapGestureRecognizer _tapGestureRecognizer;

        /// <summary>
        /// A null Command leaves IsEnabled as it was. Setting Command alone does not call this
        /// method.
        /// </summary>
        private void CommandCanExecuteChanged(object sender, EventArgs eventArgs)
        {
            ICommand cmd = Command;
            if (cmd != null)
            {
                IsEnabled = cmd.CanExecute(CommandParameter);
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(Command))
            {
                // Removing the previous recognizer first keeps one tap handler in place. On the
                // first Command change the field is null and nothing is removed.
                GestureRecognizers.Remove(_tapGestureRecognizer);
                _tapGestureRecognizer = new TapGestureRecognizer
                {
                    Command = Command,
                    NumberOfTapsRequired = 1
                };
                GestureRecognizers.Add(_tapGestureRecognizer);
            }

            // Runs after any property change, including IsEnabled and both color properties, so
            // the color follows them. Writing the same TextColor again raises no further change,
            // so this does not recurse endlessly.
            TextColor = IsEnabled ? EnabledTextColor : DisabledTextColor;
        }
    }
}
