using System.ComponentModel;
using CoreGraphics;
using AppKit;
using CoreAnimation;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.ViewModel;
using SelsaLia.macOS.UI.Controls;
using SelsaLia.macOS.UI.Renderers;
using Foundation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI.Renderers
{
	/// <summary>
	/// Renders the target bar with only its bottom corners rounded and narrows it to a compact or
	/// micro layout when its render width changes.
	/// </summary>
	public class TargetBarRenderer : ViewRenderer
	{
		private const int MicroModeWidth = 45;

		protected override void OnElementChanged(ElementChangedEventArgs<View> e)
		{
			base.OnElementChanged (e);
			if (NativeView != null)
			{
				// The Max-Y corners are the bottom corners on a flipped view, so only the lower
				// edge gets rounded by default.
				this.NativeView.Layer.MaskedCorners = CACornerMask.MaxXMaxYCorner | CACornerMask.MinXMaxYCorner;
				this.NativeView.Layer.CornerRadius = 10;
			}
		}

		protected override void OnElementPropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged (sender, e);
			// Corner masking is re-evaluated on every property change, so the cast assumes the
			// binding context is always a TargetBarViewModel.
			TargetBarViewModel viewModel = (TargetBarViewModel)Element.BindingContext;
			if(viewModel.NearTop)
			{
				// Don't round any corners if window goes near the top of the screen because we don't want to
				// see the rounded corners, we want the rectangle menu bar.
				this.NativeView.Layer.MaskedCorners = 0;
			}
			else if(viewModel.NearRight)
			{
				// Only the bottom-left corner stays rounded when the bar sits against the right
				// edge.
				this.NativeView.Layer.MaskedCorners = CACornerMask.MinXMaxYCorner;
			}
			else if(viewModel.NearLeft)
			{
				this.NativeView.Layer.MaskedCorners = CACornerMask.MaxXMaxYCorner;
			}
			else
			{
				this.NativeView.Layer.MaskedCorners = CACornerMask.MaxXMaxYCorner | CACornerMask.MinXMaxYCorner;
			}

			if (e.PropertyName == TargetBar.RenderForWidthProperty.PropertyName)
			{
				var tb = (TargetBar)this.Element;
				var grid = (Grid)(tb.Content);
				// Narrower than the grid's current width collapses the name column and hides the
				// close button.
				if (tb.RenderWidth < grid.WidthRequest)
				{
					grid.FindByName<Label>("targetAppNameLabel").IsVisible = false;
					grid.FindByName<MinimizeButton>("targetXButton").IsVisible = false;
					grid.ColumnDefinitions[1].Width = new GridLength(0);
				}
				else if (tb.RenderWidth == MicroModeWidth)
				{
					grid.FindByName<Label>("targetAppNameLabel").IsVisible = false;
					grid.ColumnDefinitions[1].Width = new GridLength(0);
					// Why here last here, while it wasn't in the windows code, this gets the margins correct
					grid.FindByName<MinimizeButton>("targetXButton").IsVisible = false;
				}
				else
				{
					grid.FindByName<Label>("targetAppNameLabel").IsVisible = true;
					grid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
					grid.FindByName<MinimizeButton>("targetXButton").IsVisible = true;
				}

				// Set the view width to the render width for animations.
				tb.WidthRequest = tb.RenderWidth;
                grid.WidthRequest = tb.RenderWidth;
				this.NativeView.SetFrameSize(new CoreGraphics.CGSize(tb.RenderWidth, this.NativeView.Frame.Height));
			}
		}
	}
}
