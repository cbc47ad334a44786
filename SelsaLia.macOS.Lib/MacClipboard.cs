/*
 * Bridges the app's clipboard interface to the macOS general pasteboard. Single strings use the
 * standard pasteboard types, picked through a TextDataFormat lookup table. SetData and GetData
 * store plain text, RTF and HTML together under the custom "DynamicClipboard" type, as an array
 * holding one dictionary keyed by pasteboard type. Both methods pass the strings through
 * MacClipboardData, which keeps them compressed in memory.
 */
using AppKit;
using ApplicationInterfaceLib.Core;
using DesktopDictation;
using DesktopDictation.DictationTarget;
using Foundation;
using System.Collections.Generic;


using ICompressedClipboardData = ApplicationInterfaceLib.Core.CompressedClipboardData;

namespace SelsaLia.macOS.Lib
{
    /// <summary>
    /// Interface for clipboard
    /// </summary>
    public class MacClipboard : IClipboard
    {

        /// <summary>
        /// Text, UnicodeText and OemText all map to the same plain-string type, so any of the three
        /// reads or writes the same pasteboard entry. A format missing from this table makes the
        /// indexer throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<TextDataFormat, NSString> PasteboardTextDataFormatMap =
            new Dictionary<TextDataFormat, NSString>
            {
                {TextDataFormat.Text, NSPasteboard.NSPasteboardTypeString},
                {TextDataFormat.Html, NSPasteboard.NSPasteboardTypeHTML},
                {TextDataFormat.Rtf, NSPasteboard.NSPasteboardTypeRTF},
                {TextDataFormat.UnicodeText, NSPasteboard.NSPasteboardTypeString},
                {TextDataFormat.OemText, NSPasteboard.NSPasteboardTypeString}
            };

        public void Clear()
        {
            NSPasteboard.GeneralPasteboard.ClearContents();
        }

        /// <summary>
        /// Get All clipboard data
        /// </summary>
        public ICompressedClipboardData GetData()
        {
            var generalPasteboard = NSPasteboard.GeneralPasteboard;
            // Only data stored under the custom type is read, so text put on the pasteboard
            // without that type gives null here.
            var propertyListForType = generalPasteboard.GetPropertyListForType("DynamicClipboard");
            if (propertyListForType == null)
                return null;

            // The stored property list is an array of one dictionary, so asking it for values by
            // key gives, for each key, an array holding that key's value from each element.
            var dataDictionary = propertyListForType.GetDictionaryOfValuesFromKeys(new NSString[]
            {
                new NSString((string)PasteboardTextDataFormatMap[TextDataFormat.Text]),
                new NSString((string)PasteboardTextDataFormatMap[TextDataFormat.Html]),
                new NSString((string)PasteboardTextDataFormatMap[TextDataFormat.Rtf])
            });

            var plainTextResult = (NSArray)dataDictionary[PasteboardTextDataFormatMap[TextDataFormat.Text]];
            var rtfResult = (NSArray)dataDictionary[PasteboardTextDataFormatMap[TextDataFormat.Rtf]];
            var htmlResult = (NSArray)dataDictionary[PasteboardTextDataFormatMap[TextDataFormat.Html]];
            // Only the first element is used. A value that is not an NSString, such as the
            // placeholder Foundation uses for a key absent from the dictionary, becomes null
            // through the as cast.
            var plainTextValue = plainTextResult.Count > 0 ? plainTextResult.GetItem<NSObject>(0) as NSString : null;
            var rtfValue = rtfResult.Count > 0 ? rtfResult.GetItem<NSObject>(0) as NSString : null;
            var htmlValue = htmlResult.Count > 0 ? htmlResult.GetItem<NSObject>(0) as NSString : null;

            // MacClipboardData compresses each string before it is wrapped in the returned
            // CompressedClipboardData, and null values stay null.
            var clipboardData = new MacClipboardData();
            clipboardData.SetPlainText((string)plainTextValue);
            clipboardData.SetRtf((string)rtfValue);
            clipboardData.SetHtml((string)htmlValue);

            return new ApplicationInterfaceLib.Core.CompressedClipboardData(clipboardData);
        }

        /// <summary>
        /// Retrieves text from the clipboard for the specified TextDataFormat type
        /// </summary>
        /// <param name="format">The text format</param>
        public string GetText(TextDataFormat format)
        {
            return NSPasteboard.GeneralPasteboard.GetStringForType(PasteboardTextDataFormatMap[format]);
        }

        /// <summary>
        /// Sets custom clipboard data
        /// </summary>
        /// <remarks>
        /// This is a convenience method which will create a temporary ClipboardData object
        /// </remarks>
        public void SetData(ICompressedClipboardData data)
        {
            var pasteboard = NSPasteboard.GeneralPasteboard;
            // Clearing the pasteboard and declaring only the custom type leaves just the
            // "DynamicClipboard" entry written at the end of this method.
            pasteboard.ClearContents();
            pasteboard.DeclareTypes(new[] { "DynamicClipboard" }, null);

            var clipboardData = new MacClipboardData();

            // Formats that are null, empty or only whitespace are skipped, so they are absent from
            // the stored dictionary and come back as null from GetData.
            if (!string.IsNullOrWhiteSpace(data.GetPlainText()))
            {
                clipboardData.SetData(ClipboardDataFormat.Text, data.GetPlainText());
            }

            if (!string.IsNullOrWhiteSpace(data.GetRtf()))
            {
                clipboardData.SetData(ClipboardDataFormat.Rtf, data.GetRtf());
            }

            if (!string.IsNullOrWhiteSpace(data.GetHtml()))
            {
                clipboardData.SetData(ClipboardDataFormat.Html, data.GetHtml());
            }

            var formatEntries = new NSMutableDictionary();
            // The getters decompress, so the dictionary holds the original strings under the
            // standard pasteboard type names.
            if (clipboardData.GetPlainText() != null)
            {
                formatEntries.Add(PasteboardTextDataFormatMap[TextDataFormat.Text], NSObject.FromObject(clipboardData.GetPlainText()));
            }

            if (clipboardData.GetRtf() != null)
            {
                formatEntries.Add(PasteboardTextDataFormatMap[TextDataFormat.Rtf], NSObject.FromObject(clipboardData.GetRtf()));
            }

            if (clipboardData.GetHtml() != null)
            {
                formatEntries.Add(PasteboardTextDataFormatMap[TextDataFormat.Html], NSObject.FromObject(clipboardData.GetHtml()));
            }

            // The one-element array is the shape GetData expects.
            var dictionaryArray = NSArray.FromNSObjects(formatEntries);
            NSPasteboard.GeneralPasteboard.SetPropertyListForType(dictionaryArray, "DynamicClipboard");
        }

        /// <summary>
        /// Sets text into the clipboard
        /// </summary>
        /// <param name="text">The text</param>
        /// <param name="format">The text format</param>
        public void SetText(string text, TextDataFormat format)
        {
            // WriteObjects puts the text on the pasteboard as a plain string. SetStringForType
            // then also stores it under the mapped type, so for Html or Rtf the same text appears
            // under that type as well.
            NSPasteboard.GeneralPasteboard.ClearContents();
            NSPasteboard.GeneralPasteboard.WriteObjects(new INSPasteboardWriting[] { new NSString(text) });
            NSPasteboard.GeneralPasteboard.SetStringForType(text, PasteboardTextDataFormatMap[format]);
        }
    }
}
