/*
 * Moves keyboard focus to the native view when the bound action view model sets its Focus flag to
 * true. OnAttached subscribes to the view model's PropertyChanged, and OnDetached unsubscribes
 * from whatever BindingContext holds at that moment. The binding context therefore has to stay the
 * same between the two calls for the handler to be removed.
 */
using System;
using SelsaLia.Core.UI.ViewModel.MacroEditor.Actions;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI.Effects
{
	public class FocusEffect : PlatformEffect
    {
		protected override void OnAttached()
		{
			var viewModel = Element.BindingContext as BaseActionViewModel;
			if (viewModel != null)
			{
				viewModel.PropertyChanged += HandlePropertyChanged;
			}
		}

        protected override void OnDetached()
        {
            var viewModel = Element.BindingContext as BaseActionViewModel;
            if (viewModel != null)
            {
                viewModel.PropertyChanged -= HandlePropertyChanged;
            }
        }

        private void HandlePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            // The property name is matched as a literal string, so renaming the Focus property
            // would stop this from triggering.
            if (eventArgs.PropertyName == "Focus")
            {
                if (((Element.BindingContext as BaseActionViewModel).Focus == true))
                {
                    try
                    {
                        // Elements without a native control fall back to the container view. Any
                        // exception from the responder call is written to the console rather than
                        // rethrown.
                        if (Control != null)
                        {
                            ((AppKit.NSView)Control).BecomeFirstResponder();
                        }
                        else
                        {
                            ((AppKit.NSView)Container).BecomeFirstResponder();
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }
            }
        }
	}
}
