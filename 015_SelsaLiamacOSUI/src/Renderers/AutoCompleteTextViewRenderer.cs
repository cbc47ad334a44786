/*
 * Renders AutoCompleteTextView on macOS as an editable NSComboBox whose list comes from the nested
 * ComboBoxDataSource. The combo box is not built in OnElementChanged but on the element's first
 * size change with positive width and height, and is then passed to SetNativeControl; until that
 * happens OnElementPropertyChanged returns early. While the user types, the Changed handler
 * rebuilds the data source from the items whose words begin with the text, and
 * UpdateSelectionFromText keeps Element.Text and Element.SelectedItem in step with the field.
 * Picking a list row writes that item back to the element and raises NotifySelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AppKit;
using SelsaLia.Core.UI.Element;
using Foundation;
using ObjCRuntime;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI.Renderers
{
    public class AutoCompleteTextViewRenderer : ViewRenderer<AutoCompleteTextView, NSComboBox>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<AutoCompleteTextView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // Only subscribes here; building the native control waits for a usable size
                // because its frame is taken from the element.
                e.NewElement.SizeChanged += Element_SizeChanged;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
            base.OnElementPropertyChanged(sender, e);

            // Property changes that arrive before the first positive size change have no combo box
            // to update, so they are skipped; the later build step copies Text and Placeholder
            // itself.
            if (Control == null)
                return;

            if (e.PropertyName == Entry.TextProperty.PropertyName)
            {
                Control.StringValue = Element.Text ?? string.Empty;
            }

            if (e.PropertyName == Entry.PlaceholderProperty.PropertyName)
            {
                Control.PlaceholderString = Element.Placeholder ?? string.Empty;
            }

            if (e.PropertyName == AutoCompleteTextView.HasErrorsProperty.PropertyName)
            {
                // The border turns red on error and transparent again once HasErrors is cleared.
                if (Element.HasErrors || Control.Layer != null)
                {
                    Control.WantsLayer = true;
                    Control.Layer.BorderColor = Element.HasErrors ? Color.Red.ToCGColor() : Color.Transparent.ToCGColor();
                    Control.Layer.BorderWidth = 1.5f;
                    Control.NeedsDisplay = true;
                }
            }
        }

        private void Element_SizeChanged(object sender, EventArgs e)
        {
            // The first positive size change builds the combo box and passes it to SetNativeControl;
            // later size changes reuse it.
            if (Control == null && Element.Width > 0 && Element.Height > 0)
            {
                var width = Element.Width;
                var height = Element.Height;
                // The frame uses the element's current width and height, for example 200 by 24, so
                // the combo box starts at that size.
                NSComboBox comboBox = new NSComboBox(new CoreGraphics.CGRect(0, 0, width, height));

                comboBox.Editable = true;
                comboBox.Selectable = true;
                // Built-in completion is off; the Changed handler does the matching instead.
                comboBox.Completes = false;
                comboBox.UsesDataSource = true;
                comboBox.VisibleItems = 15;
                // The first list holds Element.Items in their own order; only the empty-text
                // branch of the Changed handler sorts them by Text.
                comboBox.DataSource = new ComboBoxDataSource(Element.Items.ToList());
                comboBox.ItemHeight = 20;
                comboBox.SelectionChanged += (s2, e2) =>
                {
                    if (comboBox.SelectedIndex >= 0)
                    {
                        AutoCompleteTextView.AutoCompleteDataItem selectedItem =
                            (comboBox.DataSource as ComboBoxDataSource)?.Items.ElementAt((int)comboBox.SelectedIndex);

                        if (selectedItem != null)
                        {
                            Element.SelectedItem = selectedItem;
                            Element.Text = selectedItem.Text;
                            Element.NotifySelectionChanged();
                        }
                    }
                };

                comboBox.DoCommandBySelector += (control, textView, commandSelector) =>
                {
                    bool result = false;

                    // Handles only the Return key's insertNewline: command: editing ends and true
                    // marks the command as handled. Other commands return false and keep their
                    // default behaviour.
                    if (commandSelector == new Selector("insertNewline:"))
                    {
                        comboBox.EndEditing(null);
                        result = true;
                    }

                    return result;
                };

                comboBox.EditingEnded += (s1, e1) =>
                {
                    UpdateSelectionFromText(comboBox.StringValue);
                    return;
                };

                comboBox.Changed += (s1, e1) =>
                {
                    var newText = comboBox.StringValue;
                    // Unlike EditingEnded, typing raises NotifySelectionChanged when the text
                    // exactly matches an item, for example "APPLE" against an item "Apple".
                    UpdateSelectionFromText(newText, notifySelection: true);
                    if (!string.IsNullOrEmpty(newText))
                    {
                        string lowerText = newText.ToLower();
                        List<AutoCompleteTextView.AutoCompleteDataItem> filteredItems = new List<AutoCompleteTextView.AutoCompleteDataItem>();
                        // The chosen collection depends on whether the typed text has a space:
                        // "new y" is tested against ToLowerText entries, "new" against
                        // ToLowerTextSplit entries.
                        if (lowerText.Contains(' '))
                        {
                            // filter all items on the text that begins with the lower text
                            filteredItems = Element.Items.Where(x => x.ToLowerText.Any(alias => alias.StartsWith(lowerText, StringComparison.CurrentCultureIgnoreCase)))
                                .OrderBy(x => x.Text).ToList();
                        }
                        else
                        {
                            // filter all items on the each split of the text to match any of them
                            filteredItems = Element.Items.Where(x => x.ToLowerTextSplit.Any(alias => alias.StartsWith(lowerText, StringComparison.CurrentCultureIgnoreCase)))
                                .OrderBy(x => x.Text).ToList();
                        }
                        
                        // With no matches the data source is set to null, so the reloaded list
                        // shows no rows.
                        comboBox.DataSource = filteredItems.Count > 0 ? new ComboBoxDataSource(filteredItems) : null;
                        comboBox.ReloadData();
                        comboBox.Cell.AccessibilityExpanded = filteredItems.Count > 0;
                    }
                    else
                    {
                        // Empty text restores the full item list, sorted by Text.
                        comboBox.DataSource = new ComboBoxDataSource(Element.Items.OrderBy(x=>x.Text).ToList());
                        comboBox.ReloadData();
                        comboBox.Cell.AccessibilityEnabled = false;
                    }
                };

                comboBox.FocusRingType = NSFocusRingType.None;
                comboBox.Cell.FocusRingType = NSFocusRingType.None;

                // Control stays null until this call, so the two lines after it depend on it.
                SetNativeControl(comboBox);

                Control.StringValue = Element.Text ?? string.Empty;
                Control.PlaceholderString = Element.Placeholder ?? string.Empty;
            }
        }

        private void UpdateSelectionFromText(string text, bool notifySelection = false)
        {
            // try to find an exact match on the text value, and update the selection
            var exactMatch = Element.Items?.FirstOrDefault(x => x.Text.Equals(text ?? string.Empty, StringComparison.CurrentCultureIgnoreCase));
            if (exactMatch != null)
            {
                Element.SelectedItem = exactMatch;
                if (notifySelection)
                    Element.NotifySelectionChanged();
            } else
            {
                // Text that matches no item clears any earlier selection.
                Element.SelectedItem = null;
            }

            // The element keeps the text exactly as typed, not the matched item's Text, so "APPLE"
            // stays "APPLE".
            Element.Text = text ?? string.Empty;
        }

        /// <summary>
        /// Exposes a fixed list to the combo box; filtering replaces the whole source instead of
        /// changing this list.
        /// </summary>
        public class ComboBoxDataSource : NSComboBoxDataSource
        {
            public List<AutoCompleteTextView.AutoCompleteDataItem> Items { get; }

            public ComboBoxDataSource(List<AutoCompleteTextView.AutoCompleteDataItem> items)
            {
                Items = items;
            }

            public override nint ItemCount(NSComboBox comboBox)
            {
                return Items.Count();
            }

            public override NSObject ObjectValueForItem(NSComboBox comboBox, nint index)
            {
                return NSObject.FromObject(Items.ElementAt((int)index).Text);
            }

            public override nint IndexOfItem(NSComboBox comboBox, string value)
            {
                // Unlike the selection lookup, this comparison ignores case under the invariant
                // culture; FindIndex returns -1 when nothing matches.
                return Items.FindIndex(n => n.Text.Equals(value, StringComparison.InvariantCultureIgnoreCase));
            }
        }
    }
}
