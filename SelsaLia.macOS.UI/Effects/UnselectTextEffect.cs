/*
 * When an Entry's text changes to exactly one character while its field is being edited, moves the
 * caret after that character with nothing selected. For example, typing "a" into an empty field
 * leaves the caret at position 1 with a zero-length selection.
 */
using Foundation;
using AppKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using System.ComponentModel;

[assembly: Xamarin.Forms.ExportEffect(typeof(SelsaLia.macOS.UI.Effects.UnselectTextEffect), "UnselectTextEffect")]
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

            if (args.PropertyName == Entry.TextProperty.PropertyName)
            {
                // CurrentEditor is non-null only while the field is being edited, so text set from
                // code while the field is unfocused is left alone.
                if (AElement.Text?.Length == 1 && AControl.CurrentEditor != null)
                {
                    AControl.CurrentEditor.SelectedRange = new NSRange(1, 0);
                }
            }
        }
    }
}
