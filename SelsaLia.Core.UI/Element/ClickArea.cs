/*
 * Turns raw pointer input into events on a Button: mouse down, mouse drag and mouse up, plus a
 * bindable CanDragWindow flag that defaults to false. It detects no input itself. Whatever sees
 * the pointer must call the Raise methods, and each one reaches its event only if a handler is
 * attached. For drags, the caller also supplies the WindowMovedEventArgs.
 */
using System;
using SelsaLia.Contracts.UI;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class ClickArea : Button
    {
        public event EventHandler MouseDown;
        public void RaiseMouseDown()
        {
            MouseDown?.Invoke(this, EventArgs.Empty);
        }

        public static readonly BindableProperty CanDragWindowProperty = BindableProperty.Create(nameof(CanDragWindow), typeof(bool),
                                                                typeof(ClickArea),
                                                                false,
                                                                defaultBindingMode: BindingMode.OneWay);
        public bool CanDragWindow
        {
            get { return (bool)GetValue(CanDragWindowProperty); }
            set { SetValue(CanDragWindowProperty, value); }
        }


        public event EventHandler<WindowMovedEventArgs> MouseDragged;
        public void RaiseMouseDragged(WindowMovedEventArgs args)
        {
            MouseDragged?.Invoke(this, args);
        }

        public event EventHandler MouseUp;
        public void RaiseMouseUp()
        {
            MouseUp?.Invoke(this, EventArgs.Empty);
        }
    }
}
