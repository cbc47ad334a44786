/*
 * A ContentView for a list header cell that stores a command, its parameter, two colors and a
 * mouse-over flag as bindable properties. Its only logic is that a CommandParameter change
 * evaluates Command.CanExecute into IsEnabled. The class attaches no gesture, never executes
 * Command and never sets IsMouseOver itself.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class ListViewHeaderItem : ContentView
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command),
            typeof(ICommand),
            typeof(ListViewHeaderItem),
            default(ICommand),
            BindingMode.OneWay);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Each change calls CommandCanExecuteChanged with the new parameter already stored, so
        /// CanExecute sees the current value.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
            nameof(CommandParameter),
            typeof(object),
            typeof(Button),
            default(object),
            BindingMode.OneWay,
            propertyChanged: (bindable, oldvalue, newvalue) => ((ListViewHeaderItem)bindable).CommandCanExecuteChanged(bindable, EventArgs.Empty));

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }
        /// <summary>
        /// StartColor and EndColor are one-way colors with fixed defaults; no code in this class
        /// reads them.
        /// </summary>
        public static readonly BindableProperty StartColorProperty = BindableProperty.Create(
            nameof(StartColor),
            typeof(Color),
            typeof(StandardButton),
            Color.FromHex("#c0c0c0"),
            BindingMode.OneWay);

        public Color StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }

        public static readonly BindableProperty EndColorProperty = BindableProperty.Create(
            nameof(EndColor),
            typeof(Color),
            typeof(StandardButton),
            Color.FromHex("#fcfcfc"),
            BindingMode.OneWay);

        public Color EndColor
        {
            get => (Color)GetValue(EndColorProperty);
            set => SetValue(EndColorProperty, value);
        }

        /// <summary>
        /// Defaults to false and is only changed from outside this class, for example by a binding
        /// or a renderer.
        /// </summary>
        public static readonly BindableProperty IsMouseOverProperty = BindableProperty.Create(
            nameof(IsMouseOver),
            typeof(bool),
            typeof(StandardButton),
            default(bool),
            BindingMode.OneWay);

        public bool IsMouseOver
        {
            get => (bool)GetValue(IsMouseOverProperty);
            set => SetValue(IsMouseOverProperty, value);
        }

        /// <summary>
        /// A null Command leaves IsEnabled unchanged. This runs only on CommandParameter changes,
        /// so assigning Command alone does not refresh IsEnabled.
        /// </summary>
        private void CommandCanExecuteChanged(object sender, EventArgs eventArgs)
        {
            ICommand cmd = Command;
            if (cmd != null)
            {
                IsEnabled = cmd.CanExecute(CommandParameter);
            }
        }
    }
}
