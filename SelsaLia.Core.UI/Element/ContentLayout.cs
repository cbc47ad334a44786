/*
 * Resizes a parent ContentPage to fit this layout's content whenever the layout's size or layout
 * changes. The children are measured at the current width with unlimited height and their heights
 * summed. The page is given that height only when it differs from this layout's own Height.
 */
using System;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class ContentLayout : RelativeLayout
    {
        public ContentLayout()
            : base()
        {
            SizeChanged += Handle_LayoutChanged;
            LayoutChanged += Handle_LayoutChanged;
        }

        private void Handle_LayoutChanged(
            object sender,
            EventArgs e)
        {
            double newHeight = CalculateHeight(this);

            var contentPage = Parent as ContentPage;

            if (contentPage != null &&
                Math.Abs(Height - newHeight) > Double.Epsilon)
            {
                contentPage.WidthRequest = Width;
                contentPage.HeightRequest = newHeight;

                contentPage.Layout(new Rectangle(0, 0, Width, newHeight));
            }
        }

        private double CalculateHeight(Layout view)
        {
            double height = 0;

            // Each iteration measures one child, so the total is the sum of the child heights.
            foreach (var child in view.Children)
            {
                var childSize = ((VisualElement)child).Measure(Width, Double.PositiveInfinity);

                // Each child contributes the larger of its requested and minimum height; requests
                // of 40 and 60 with minimums of 50 and 20 sum to 50 + 60 = 110.
                height += childSize.Request.Height > childSize.Minimum.Height
                    ? childSize.Request.Height
                    : childSize.Minimum.Height;
            }

            return height;
        }
    }
}
