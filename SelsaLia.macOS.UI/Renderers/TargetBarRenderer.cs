/*
 * Renders a TargetBar with rounded MaxY corners and adapts its layout to a requested width. On
 * every element property change, the corner mask follows the view model's NearTop, NearRight and
 * NearLeft flags, checked in that order. A "RenderForWidth" change sets the bar's width from
 * RenderWidth. It also hides or shows the app-name label, the X button and grid column 1 within
 * the bar's Grid content.
 */
using AppKit;
using CoreAnimation;
using CoreGraphics;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.TargetBar), typeof(SelsaLia.macOS.UI.Renderers.TargetBarRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class TargetBarRenderer : ViewRenderer
    {
        /// <summary>
        /// Compared against RenderWidth after truncation to int, so 45.7 counts as micro mode.
        /// </summary>
        const int MicroModeWidth = 45;
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);

            if (NativeView != null)
            {
                // Starts with only the two MaxY corners rounded, with a radius of 10.
                NativeView.Layer.MaskedCorners =
                    CACornerMask.MinXMaxYCorner |
                CACornerMask.MaxXMaxYCorner;
                NativeView.Layer.CornerRadius = 10;
            }

        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // The binding context is cast, not checked, so it must be a TargetBarViewModel
            // whenever any property changes.
            var model = (TargetBarViewModel)Element.BindingContext;

            // NearTop wins over the side flags. With NearTop and NearRight both true, no corner is
            // rounded.
            if (model.NearTop)
            {
                NativeView.Layer.MaskedCorners = 0;
            }
            else if (model.NearRight)
            {
                NativeView.Layer.MaskedCorners = CACornerMask.MinXMaxYCorner;
            }
            else if (model.NearLeft)
            {
                NativeView.Layer.MaskedCorners = CACornerMask.MaxXMaxYCorner;
            }
            else
            {
                NativeView.Layer.MaskedCorners = CACornerMask.MinXMaxYCorner | CACornerMask.MaxXMaxYCorner;
            }

            if (e.PropertyName == "RenderForWidth")
            {
                var targetBar = (TargetBar)Element;
                var targetGrid = (Xamarin.Forms.Grid)targetBar.Content;
                // The grid's WidthRequest is overwritten with RenderWidth below, so this compares
                // against the previous width. For example, with a grid of 200, a RenderWidth of
                // 150 hides the label and button. A later 180 is not less than 150, so it shows
                // them again.
                if(targetBar.RenderWidth < targetGrid.WidthRequest)
                {
                    targetGrid.FindByName<Xamarin.Forms.Label>("targetAppNameLabel").IsVisible = false;
                    targetGrid.FindByName<MinimizeButton>("targetXButton").IsVisible = false;

                    // A zero width collapses column 1 so the hidden controls leave no gap.
                    targetGrid.ColumnDefinitions[1].Width = new Xamarin.Forms.GridLength(0);

                }
                else if ((int)targetBar.RenderWidth == MicroModeWidth)
                {
                    targetGrid.FindByName<Xamarin.Forms.Label>("targetAppNameLabel").IsVisible = false;

                    targetGrid.ColumnDefinitions[1].Width = new Xamarin.Forms.GridLength(0);
                    targetGrid.FindByName<MinimizeButton>("targetXButton").IsVisible = false;
                }
                else
                {
                    targetGrid.FindByName<Xamarin.Forms.Label>("targetAppNameLabel").IsVisible = true;
                    // One star lets column 1 take the remaining width again.
                    targetGrid.ColumnDefinitions[1].Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star);
                    targetGrid.FindByName<MinimizeButton>("targetXButton").IsVisible = true;
                }

                targetBar.WidthRequest = targetBar.RenderWidth;
                targetGrid.WidthRequest = targetBar.RenderWidth;

                // The native frame is resized at once, keeping its current height, rather than
                // waiting for layout.
                NativeView.SetFrameSize(new CGSize(targetBar.RenderWidth, NativeView.Frame.Height));
            }

        }
    }
}
