/*
 * Moves keyboard focus to the native view when the bound action view model's Focus property
 * becomes true. OnAttached subscribes to the view model's PropertyChanged event, and OnDetached
 * unsubscribes, each only when the binding context is a BaseActionViewModel at that moment. The
 * handler makes the control the first responder, or the container when there is no control.
 */
using System;
using System.ComponentModel;
using SelsaLia.Core.UI.ViewModel.MacroEditor.Actions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: Xamarin.Forms.ExportEffect(typeof(SelsaLia.macOS.UI.Effects.FocusEffect), "FocusEffect")]
namespace SelsaLia.macOS.UI.Effects
{
    public class FocusEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            var model = Element.BindingContext as BaseActionViewModel;
            if (model != null)
            {
                model.PropertyChanged += HandlePropertyChanged;
            }
        }

        protected override void OnDetached()
        {
            // The handler is removed from whatever the binding context is now. That must be the
            // same model OnAttached subscribed to for the removal to take effect.
            var model = Element.BindingContext as BaseActionViewModel;
            if (model != null)
            {
                model.PropertyChanged -= HandlePropertyChanged;
            }
        }

        void HandlePropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            // Only the "Focus" property name triggers anything. A change to false does nothing, so
            // focus is never taken away here.
            if (eventArgs.PropertyName == "Focus")
            {
                if ((Element.BindingContext as BaseActionViewModel).Focus == true)
                {
                    try
                    {
                        if (Control != null)
                        {
                            Control.BecomeFirstResponder();
                        } else {
                            Container.BecomeFirstResponder();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while making the view first responder is written to the
                        // console and otherwise ignored.
                        Console.WriteLine(ex);
                    }
                }
            }
        }
    }
}
