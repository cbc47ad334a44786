using System;
using WelreVan.Common;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    /// <summary>
    /// A ContentView that lets outside code report a mouse-down. OnMouseDown raises the MouseDown
    /// event with a true argument.
    /// </summary>
    public class FocusView : ContentView
    {
        public event EventHandler<EventArgs<bool>> MouseDown;

        public void OnMouseDown()
        {
            MouseDown?.Invoke(this, new EventArgs<bool>(true));
        }
    }
}
