// Stand-in for Xamarin.Forms.Platform.macOS (macOS host): the renderer of list cells that hold a view,
// written from its callers.
using AppKit;
using CoreGraphics;

namespace Xamarin.Forms.Platform.MacOS
{
    /// <summary>Makes the native view of a ViewCell's row: a view standing for the cell that holds the cell's view.</summary>
    public class ViewCellRenderer : IRegisterable
    {
        public virtual NSView GetCell(Cell item, NSView reusableView, NSTableView tv)
        {
            var cellView = reusableView as CellView ?? new CellView();
            cellView.Element = item;
            foreach (var subview in cellView.Subviews)
                subview.RemoveFromSuperview();

            if (item is ViewCell viewCell && viewCell.View != null)
            {
                var renderer = Platform.GetOrCreateRenderer(viewCell.View);
                var view = renderer.NativeView;
                view.Frame = new CGRect(CGPoint.Empty, cellView.Bounds.Size);
                view.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
                cellView.AddSubview(view);
            }
            return cellView;
        }

        class CellView : NSView, INativeElementView
        {
            public Element Element { get; set; }

            public override bool IsFlipped => true;
        }
    }
}
