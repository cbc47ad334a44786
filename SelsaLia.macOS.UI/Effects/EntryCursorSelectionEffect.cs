/*
 * Mirrors a Xamarin.Forms Entry's cursor position and selection length onto the macOS text field's
 * field editor. Whenever either property changes, the new values are applied, so setting them from
 * shared code moves the caret or selection on screen.
 */
using Foundation;
using AppKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using System.ComponentModel;

[assembly: Xamarin.Forms.ExportEffect(typeof(SelsaLia.macOS.UI.Effects.EntryCursorSelectionEffect), "EntryCursorSelectionEffect")]
namespace SelsaLia.macOS.UI.Effects
{
    public class EntryCursorSelectionEffect : PlatformEffect
    {
        Entry AElement => Element as Entry;

        NSTextField AControl => Control as NSTextField;

        protected override void OnAttached()
        {
        }

        protected override void OnDetached()
        {
        }

        protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);

            if(args.PropertyName == Entry.CursorPositionProperty.PropertyName ||
               args.PropertyName == Entry.SelectionLengthProperty.PropertyName)
            {
                // CurrentEditor is non-null only while the field is being edited, so the range is
                // applied only when the field has focus. Otherwise the change is skipped.
                var editor = AControl?.CurrentEditor;
                // The range starts at CursorPosition and spans SelectionLength characters. For
                // example, cursor 3 with length 2 selects the fourth and fifth characters, and
                // length 0 only places the caret.
                if(editor != null)
                    editor.SelectedRange = new NSRange(AElement.CursorPosition, AElement.SelectionLength);
            }
        }
    }
}
