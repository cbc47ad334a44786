/*
 * View that, when dragged, starts an AppKit dragging session and acts as its own dragging source.
 * The session's pasteboard item holds the element's ClassId under the "actions.dragndrop" type.
 */
using System;
using System.Windows.Input;
using AppKit;
using Foundation;
using SelsaLia.Core.UI;
using Xamarin.Forms;

namespace SelsaLia.macOS.UI.Controls
{
    public class DragSourceView : NSView, INSDraggingSource, IDragSourceView
    {
        public DragSourceView(Element element)
        {
            Element = element;
        }

        public Element Element { get; set; }

        /// <summary>
        /// Left empty so the press is neither handled by NSView nor passed up the responder chain.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
        }

        public override void MouseDragged(NSEvent theEvent)
        {
            base.MouseDragged(theEvent);

            var pasteItem = new NSPasteboardItem();
            pasteItem.SetStringForType(Element.ClassId, "actions.dragndrop");

            var dragItem = new NSDraggingItem(pasteItem);
            dragItem.SetDraggingFrame(Frame, new NSObject());

            BeginDraggingSession(new[] {dragItem}, theEvent, this);

            NSCursor.DragCopyCursor.Set();
            Console.WriteLine("Mouse Dragged");
        }
    }
}
