/*
 * Gives each ContextualViewCell a right-click context menu on macOS. GetCell lets the base
 * renderer build the cell, then lays a TrackingClickNSView over it. On a right click, that view
 * finds the cell element through its superview and turns each visible entry of MenuItems into an
 * NSMenuItem. It then pops the menu up at the click. Each item's enabled state comes from its
 * command's CanExecute when the menu is built, and CanExecute is checked again when the item is
 * chosen.
 */
using Xamarin.Forms.Platform.MacOS;
using Xamarin.Forms;
using SelsaLia.Core.UI.Element;
using AppKit;
using ObjCRuntime;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.ContextualViewCell), typeof(SelsaLia.macOS.UI.Renderers.ContextualViewCellRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
	public class ContextualViewCellRenderer : ViewCellRenderer
    {

        public override NSView GetCell(Cell item, NSView reusableView, NSTableView tv)
        {
            var cell = base.GetCell(item, reusableView, tv);
            // The overlay is added after the base renderer has built the cell, so it sits above
            // the cell's content and is hit-tested first for mouse events.
            cell.AddSubview(new TrackingClickNSView());

            return cell;
        }

        class TrackingClickNSView : NSView
        {
            internal TrackingClickNSView()
            {
                // The mask makes the overlay grow and shrink with its superview's width and
                // height.
                this.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
            }

            public override void MouseDown(NSEvent theEvent)
            {
                base.MouseDown(theEvent);
            }

            public override void RightMouseDown(NSEvent theEvent)
            {
                // The menu is shown before the base handler runs.
                HandleContextActions(theEvent);
                base.RightMouseDown(theEvent);
            }

            void HandleContextActions(NSEvent theEvent)
            {
                // GetCell added this overlay to the cell view, so the superview is what exposes
                // the ContextualViewCell element.
                var viewCell = ((Superview as INativeElementView)?.Element) as ContextualViewCell;

                var count = viewCell.MenuItems.Count;
                if (count > 0)
                {
                    var contextMenu = new NSMenu();
                    // Automatic enabling is off, so the Enabled values set in ToNSMenuItem stand
                    // instead of AppKit's own validation.
                    contextMenu.AutoEnablesItems = false;

                    for (int i = 0; i < count; i++)
                    {
                        var menuItem = viewCell.MenuItems[i];
                        // Hidden items are skipped, but i still counts every entry, so a tag keeps
                        // the item's position in MenuItems: with entry 0 hidden, the first shown
                        // item gets tag 1.
                        if (!menuItem.IsVisible)
                        {
                            continue;
                        }
                        var item = ToNSMenuItem(menuItem, i);
                        contextMenu.AddItem(item);
                    }

                    NSMenu.PopUpContextMenu(contextMenu, theEvent, this);
                }
            }

            /// <summary>
            /// Separators return the shared SeparatorItem with no tag or handler; the default i of
            /// -1 leaves the tag unset.
            /// </summary>
            public static NSMenuItem ToNSMenuItem(ExtendedMenuItem menuItem, int i = -1)
            {
                if (menuItem.IsSeparator)
                {
                    return NSMenuItem.SeparatorItem;
                }
                var nSMenuItem = new NSMenuItem(menuItem.Text ?? "");

                if (i != -1)
                {
                    nSMenuItem.Tag = i;
                }

                // An item with no command is shown disabled.
                nSMenuItem.Enabled = menuItem.Command?.CanExecute(menuItem.CommandParameter) ?? false;

                // CanExecute is checked again on activation, because the command's state can
                // change while the menu is open.
                nSMenuItem.Activated += (sender, e) =>
                {
                    if (menuItem.Command != null && menuItem.Command.CanExecute(menuItem.CommandParameter))
                    {
                        ((IMenuItemController)menuItem).Activate();
                    }
                };
                if (!string.IsNullOrEmpty(menuItem.Icon))
                {
                    nSMenuItem.Image = new NSImage((string)menuItem.Icon);
                }

                // Validation echoes the item's own Enabled, so the value computed from CanExecute
                // is what the menu shows.
                nSMenuItem.ValidateMenuItem = (item) =>
                {
                    return item.Enabled;
                };

                return nSMenuItem;
            }
        }

    }
}
