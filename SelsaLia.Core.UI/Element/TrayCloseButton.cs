/*
 * Small tray controls: a close button with an IsUpperButton flag, an empty Entry subclass and an
 * open button.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class TrayCloseButton : Button
    {
        public static readonly BindableProperty IsUpperButtonProperty = BindableProperty.Create(
            "IsUpperButton", typeof(bool), typeof(TrayCloseButton), false, BindingMode.OneWay);
        public bool IsUpperButton
        {
            get => (bool)GetValue(IsUpperButtonProperty);
            set => SetValue(IsUpperButtonProperty, value);
        }
    }

    public class TrayEntry : Entry
    {
    }

    public class TrayOpenButton : Button
    {
        /// <summary>
        /// Raises a change notice for the name "Render", which is not a property here, so only
        /// listeners watching that name react.
        /// </summary>
        public void RenderGradient()
        {
            OnPropertyChanged("Render");
        }
    }
}
