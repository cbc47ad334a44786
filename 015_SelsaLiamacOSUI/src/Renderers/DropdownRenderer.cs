/*
 * Shows a DropDown as a pop-up button. OnElementChanged creates and styles the control, hooks
 * Activated and the Items CollectionChanged event, and then calls UpdatePicker, UpdateFont and
 * UpdateTextColor in that order. UpdatePicker rebuilds the menu from the items, restores the
 * selected index (raising a negative one to 0) and writes the control's real selection back to the
 * element. A selection made by the user goes back through ComboBoxSelectionChanged.
 * UpdateTextColor colours only the selected menu item and keeps that item's old title so the next
 * call can put it back first.
 */
using System;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.Lib;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using static SelsaLia.macOS.UI.Renderers.DropDownItemExtensions;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.DropDown), typeof(SelsaLia.macOS.UI.Renderers.DropDownRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class DropDownRenderer : ViewRenderer<DropDown, NSPopUpButton>
    {
        private bool _disposed;
        private IElementController ElementController => Element;
        /// <summary>
        /// Taken from the cell when the element is attached, so SetBackgroundColor can restore it
        /// for Color.Default.
        /// </summary>
        private NSColor _defaultBackgroundColor;
        /// <summary>
        /// The menu item that now has the text colour on it; its original attributed title is kept
        /// in _coloredItemTitle.
        /// </summary>
        private NSMenuItem _coloredItem;
        private NSAttributedString _coloredItemTitle;

        protected override void OnElementChanged(ElementChangedEventArgs<DropDown> e)
        {
            // Unhooks the old element's list so a reused renderer stops rebuilding the menu from
            // it.
            if(e.OldElement != null)
            {
                e.OldElement.Items.CollectionChanged -= RowsCollectionChanged;
            }
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    // The control is only created once; false asks for a pop-up rather than a
                    // pull-down button.
                    SetNativeControl(new MMNSPopupButton(new CGRect(0, 0, 200, 40), false, e.NewElement));
                }
                Control.Bordered = true;
                Control.BezelColor = NSColor.Gray;
                Control.BezelStyle = NSBezelStyle.RoundRect;

                // Read after the styling lines and before any SetBackgroundColor call, so it holds
                // the native default.
                _defaultBackgroundColor = Control.Cell.BackgroundColor;

                // Watch for changes
                Control.Activated -= ComboBoxSelectionChanged;
                // Removing before adding keeps a single subscription when a new element arrives on
                // the same control.
                Control.Activated += ComboBoxSelectionChanged;

                // The menu must be filled before UpdateTextColor, which reads
                // Control.SelectedItem.
                UpdatePicker();
                UpdateFont();
                UpdateTextColor();

                // Remove-then-add here also keeps the list subscription single.
                e.NewElement.Items.CollectionChanged -= RowsCollectionChanged;
                e.NewElement.Items.CollectionChanged += RowsCollectionChanged;
            }

            base.OnElementChanged(e);
        }

        private void UpdateItems()
        {
            if (Control == null || Element == null)
                return;
            
            // The menu is fully rebuilt from a snapshot of the items, and each item is converted
            // by ToNSMenuItem.
            Control.RemoveAllItems();
            foreach (var item in Element.Items.ToArray())
            {
                Control.Menu.AddItem(item.ToNSMenuItem());
            }

            // Whitespace-only placeholder text is ignored.
            if (!string.IsNullOrWhiteSpace(Element.PlaceholderText))
            {
                var attributedString = new NSAttributedString(Element.PlaceholderText, NSFont.SystemFontOfSize(11.5f), Color.FromRgb(190,190,190).ToNSColor());
                // The button's cell shows this separate grey (190,190,190) item, which is never
                // added to the menu.
                Control.Cell.MenuItem = new NSMenuItem { AttributedTitle = attributedString };
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Property keys are compared by name string, so any property whose name matches
            // triggers the update.
            if (e.PropertyName == Picker.TitleProperty.PropertyName)
                UpdatePicker();
            
            // A new SelectedItem re-runs the colouring so the colour moves to the new selection.
            if (e.PropertyName == Picker.TextColorProperty.PropertyName ||
                e.PropertyName == VisualElement.IsEnabledProperty.PropertyName ||
                e.PropertyName == DropDown.SelectedItemProperty.PropertyName)
                UpdateTextColor();

            if (e.PropertyName == Picker.FontSizeProperty.PropertyName ||
                e.PropertyName == Picker.FontFamilyProperty.PropertyName ||
                e.PropertyName == Picker.FontAttributesProperty.PropertyName)
            {
                UpdateFont();
            }

            // Keeps the control in step when the element's index is changed from code.
            if (e.PropertyName == Picker.SelectedIndexProperty.PropertyName)
                Control.SelectItem((nint)Element.SelectedIndex);
        }

        protected override void SetBackgroundColor(Color color)
        {
            base.SetBackgroundColor(color);

            if (Control == null)
                return;

            // Color.Default brings back the colour captured in OnElementChanged.
            Control.Cell.BackgroundColor =
                color == Color.Default ? _defaultBackgroundColor : color.ToNSColor();
        }

        protected override void Dispose(bool disposing)
        {
            // _disposed keeps a second Dispose call from unhooking again.
            if (disposing && !_disposed)
            {
                _disposed = true;

                if (Element != null)
                    Element.Items.CollectionChanged -= RowsCollectionChanged;

                if (Control != null)
                    Control.Activated -= ComboBoxSelectionChanged;
            }

            base.Dispose(disposing);
        }

        void ComboBoxSelectionChanged(object sender, EventArgs e)
        {
            // IndexOfSelectedItem is -1 when nothing is selected, and that value is passed on as
            // it is.
            ElementController?.SetValueFromRenderer(DropDown.SelectedIndexProperty, (int)Control.IndexOfSelectedItem);
        }

        private void OnEnded(object sender, EventArgs eventArgs)
        {
            ElementController?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        private void OnStarted(object sender, EventArgs eventArgs)
        {
            ElementController?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }
        
        /// <summary>
        /// Any change to the items, whatever its kind, leads to a full rebuild through
        /// UpdatePicker.
        /// </summary>
        void RowsCollectionChanged(object sender, EventArgs e)
        {
            UpdatePicker();
        }

        private void UpdateFont()
        {
            // When no font family is set the menu font is left alone, even if the size changes.
            if (Control == null || Element == null || Element.FontFamily == null)
                return;

            // An unknown family name falls back to the system font at the element's size.
            Control.Menu.Font = NSFont.FromFontName(Element.FontFamily, (float)Element.FontSize) ?? NSFont.SystemFontOfSize((float)Element.FontSize);
        }

        private void UpdatePicker()
        {
            if (Control == null || Element == null)
                return;

            // The index is read before the rebuild, which is what gets selected again afterwards.
            var index = Element.SelectedIndex;
            var oldItems = Element.Items;
            UpdateItems();

            // With no items there is nothing to select, so the element's index is left as it is.
            if (oldItems == null || oldItems.Count == 0)
                return;

            // Example: SelectedIndex -1 with three items becomes 0, so the first item is selected.
            if (index < 0)
                index = 0;

            // If this changes the value, OnElementPropertyChanged also calls SelectItem for it.
            Element.SelectedIndex = index;
            Control.SelectItem((nint)index);

            // Writes back what the control actually selected, which may differ from the index
            // requested.
            ElementController?.SetValueFromRenderer(DropDown.SelectedIndexProperty, (int)Control.IndexOfSelectedItem);
        }

        private void UpdateTextColor()
        {
            if (Control == null || Element == null)
                return;

            // The previous coloured item gets its saved title back first, so only one item ever
            // carries the colour.
            if (_coloredItem != null)
            {
                _coloredItem.AttributedTitle = _coloredItemTitle ?? new NSAttributedString(_coloredItem.Title);
                _coloredItem = null;
            }

            Color textColor = Element.TextColor;
            // With the default colour or no selection, every item keeps its own title.
            if (textColor == Color.Default || Control.SelectedItem == null)
                return;

            string text = Control.SelectedItem.Title;
            NSColor color = textColor.ToNSColor();
            const NSUnderlineStyle underlineStyle = NSUnderlineStyle.None;
            const NSUnderlineStyle strikethroughStyle = NSUnderlineStyle.None;
            // Half the control's height; with the initial 40-point frame this is 20.
            float baselineOffset = (float)(Control.Frame.Height / 2f);
            var paragraphStyle = new NSMutableParagraphStyle
            {
                Alignment = NSTextAlignment.Left
            };
            // The item and its untouched title are kept before its title is replaced.
            _coloredItem = Control.SelectedItem;
            _coloredItemTitle = Control.SelectedItem.AttributedTitle;
            // An item with no attributed title starts from its plain Title.
            var attributedString = new NSMutableAttributedString(_coloredItemTitle ?? new NSAttributedString(text));
            var fullRange = new NSRange(0, attributedString.Length);
            // The item's fonts stay; the text colour, paragraph style and offset are laid over them.
            attributedString.AddAttribute(NSStringAttributeKey.ForegroundColor, color, fullRange);
            attributedString.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, fullRange);
            attributedString.AddAttribute(NSStringAttributeKey.BaselineOffset, NSNumber.FromFloat(baselineOffset), fullRange);
            Control.SelectedItem.AttributedTitle = attributedString;
        }

		private class MMNSPopupButton : NSPopUpButton
		{
            private readonly DropDown theElement;
			/// <summary>
			/// Keeps the DropDown it was created for; the SelectItem override simply calls the
			/// base.
			/// </summary>
			public MMNSPopupButton(CGRect frame, bool pullsDown, DropDown element) : base(frame, pullsDown)
			{
                theElement = element;
            }

            public override void SelectItem(nint index)
            {
                base.SelectItem(index);
            }

		}
	}
}
