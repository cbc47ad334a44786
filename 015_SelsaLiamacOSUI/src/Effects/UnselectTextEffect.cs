/*
 * When an Entry's text becomes exactly one character, this places the field editor's caret just
 * after that character with nothing selected, range (1, 0). The next keystroke then appends rather
 * than replacing the first character.
 */
using AppKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI.Effects
{
    public class UnselectTextEffect : PlatformEffect
    {
        NSTextField AControl => Control as NSTextField;
        Entry AElement => Element as Entry;

        protected override void OnAttached()
        {
        }

        protected override void OnDetached()
        {
        }

        protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);
            if (args.PropertyName == Entry.TextProperty.PropertyName && AElement.Text?.Length == 1)
            {
                // The field editor is null unless the field is being edited.
                if (AControl.CurrentEditor != null)
                {
                    AControl.CurrentEditor.SelectedRange = new Foundation.NSRange(1, 0);
                }
            }
        }
    }
}
