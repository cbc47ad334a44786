/*
 * Renders the AutoCompleteTextView on macOS as an editable NSComboBox whose list comes from a data
 * source over the element's items. The combo box is not built in OnElementChanged but on the first
 * SizeChanged with a positive width and height, so until then Control is null and property changes
 * are ignored. Typing filters the items and swaps in a new data source. Choosing an entry or
 * ending the edit writes text and the matching item back to the element, while property changes
 * push text, placeholder and an error border onto the control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.UI.Renderers;
using Foundation;
using ObjCRuntime;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: ExportRenderer(typeof(AutoCompleteTextView), typeof(AutoCompleteTextViewRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
	public class AutoCompleteTextViewRenderer : ViewRenderer<AutoCompleteTextView, NSComboBox>
	{
		public AutoCompleteTextViewRenderer()
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<AutoCompleteTextView> e)
		{
			base.OnElementChanged(e);

			if (e.NewElement is not null)
			{
				// The native control is created in this size-change handler rather than here, once
				// the element has a real size.
				e.NewElement.SizeChanged += Element_SizeChanged;
			}
		}

		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			// Changes arriving before the combo box exists are dropped; the current text and
			// placeholder are copied when it is created instead.
			if (Control is null)
			{
				return;
			}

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
				if (Element.HasErrors)
				{
					// Turning on layer backing gives the control a layer, so Control.Layer can be
					// styled below.
					Control.WantsLayer = true;
					// Only reached when HasErrors is true, so the border is always red here;
					// clearing the error removes the border below.
					Control.Layer.BorderColor = (Element.HasErrors ? Color.Red : Color.Transparent).ToCGColor();
					Control.Layer.BorderWidth = 1.5f;
					Control.NeedsDisplay = true;
				}
				else if (Control.Layer is not null)
				{
					// Reached only when a layer already exists, for example after an earlier
					// error; the border is hidden rather than the layer removed.
					Control.Layer.BorderColor = Color.Transparent.ToCGColor();
					Control.Layer.BorderWidth = 0f;
					Control.NeedsDisplay = true;
				}
			}
		}

		/// <summary>
		/// The first size change with a positive width and height builds the combo box; later size
		/// changes reuse it.
		/// </summary>
		private void Element_SizeChanged(object sender, EventArgs e)
		{
			if (Control == null && Element.Width > 0 && Element.Height > 0)
			{
				var width = Element.Width;
				var height = Element.Height;

				// Completes is off because the Changed handler does its own filtering;
				// UsesDataSource makes the box read entries from ComboBoxDataSource.
				var comboBox = new NSComboBox(new CGRect(0, 0, width, height))
				{
					Editable = true,
					Selectable = true,
					Completes = false,
					UsesDataSource = true,
					VisibleItems = 15,
					DataSource = new ComboBoxDataSource(Element.Items.ToList()),
					ItemHeight = 20
				};

				comboBox.SelectionChanged += (s2, e2) =>
				{
					if (comboBox.SelectedIndex >= 0)
					{
						// SelectedIndex refers to the current, possibly filtered, data source, so
						// the item is taken from there and not from Element.Items.
						var selectedItem = (comboBox.DataSource as ComboBoxDataSource)?.Items.ElementAt((int)comboBox.SelectedIndex);
						if (selectedItem != null)
						{
							Element.SelectedItem = selectedItem;
							Element.Text = selectedItem.Text;
							Element.NotifySelectionChanged();
						}
					}
				};

				comboBox.DoCommandBySelector += (NSControl control, NSTextView textView, Selector commandSelector) =>
				{
					var result = false;
					// Return ends editing and is reported as handled, so no newline is inserted;
					// other commands return false and run as usual.
					if (commandSelector == new Selector("insertNewline:"))
					{
						comboBox.EndEditing(null);
						result = true;
					}
					return result;
				};

				comboBox.EditingEnded += (s1, e1) =>
				{
					Element.Text = comboBox.StringValue;

					// Comparison ignores case in the current culture, so "paris" selects an item
					// with Text "Paris"; with no match SelectedItem keeps its old value.
					if ((Element.Items).Any(x => x.Text.Equals(comboBox.StringValue, StringComparison.CurrentCultureIgnoreCase)))
					{
						Element.SelectedItem = Element.Items.FirstOrDefault(x => x.Text.Equals(comboBox.StringValue, StringComparison.CurrentCultureIgnoreCase));
					}
				};

				comboBox.Changed += (s1, e1) =>
				{
					var eventText = comboBox.StringValue;
					if (!string.IsNullOrEmpty(eventText))
					{
						var lowerText = eventText.ToLower();
						var result = new List<AutoCompleteTextView.AutoCompleteDataItem>();
						// Input with a space is compared with each item's ToLowerText entries,
						// other input with its ToLowerTextSplit entries; an item matches when any
						// entry starts with the typed text, and matches are sorted by Text.
						if (lowerText.Contains(" "))
						{
							result = (Element.Items)
							.Where(x => x.ToLowerText.Any(alias => alias.StartsWith(lowerText, StringComparison.CurrentCultureIgnoreCase)))
							.OrderBy(x => x.Text)
							.ToList();
						}
						else
						{
							result = (Element.Items)
							.Where(x => x.ToLowerTextSplit.Any(alias => alias.StartsWith(lowerText, StringComparison.CurrentCultureIgnoreCase)))
							.OrderBy(x => x.Text)
							.ToList();
						}

						// With no matches the data source is cleared so the list is empty, and the
						// expanded accessibility state follows whether there are matches.
						comboBox.DataSource = result.Count > 0 ? new ComboBoxDataSource(result) : null;
						comboBox.ReloadData();
						comboBox.Cell.AccessibilityExpanded = result.Count > 0;

						Element.Text = comboBox.StringValue;

						if ((Element.Items).Any(x => x.Text.Equals(comboBox.StringValue, StringComparison.CurrentCultureIgnoreCase)))
						{
							Element.SelectedItem = Element.Items.FirstOrDefault(x => x.Text.Equals(comboBox.StringValue, StringComparison.CurrentCultureIgnoreCase));
							// Unlike EditingEnded, an exact match while typing also raises
							// NotifySelectionChanged.
							Element.NotifySelectionChanged();
						}
					}
					else
					{
						comboBox.DataSource = new ComboBoxDataSource(Element.Items.OrderBy(x => x.Text).ToList());
						comboBox.ReloadData();
						comboBox.Cell.AccessibilityEnabled = false;
					}
				};

				comboBox.FocusRingType = NSFocusRingType.None;
				comboBox.Cell.FocusRingType = NSFocusRingType.None;

				// Text and placeholder are copied right after, since changes before this point
				// were skipped.
				SetNativeControl(comboBox);
				Control.StringValue = Element.Text ?? string.Empty;
				Control.PlaceholderString = Element.Placeholder ?? string.Empty;
			}
		}

		public class ComboBoxDataSource : NSComboBoxDataSource
		{
			public ComboBoxDataSource(List<AutoCompleteTextView.AutoCompleteDataItem> items)
			{
				Items = items;
			}

			public List<AutoCompleteTextView.AutoCompleteDataItem> Items { get; }

			public override nint ItemCount(NSComboBox comboBox) => (nint)Items.Count();

			public override NSObject ObjectValueForItem(NSComboBox comboBox, nint index)
			{
				return NSObject.FromObject(Items.ElementAt((int)index).Text);
			}

			public override nint IndexOfItem(NSComboBox comboBox, string value)
			{
				// FindIndex returns -1 when no Text equals the value, ignoring case under the
				// invariant culture.
				return Items.FindIndex(n => n.Text.Equals(value, StringComparison.InvariantCultureIgnoreCase));
			}
		}
	}
}
