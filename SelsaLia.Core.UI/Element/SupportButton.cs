/*
 * A plain View holding a bindable two-way Command, with a requested height of 25. Nothing in this
 * class executes the command.
 */
using Xamarin.Forms;
using System.Windows.Input;

namespace SelsaLia.Core.UI.Element
{
	public class SupportButton: View
	{
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SupportButton), null, defaultBindingMode: BindingMode.TwoWay);
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public SupportButton ()
		{
			HeightRequest = 25;
		}
	}
}
