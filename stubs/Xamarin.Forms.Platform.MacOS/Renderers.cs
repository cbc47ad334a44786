// Stand-in for Xamarin.Forms.Platform.macOS (macOS host): the renderers of the Xamarin.Forms views
// the code subclasses, written from their callers. Each makes its native control when none is set
// yet and keeps it on the element's properties.
using System;
using System.ComponentModel;
using System.Linq;
using AppKit;

namespace Xamarin.Forms.Platform.MacOS
{
    /// <summary>A Button as an NSButton: its title and font follow the element; a click is the element's Clicked.</summary>
    public class ButtonRenderer : ViewRenderer<Button, NSButton>
    {
        /// <summary>
        /// Only the title and font are applied here; Xamarin.Forms also applies the button's
        /// TextColor, BorderColor, CornerRadius and Image, which this stub ignores.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
            {
                var button = new NSButton();
                button.Activated += OnActivated;
                SetNativeControl(button);
            }
            UpdateText();
            UpdateFont();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Button.TextProperty.PropertyName)
                UpdateText();
            else if (e.PropertyName == Button.FontSizeProperty.PropertyName || e.PropertyName == Button.FontFamilyProperty.PropertyName ||
                     e.PropertyName == Button.FontAttributesProperty.PropertyName)
                UpdateFont();
        }

        void OnActivated(object sender, EventArgs e) => ((IButtonController)Element)?.SendClicked();

        void UpdateText() => Control.Title = Element.Text ?? "";

        void UpdateFont() => Control.Font = Font.OfSize(Element.FontFamily, Element.FontSize).WithAttributes(Element.FontAttributes).ToNSFont();

        protected override void Dispose(bool disposing)
        {
            if (disposing && Control != null)
                Control.Activated -= OnActivated;
            base.Dispose(disposing);
        }
    }

    /// <summary>A Label as a read-only, borderless NSTextField showing its text (or formatted text), colour and font.</summary>
    public class LabelRenderer : ViewRenderer<Label, NSTextField>
    {
        /// <summary>
        /// LineBreakMode is ignored in this stub, unlike Xamarin.Forms, which applies it to the
        /// text field.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(new NSTextField { Editable = false, Selectable = false, Bezeled = false, Bordered = false, DrawsBackground = false });
            UpdateText();
            UpdateAlignment();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName || e.PropertyName == Label.FormattedTextProperty.PropertyName ||
                e.PropertyName == Label.TextColorProperty.PropertyName || e.PropertyName == Label.FontSizeProperty.PropertyName ||
                e.PropertyName == Label.FontFamilyProperty.PropertyName || e.PropertyName == Label.FontAttributesProperty.PropertyName)
                UpdateText();
            else if (e.PropertyName == Label.HorizontalTextAlignmentProperty.PropertyName)
                UpdateAlignment();
        }

        void UpdateText()
        {
            var font = Font.OfSize(Element.FontFamily, Element.FontSize).WithAttributes(Element.FontAttributes);
            Control.Font = font.ToNSFont();
            Control.TextColor = Element.TextColor == Color.Default ? NSColor.ControlText : Element.TextColor.ToNSColor();
            if (Element.FormattedText != null)
                Control.AttributedStringValue = Element.FormattedText.ToAttributed(font, Element.TextColor);
            else
                Control.StringValue = Element.Text ?? "";
            ((IVisualElementController)Element).NativeSizeChanged();
        }

        void UpdateAlignment() => Control.Alignment = Element.HorizontalTextAlignment.ToNSTextAlignment();
    }

    /// <summary>An Entry as an editable NSTextField; typing sets the element's Text, ending the edit completes it.</summary>
    public class EntryRenderer : ViewRenderer<Entry, NSTextField>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
            {
                var field = e.NewElement.IsPassword ? new NSSecureTextField() : new NSTextField();
                field.Changed += OnChanged;
                field.EditingEnded += OnEditingEnded;
                SetNativeControl(field);
            }
            UpdateText();
            UpdatePlaceholder();
            UpdateColorAndFont();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Entry.TextProperty.PropertyName)
                UpdateText();
            else if (e.PropertyName == Entry.PlaceholderProperty.PropertyName)
                UpdatePlaceholder();
            else if (e.PropertyName == Entry.TextColorProperty.PropertyName || e.PropertyName == Entry.FontSizeProperty.PropertyName ||
                     e.PropertyName == Entry.FontFamilyProperty.PropertyName || e.PropertyName == Entry.FontAttributesProperty.PropertyName)
                UpdateColorAndFont();
        }

        void OnChanged(object sender, EventArgs e) => ((IElementController)Element)?.SetValueFromRenderer(Entry.TextProperty, Control.StringValue);

        void OnEditingEnded(object sender, EventArgs e) => ((IEntryController)Element)?.SendCompleted();

        void UpdateText()
        {
            if (Control.StringValue != (Element.Text ?? ""))
                Control.StringValue = Element.Text ?? "";
        }

        void UpdatePlaceholder() => Control.PlaceholderString = Element.Placeholder ?? "";

        void UpdateColorAndFont()
        {
            Control.Font = Font.OfSize(Element.FontFamily, Element.FontSize).WithAttributes(Element.FontAttributes).ToNSFont();
            Control.TextColor = Element.TextColor == Color.Default ? NSColor.ControlText : Element.TextColor.ToNSColor();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Control != null)
            {
                Control.Changed -= OnChanged;
                Control.EditingEnded -= OnEditingEnded;
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>An Editor as an editable NSTextField; typing sets the element's Text, ending the edit completes it.</summary>
    public class EditorRenderer : ViewRenderer<Editor, NSTextField>
    {
        /// <summary>
        /// IsReadOnly takes effect here only when it changes, not when the element is set;
        /// Xamarin.Forms applies it when the element is set as well.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
            {
                var field = new NSTextField { UsesSingleLineMode = false };
                field.Changed += OnChanged;
                field.EditingEnded += OnEditingEnded;
                SetNativeControl(field);
            }
            UpdateText();
            UpdateColorAndFont();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Editor.TextProperty.PropertyName)
                UpdateText();
            else if (e.PropertyName == Editor.TextColorProperty.PropertyName || e.PropertyName == Editor.FontSizeProperty.PropertyName ||
                     e.PropertyName == Editor.FontFamilyProperty.PropertyName || e.PropertyName == Editor.FontAttributesProperty.PropertyName)
                UpdateColorAndFont();
            else if (e.PropertyName == Editor.IsReadOnlyProperty.PropertyName)
                Control.Editable = !Element.IsReadOnly;
        }

        void OnChanged(object sender, EventArgs e) => ((IElementController)Element)?.SetValueFromRenderer(Editor.TextProperty, Control.StringValue);

        void OnEditingEnded(object sender, EventArgs e) => ((IEditorController)Element)?.SendCompleted();

        void UpdateText()
        {
            if (Control.StringValue != (Element.Text ?? ""))
                Control.StringValue = Element.Text ?? "";
        }

        void UpdateColorAndFont()
        {
            Control.Font = Font.OfSize(Element.FontFamily, Element.FontSize).WithAttributes(Element.FontAttributes).ToNSFont();
            Control.TextColor = Element.TextColor == Color.Default ? NSColor.ControlText : Element.TextColor.ToNSColor();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Control != null)
            {
                Control.Changed -= OnChanged;
                Control.EditingEnded -= OnEditingEnded;
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>A Frame as a layer-backed view with its corner radius, border colour and shadow; its content is a child view.</summary>
    public class FrameRenderer : VisualElementRenderer<Frame>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
                UpdateLayer();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Xamarin.Forms.Frame.BorderColorProperty.PropertyName || e.PropertyName == Xamarin.Forms.Frame.CornerRadiusProperty.PropertyName ||
                e.PropertyName == Xamarin.Forms.Frame.HasShadowProperty.PropertyName)
                UpdateLayer();
        }

        void UpdateLayer()
        {
            WantsLayer = true;
            Layer.CornerRadius = Element.CornerRadius < 0 ? 5 : Element.CornerRadius;
            Layer.BorderColor = Element.BorderColor == Color.Default ? null : Element.BorderColor.ToCGColor();
            Layer.BorderWidth = Element.BorderColor == Color.Default ? 0 : 1;
            Layer.ShadowOpacity = Element.HasShadow ? 0.5f : 0f;
        }
    }

    /// <summary>An Image as an NSImageView showing the image of a file source.</summary>
    public class ImageRenderer : ViewRenderer<Image, NSImageView>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(new NSImageView());
            UpdateImage();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Image.SourceProperty.PropertyName)
                UpdateImage();
        }

        /// <summary>
        /// Only a FileImageSource is shown, by its name. In this stub a URI or stream source leaves
        /// the view empty, unlike Xamarin.Forms, which loads them.
        /// </summary>
        void UpdateImage()
        {
            Control.Image = Element.Source is FileImageSource file && !string.IsNullOrEmpty(file.File) ? NSImage.ImageNamed(file.File) : null;
            ((IVisualElementController)Element).NativeSizeChanged();
        }
    }

    /// <summary>A Picker as an NSPopUpButton of its items; choosing an item sets the element's SelectedIndex.</summary>
    public class PickerRenderer : ViewRenderer<Picker, NSPopUpButton>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            if (e.OldElement != null)
                ((System.Collections.Specialized.INotifyCollectionChanged)e.OldElement.Items).CollectionChanged -= OnItemsChanged;
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
            {
                var popUp = new NSPopUpButton();
                popUp.Activated += OnActivated;
                SetNativeControl(popUp);
            }
            ((System.Collections.Specialized.INotifyCollectionChanged)e.NewElement.Items).CollectionChanged += OnItemsChanged;
            UpdateItems();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Picker.SelectedIndexProperty.PropertyName)
                UpdateSelection();
        }

        void OnItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => UpdateItems();

        void OnActivated(object sender, EventArgs e) =>
            ((IElementController)Element)?.SetValueFromRenderer(Picker.SelectedIndexProperty, (int)Control.IndexOfSelectedItem);

        void UpdateItems()
        {
            Control.RemoveAllItems();
            Control.AddItems(Element.Items.ToArray());
            UpdateSelection();
        }

        void UpdateSelection()
        {
            if (Element.SelectedIndex >= 0 && Element.SelectedIndex < Control.ItemCount)
                Control.SelectItem(Element.SelectedIndex);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Control != null)
                    Control.Activated -= OnActivated;
                if (Element != null)
                    ((System.Collections.Specialized.INotifyCollectionChanged)Element.Items).CollectionChanged -= OnItemsChanged;
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>A SearchBar as an NSSearchField; typing sets the element's Text, ending the edit searches.</summary>
    public class SearchBarRenderer : ViewRenderer<SearchBar, NSSearchField>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
            {
                var field = new NSSearchField();
                field.Changed += OnChanged;
                field.EditingEnded += OnEditingEnded;
                SetNativeControl(field);
            }
            UpdateText();
            Control.PlaceholderString = Element.Placeholder ?? "";
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == SearchBar.TextProperty.PropertyName)
                UpdateText();
            else if (e.PropertyName == SearchBar.PlaceholderProperty.PropertyName)
                Control.PlaceholderString = Element.Placeholder ?? "";
        }

        void OnChanged(object sender, EventArgs e) => ((IElementController)Element)?.SetValueFromRenderer(SearchBar.TextProperty, Control.StringValue);

        void OnEditingEnded(object sender, EventArgs e) => ((ISearchBarController)Element)?.OnSearchButtonPressed();

        void UpdateText()
        {
            if (Control.StringValue != (Element.Text ?? ""))
                Control.StringValue = Element.Text ?? "";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Control != null)
            {
                Control.Changed -= OnChanged;
                Control.EditingEnded -= OnEditingEnded;
            }
            base.Dispose(disposing);
        }
    }
}
