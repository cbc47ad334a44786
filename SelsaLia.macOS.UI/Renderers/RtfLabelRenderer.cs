/*
 * Shows an RtfLabel as a read-only, unselectable, transparent text field built on the Editor
 * renderer. RawRtf containing "\rtf" is parsed as RTF and resized to the element's FontSize; other
 * text is shown in a fixed font and line height. Ranges added to the element's Highlights
 * collection get a background colour on top of the current text, and that handler is detached on
 * dispose.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using AppKit;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.UI;
using SelsaLia.macOS.UI.Renderers;
using Foundation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: ExportRenderer(typeof(RtfLabel), typeof(RtfLabelRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
	public class RtfLabelRenderer : EditorRenderer
	{
		RtfLabel AElement => Element as RtfLabel;

		protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
		{
			base.OnElementChanged(e);

			if (e.NewElement != null)
			{
				Control.Editable = false;
				Control.Bezeled = false;
				Control.BackgroundColor = NSColor.Clear;                
				Control.Selectable = false;                
				Control.DrawsBackground = false;           
				Control.SetNeedsDisplay();   
				UpdateText();
			}

			// Removing the handler before adding it keeps it attached only once if this runs again
			// for the same element.
			if (AElement != null)
			{
				(AElement.Highlights as ObservableCollection<RtfLabel.Range>).CollectionChanged -= UpdateHighlights;
				(AElement.Highlights as ObservableCollection<RtfLabel.Range>).CollectionChanged += UpdateHighlights;
			}
		}

		/// <summary>
		/// Only a change of the text or its font rebuilds the attributed text, which replaces
		/// highlights added earlier; layout changes keep them.
		/// </summary>
		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == RtfLabel.RawRtfProperty.PropertyName || e.PropertyName == Editor.FontSizeProperty.PropertyName ||
			    e.PropertyName == Editor.FontFamilyProperty.PropertyName || e.PropertyName == Editor.FontAttributesProperty.PropertyName)
				UpdateText();
		}

		private void UpdateHighlights(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Starting from the text as shown keeps earlier highlights; each new range adds a
			// background over its StartIndex and Length.
			var attr = new NSMutableAttributedString(Control.AttributedStringValue);
			foreach (RtfLabel.Range newItem in e.NewItems)
			{
				attr.AddAttribute(NSStringAttributeKey.BackgroundColor, NSColor.FromRgb(170, 216, 255), new NSRange(newItem.StartIndex, newItem.Length));
			}
			Control.AttributedStringValue = attr;
		}

		private void UpdateText()
		{
			// A null RawRtf gives null here, which GetValueOrDefault turns into false, so it
			// reaches the next branch and leaves the field unchanged.
			if ((AElement.RawRtf?.Contains(@"\rtf")).GetValueOrDefault())
			{
				Control.Font = ToNSFont();
				var attr = new NSMutableAttributedString(NSAttributedString.CreateWithRTF(NSData.FromString(AElement.RawRtf), out _));
				attr.BeginEditing();
				// The font at the start of the parsed text is kept by face but reapplied at the
				// element's FontSize over the whole text, so all runs end up in one font and size.
				var nsFont = (NSFont)attr.GetFontAttributes(new NSRange(0, attr.Length))["NSFont"];
				nsFont = NSFont.FromFontName(nsFont.FontName, (nfloat)Element.FontSize);
				attr.AddAttribute(new NSString("NSFont"), nsFont, new NSRange(0, attr.Length));
				attr.EndEditing();
				Control.AttributedStringValue = attr;
			}
			else if (AElement.RawRtf == null)
			{
				return;
			}
			else
			{
				// Plain text ignores the element's font properties and uses size 14 with line
				// height capped at 14 points.
				var paraStyle = new NSMutableParagraphStyle();
				paraStyle.MaximumLineHeight = 14f;
				paraStyle.LineSpacing = 1f;
				var attributesDictionary = new NSMutableDictionary();
				attributesDictionary.Add(NSStringAttributeKey.ParagraphStyle, paraStyle);
				attributesDictionary.Add(NSStringAttributeKey.Font, NSFont.FromFontName("OpenSans", 14f));
				var attributedString = new NSAttributedString(AElement.RawRtf, attributesDictionary);
				Control.AttributedStringValue = attributedString;
			}
		}

		/// <summary>
		/// A set FontFamily is tried first, with bold and italic as descriptor traits, then by name
		/// alone; any exception there is swallowed and a system font with the requested traits is
		/// returned instead.
		/// </summary>
		private NSFont ToNSFont()
		{
			Element.GetValues(Editor.FontFamilyProperty, Editor.FontSizeProperty, Editor.FontAttributesProperty);
			var attributes = Element.FontAttributes;
			var familyName = Element.FontFamily;
			var size = (float)Element.FontSize;
			bool isBold = attributes.HasFlag(FontAttributes.Bold);
			bool isItalic = attributes.HasFlag(FontAttributes.Italic);
			if (familyName != null)
			{
				try
				{
					NSFont nsFont;
					var fontDescriptor = new NSFontDescriptor().FontDescriptorWithFamily(familyName);
					if (isItalic || isBold)
					{
						NSFontSymbolicTraits trait = 0;
						if (isBold)
							trait = trait | NSFontSymbolicTraits.BoldTrait;
						if (isItalic)
							trait = trait | NSFontSymbolicTraits.ItalicTrait;

						fontDescriptor = fontDescriptor.FontDescriptorWithSymbolicTraits(trait);
						nsFont = NSFont.FromDescription(fontDescriptor, size);
						if (nsFont != null)
							return nsFont;
					}

					nsFont = NSFont.FromFontName(familyName, size);
					if (nsFont != null)
						return nsFont;
				}
				catch { }
			}

			if (isBold && isItalic)
			{
				// Size 0 keeps the size already carried by the descriptor from
				// SystemFontOfSize(size).
				return NSFont.FromDescription(
					NSFont.SystemFontOfSize(size).FontDescriptor.FontDescriptorWithSymbolicTraits(
						NSFontSymbolicTraits.ItalicTrait | NSFontSymbolicTraits.BoldTrait), 0);
			}
			if (isItalic)
			{
				return NSFont.FromDescription(
					NSFont.SystemFontOfSize(size).FontDescriptor.FontDescriptorWithSymbolicTraits(
						NSFontSymbolicTraits.ItalicTrait), 0);
			}
			if (isBold)
				return NSFont.BoldSystemFontOfSize(size);
			return NSFont.SystemFontOfSize(size);
		}

		protected override void Dispose(bool disposing)
		{
			// Detaching here stops the collection from calling into a disposed renderer.
			if (disposing && AElement != null)
			{
				(AElement.Highlights as ObservableCollection<RtfLabel.Range>).CollectionChanged -= UpdateHighlights;
			}
			base.Dispose(disposing);
		}
	}
}
