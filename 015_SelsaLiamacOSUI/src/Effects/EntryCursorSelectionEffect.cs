/*
 * Mirrors the Entry's cursor position and selection length onto the native macOS text field:
 * whenever either bindable property changes, the field's active field editor gets a new selected
 * range. Attach and detach do nothing, so no state is kept between calls.
 */
using AppKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI.Effects
{
    public class EntryCursorSelectionEffect : PlatformEffect
    {
        #region Properties
        Entry AElement => Element as Entry;
        NSTextField AControl => Control as NSTextField;
        #endregion

        protected override void OnAttached()
        {
        }

        protected override void OnDetached()
        {
        }

        protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);
            if (args.PropertyName == Entry.CursorPositionProperty.PropertyName || args.PropertyName == Entry.SelectionLengthProperty.PropertyName)
            {
                // The field editor exists only while the field is being edited; without it there
                // is no selection to set.
                var editor = AControl.CurrentEditor;
                if (editor != null)
                    editor.SelectedRange = new Foundation.NSRange(AElement.CursorPosition, AElement.SelectionLength);
            }
        }
    }
}
