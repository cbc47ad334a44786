/*
 * Hosts one macro step in the step list, building the editor view that matches the bound action
 * view model's concrete type. It then keeps its own requested height equal to that view's rendered
 * height.
 */
using SelsaLia.Core.UI.ViewModel.MacroEditor.Actions;
using SelsaLia.Core.UI.ViewModel.MacroEditor.Actions.BuiltInCommand;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.MacroEditor
{
	public class MacroViewDataTemplateView : ContentView
	{
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// Contexts that are not action view models leave the current content untouched.
			if (BindingContext is BaseActionViewModel vm)
			{
				if (Content != null)
				{
					// The old view is unhooked before it is replaced, so a reused cell does not
					// keep reacting to a discarded view.
					Content.SizeChanged -= Content_SizeChanged;
				}

				// A view model matching none of the seven types keeps the previous Content, which
				// is then hooked again below.
				if (vm is TextSnippetViewModel)
				{
					Content = new TextSnippetView(vm as TextSnippetViewModel);
				}
				else if (vm is KeyPressViewModel)
				{
					Content = new KeyPressView(vm as KeyPressViewModel);
				}
				else if (vm is DelayViewModel)
				{
					Content = new DelayView(vm as DelayViewModel);
				}
				else if (vm is MouseViewModel)
				{
					Content = new MouseView(vm as MouseViewModel);
				}
				else if (vm is WindowViewModel)
				{
					Content = new WindowView(vm as WindowViewModel);
				}
				else if (vm is BuiltInCommandViewModel)
				{
					Content = new BuiltInCommandView(vm as BuiltInCommandViewModel);
				}
				else if (vm is CommentViewModel)
				{
					Content = new CommentView(vm as CommentViewModel);
				}

				if (Content != null)
				{
					Content.SizeChanged += Content_SizeChanged;
				}
			}
		}

		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			var test = propertyName == nameof(IsEnabled);
		}

		private void Content_SizeChanged(object sender, EventArgs e)
		{
			// Heights of zero or less, reported before layout, are ignored so the cell never
			// collapses.
			if (Content == null || Content.Height <= 0)
				return;

			// The 0.5 tolerance skips sub-pixel changes. A current request of 120 against a
			// content height of 120.3 is left alone, while 121 updates the request to 121.
			if (Math.Abs(HeightRequest - Content.Height) > 0.5)
				HeightRequest = Content.Height;
		}
	}
}
