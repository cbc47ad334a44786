// Stand-in for Xamarin.Mac (macOS host): pasteboards, kept in memory per type.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace AppKit
{
    public interface INSPasteboardWriting { }
    public interface INSPasteboardReading { }

    public class NSPasteboardItem : NSObject, INSPasteboardWriting
    {
        internal readonly Dictionary<string, NSObject> values = new Dictionary<string, NSObject>();

        public string[] Types => values.Keys.ToArray();
        public bool SetStringForType(string str, string type) { values[type] = new NSString(str ?? ""); return true; }
        public bool SetDataForType(NSData data, string type) { values[type] = data; return true; }
        public bool SetPropertyListForType(NSObject propertyList, string type) { values[type] = propertyList; return true; }
        public string GetStringForType(string type) => values.TryGetValue(type, out var v) ? v?.ToString() : null;
        public NSData GetDataForType(string type) => values.TryGetValue(type, out var v) ? v as NSData ?? NSData.FromString(v?.ToString()) : null;
        public NSObject GetPropertyListForType(string type) => values.TryGetValue(type, out var v) ? v : null;
    }

    /// <summary>A pasteboard: one item of values per type. The general pasteboard is shared by the whole process.</summary>
    public class NSPasteboard : NSObject
    {
        /// <summary>
        /// This pasteboard lives only in this process; unlike AppKit, the general pasteboard is not
        /// shared with other apps.
        /// </summary>
        static readonly NSPasteboard general = new NSPasteboard("Apple CFPasteboard general");
        static readonly NSPasteboard drag = new NSPasteboard("Apple CFPasteboard drag");
        readonly Dictionary<string, NSObject> values = new Dictionary<string, NSObject>();
        readonly List<string> order = new List<string>();

        NSPasteboard(string name) { Name = name; }

        public static NSPasteboard GeneralPasteboard => general;
        public static NSPasteboard DragPasteboard => drag;
        /// <summary>
        /// Any name other than the drag pasteboard's returns the general one, whereas AppKit
        /// returns or creates a pasteboard with that name.
        /// </summary>
        public static NSPasteboard FromName(string name) => name == drag.Name ? drag : general;

        public static readonly NSString NSPasteboardTypeString = new NSString("public.utf8-plain-text");
        public static readonly NSString NSPasteboardTypeHTML = new NSString("public.html");
        public static readonly NSString NSPasteboardTypeRTF = new NSString("public.rtf");
        public static readonly NSString NSPasteboardTypeRTFD = new NSString("com.apple.flat-rtfd");
        public static readonly NSString NSPasteboardTypePNG = new NSString("public.png");
        public static readonly NSString NSPasteboardTypeTIFF = new NSString("public.tiff");
        public static readonly NSString NSPasteboardTypeUrl = new NSString("public.url");
        public static readonly NSString NSPasteboardTypeFileUrl = new NSString("public.file-url");
        public static readonly NSString NSStringType = NSPasteboardTypeString;

        public string Name { get; }
        public nint ChangeCount { get; private set; }
        public string[] Types { get { lock (values) return order.ToArray(); } }

        void Put(string type, NSObject value)
        {
            lock (values)
            {
                if (!values.ContainsKey(type)) order.Add(type);
                values[type] = value;
            }
        }

        NSObject Get(string type)
        {
            lock (values) return type != null && values.TryGetValue(type, out var v) ? v : null;
        }

        public nint ClearContents()
        {
            lock (values) { values.Clear(); order.Clear(); }
            return ++ChangeCount;
        }

        public nint DeclareTypes(string[] newTypes, NSObject newOwner)
        {
            ClearContents();
            lock (values) foreach (var t in newTypes ?? new string[0]) if (!order.Contains(t)) order.Add(t);
            return ChangeCount;
        }

        public nint AddTypes(string[] newTypes, NSObject newOwner)
        {
            lock (values) foreach (var t in newTypes ?? new string[0]) if (!order.Contains(t)) order.Add(t);
            return ChangeCount;
        }

        public bool SetStringForType(string str, string type) { Put(type, str == null ? null : new NSString(str)); return true; }
        public bool SetDataForType(NSData data, string type) { Put(type, data); return true; }
        public bool SetPropertyListForType(NSObject plist, string type) { Put(type, plist); return true; }

        public string GetStringForType(string type)
        {
            var v = Get(type);
            return v is NSData d ? d.ToString() : v?.ToString();
        }
        public NSData GetDataForType(string type)
        {
            var v = Get(type);
            return v as NSData ?? (v == null ? null : NSData.FromString(v.ToString()));
        }
        public NSObject GetPropertyListForType(string type) => Get(type);

        /// <summary>
        /// A type counts only once a value has been set for it, so types that are only declared are
        /// not found, unlike AppKit.
        /// </summary>
        public string GetAvailableTypeFromArray(string[] types) => types?.FirstOrDefault(t => Get(t) != null);
        public bool CanReadItemWithDataConformingToTypes(string[] utiTypes) => GetAvailableTypeFromArray(utiTypes) != null;

        /// <summary>Writes strings as plain text and pasteboard items type by type.</summary>
        public bool WriteObjects(INSPasteboardWriting[] objects)
        {
            foreach (var o in objects ?? new INSPasteboardWriting[0])
            {
                if (o is NSPasteboardItem item) WriteItem(item);
                else if (o is NSString s) Put(NSPasteboardTypeString, s);
                else if (o is NSObject n) Put(NSPasteboardTypeString, new NSString(n.ToString()));
            }
            ChangeCount++;
            return true;
        }

        internal void WriteItem(NSPasteboardItem item)
        {
            foreach (var kv in item.values) Put(kv.Key, kv.Value);
        }

        public NSPasteboardItem[] PasteboardItems
        {
            get
            {
                var item = new NSPasteboardItem();
                lock (values) foreach (var kv in values) item.values[kv.Key] = kv.Value;
                return item.values.Count == 0 ? new NSPasteboardItem[0] : new[] { item };
            }
        }
    }
}
