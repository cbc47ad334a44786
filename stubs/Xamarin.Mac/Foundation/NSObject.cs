// Stand-in for Xamarin.Mac (macOS host): Foundation's NSObject, the registration attributes and
// the basic value objects (strings, numbers, data, arrays, dictionaries).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using ObjCRuntime;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute() { }
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, bool isWrapper) { Name = name; IsWrapper = isWrapper; }
        public string Name { get; set; }
        public bool IsWrapper { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string selector) { Selector = selector; }
        public string Selector { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OutletAttribute : ExportAttribute
    {
        public OutletAttribute() { }
        public OutletAttribute(string name) : base(name) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ActionAttribute : ExportAttribute
    {
        public ActionAttribute() { }
        public ActionAttribute(string selector) : base(selector) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ConnectAttribute : Attribute
    {
        public ConnectAttribute() { }
        public ConnectAttribute(string name) { Name = name; }
        public string Name { get; set; }
    }

    public class NSObjectFlag
    {
        public static readonly NSObjectFlag Empty = new NSObjectFlag();
    }

    public class NSCoder : NSObject
    {
    }

    /// <summary>The root object. It has a handle that Runtime.GetNSObject maps back to it.</summary>
    public class NSObject : INativeObject, IDisposable, IEquatable<NSObject>
    {
        readonly IntPtr handle;

        public NSObject() { handle = HandleTable.NewHandle(this); }
        protected NSObject(NSObjectFlag x) : this() { }
        public NSObject(IntPtr handle) : this(handle, false) { }
        public NSObject(IntPtr handle, bool alloced) { this.handle = handle != IntPtr.Zero ? handle : HandleTable.NewHandle(this); wraps = handle != IntPtr.Zero; }
        [Export("initWithCoder:")]
        public NSObject(NSCoder coder) : this() { }

        readonly bool wraps;

        public IntPtr Handle => handle;
        /// <summary>An object made for an existing handle describes the object behind that handle, as on macOS.</summary>
        public virtual string Description => wraps && Runtime.GetNSObject(handle) is NSObject o && !ReferenceEquals(o, this) ? o.ToString() : GetType().Name;
        public override string ToString() => Description;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }

        public virtual void AwakeFromNib() { }

        public bool Equals(NSObject obj) => ReferenceEquals(this, obj) || (obj != null && IsEqualTo(obj));
        public override bool Equals(object obj) => obj is NSObject o && Equals(o);
        public override int GetHashCode() => ValueHash();
        public bool IsEqual(NSObject anObject) => Equals(anObject);
        internal virtual bool IsEqualTo(NSObject other) => false;
        internal virtual int ValueHash() => handle.GetHashCode();

        // Main thread

        public void InvokeOnMainThread(Action action) => MainLoop.Invoke(action);
        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);
        public void InvokeOnMainThread(Selector sel, NSObject obj) => MainLoop.Invoke(() => PerformSelector(sel, obj));
        public void BeginInvokeOnMainThread(Selector sel, NSObject obj) => MainLoop.Post(() => PerformSelector(sel, obj));

        /// <summary>Calls the method exported under the selector's name (or named like it) on this object.</summary>
        public virtual NSObject PerformSelector(Selector sel) => PerformSelector(sel, null);
        public virtual NSObject PerformSelector(Selector sel, NSObject obj)
        {
            var method = FindExported(sel?.Name);
            if (method == null)
                throw new InvalidOperationException($"{GetType().Name} does not respond to {sel?.Name}");
            var args = method.GetParameters().Length == 0 ? new object[0] : new object[] { obj };
            return method.Invoke(this, args) as NSObject;
        }
        public virtual void PerformSelector(Selector sel, NSObject obj, double delay)
        {
            // This always runs on the main loop. On macOS the delayed perform goes to the calling
            // thread's run loop.
            if (delay <= 0) MainLoop.Post(() => PerformSelector(sel, obj));
            else NSTimer.CreateScheduledTimer(delay, t => PerformSelector(sel, obj));
        }
        public virtual bool RespondsToSelector(Selector sel) => FindExported(sel?.Name) != null;

        MethodInfo FindExported(string selector)
        {
            if (selector == null) return null;
            var plain = selector.TrimEnd(':');
            foreach (var m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var export = m.GetCustomAttribute<ExportAttribute>();
                if (export != null && export.Selector == selector) return m;
                // A method whose name matches the selector without its colons, ignoring case, also
                // answers in this stub. On macOS only methods exported to Objective-C do.
                if (string.Equals(m.Name, plain, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length <= 1) return m;
            }
            return null;
        }

        // Key-value coding

        public virtual NSObject ValueForKey(NSString key)
        {
            var name = key?.ToString();
            if (string.IsNullOrEmpty(name)) return null;
            var p = GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            // An unknown key gives null in this stub. Key-value coding on macOS throws for an
            // undefined key.
            return p != null && p.GetIndexParameters().Length == 0 ? FromObject(p.GetValue(this)) : null;
        }

        public virtual void SetValueForKey(NSObject value, NSString key)
        {
            var p = GetType().GetProperty(key?.ToString() ?? "", BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            // An unknown or read-only key, or a value of the wrong type, is silently ignored here.
            // On macOS an undefined key throws.
            if (p != null && p.CanWrite && (value == null || p.PropertyType.IsInstanceOfType(value)))
                p.SetValue(this, value);
        }

        public NSDictionary GetDictionaryOfValuesFromKeys(NSString[] keys)
        {
            var d = new NSMutableDictionary();
            foreach (var k in keys)
                d[k] = ValueForKey(k) ?? NSNull.Null;
            return d;
        }

        /// <summary>Wraps a plain value: strings become NSString, numbers and booleans NSNumber, null NSNull.</summary>
        public static NSObject FromObject(object obj)
        {
            switch (obj)
            {
                case null: return NSNull.Null;
                case NSObject o: return o;
                case string s: return new NSString(s);
                case bool b: return new NSNumber(b);
                case char c: return new NSNumber((int)c);
                case byte[] bytes: return NSData.FromArray(bytes);
                case Enum e: return NSNumber.FromInt64(Convert.ToInt64(e));
                case nfloat f: return new NSNumber((double)f);
                case float f: return new NSNumber(f);
                case double d: return new NSNumber(d);
                case decimal m: return new NSNumber((double)m);
                case IntPtr p: return new NSNumber((long)p);
                case UIntPtr u: return NSNumber.FromUInt64((ulong)u);
                case ulong ul: return NSNumber.FromUInt64(ul);
                case sbyte or byte or short or ushort or int or uint or long: return NSNumber.FromInt64(Convert.ToInt64(obj, CultureInfo.InvariantCulture));
                case IDictionary dict:
                    var md = new NSMutableDictionary();
                    foreach (DictionaryEntry e in dict) md[FromObject(e.Key)] = FromObject(e.Value);
                    return md;
                case IEnumerable list:
                    return NSArray.FromNSObjects(list.Cast<object>().Select(FromObject).ToArray());
            }
            throw new ArgumentException($"Cannot wrap a {obj.GetType().Name} as an NSObject");
        }

        // Accessibility (kept, not read by anything)

        public virtual string AccessibilityIdentifier { get; set; }
        public virtual string AccessibilityLabel { get; set; }
        public virtual bool AccessibilityEnabled { get; set; } = true;
        public virtual bool AccessibilityExpanded { get; set; }
        public virtual NSObject[] AccessibilityChildren { get; set; } = new NSObject[0];
    }

    public sealed class NSNull : NSObject
    {
        public static readonly NSNull Null = new NSNull();
        NSNull() { }
        public override string Description => "<null>";
    }

    public enum NSStringEncoding : ulong
    {
        ASCIIStringEncoding = 1,
        UTF8 = 4,
        Unicode = 10,
        UTF16BigEndian = 0x90000100,
        UTF16LittleEndian = 0x94000100,
    }

    /// <summary>An immutable string.</summary>
    public class NSString : NSObject, AppKit.INSPasteboardWriting, IComparable
    {
        protected string value;

        public NSString() { value = string.Empty; }
        public NSString(string str) { value = str ?? throw new ArgumentNullException(nameof(str)); }
        public NSString(NSData data, NSStringEncoding encoding) { value = NSString.EncodingOf(encoding).GetString(data?.ToArray() ?? new byte[0]); }
        public NSString(IntPtr handle) : base(handle) { value = (Runtime.GetNSObject(handle) as NSString)?.value ?? string.Empty; }

        public static readonly NSString Empty = new NSString(string.Empty);

        public nint Length => value.Length;
        public override string Description => value;
        public override string ToString() => value;
        internal override bool IsEqualTo(NSObject other) => other is NSString s && s.value == value;
        internal override int ValueHash() => value.GetHashCode();

        public static implicit operator string(NSString str) => str?.ToString();
        public static explicit operator NSString(string str) => str == null ? null : new NSString(str);

        public NSString Replace(NSRange range, NSString replacement)
        {
            var s = value;
            var start = (int)Math.Clamp((long)range.Location, 0, s.Length);
            var len = (int)Math.Clamp((long)range.Length, 0, s.Length - start);
            return new NSString(s.Substring(0, start) + (replacement?.ToString() ?? "") + s.Substring(start + len));
        }

        public NSString Substring(nint start, nint length) => new NSString(value.Substring((int)start, (int)length));
        public NSData Encode(NSStringEncoding enc) => NSData.FromArray(EncodingOf(enc).GetBytes(value));
        public int CompareTo(object obj) => string.CompareOrdinal(value, obj?.ToString());

        public static bool operator ==(NSString a, NSString b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.value == b.value);
        public static bool operator !=(NSString a, NSString b) => !(a == b);
        public override bool Equals(object obj) => obj is NSString s && s.value == value;
        public override int GetHashCode() => value.GetHashCode();

        /// <summary>
        /// Any other encoding falls back to UTF-8 in this stub. Foundation would use the requested
        /// encoding.
        /// </summary>
        internal static Encoding EncodingOf(NSStringEncoding enc) => enc switch
        {
            NSStringEncoding.ASCIIStringEncoding => Encoding.ASCII,
            NSStringEncoding.Unicode => Encoding.Unicode,
            NSStringEncoding.UTF16LittleEndian => Encoding.Unicode,
            NSStringEncoding.UTF16BigEndian => Encoding.BigEndianUnicode,
            _ => Encoding.UTF8,
        };
    }

    public class NSMutableString : NSString
    {
        public NSMutableString() { }
        public NSMutableString(string str) : base(str) { }
        public void Append(NSString str) => value += str?.ToString();
        public void SetString(NSString str) => value = str?.ToString() ?? string.Empty;
        public void Insert(NSString str, nint index) => value = value.Insert((int)index, str?.ToString() ?? "");
        public void DeleteCharacters(NSRange range) => value = value.Remove((int)range.Location, (int)range.Length);
        public void ReplaceCharactersInRange(NSRange range, NSString str) => value = Replace(range, str).ToString();
    }

    /// <summary>A number or boolean.</summary>
    public class NSNumber : NSValue, IComparable
    {
        readonly double number;
        readonly bool isBool, isInteger;
        readonly long integer;

        public NSNumber(bool value) { isBool = true; isInteger = true; integer = value ? 1 : 0; number = integer; }
        public NSNumber(int value) { isInteger = true; integer = value; number = value; }
        public NSNumber(long value) { isInteger = true; integer = value; number = value; }
        public NSNumber(nint value) : this((long)value) { }
        public NSNumber(float value) { number = value; }
        public NSNumber(double value) { number = value; }
        public NSNumber(nfloat value) { number = value; }

        public static NSNumber FromBoolean(bool value) => new NSNumber(value);
        public static NSNumber FromInt32(int value) => new NSNumber(value);
        public static NSNumber FromInt64(long value) => new NSNumber(value);
        /// <summary>
        /// A value above long.MaxValue is stored as a negative long. Int64Value and DoubleValue
        /// then read negative, while a real NSNumber keeps it unsigned.
        /// </summary>
        public static NSNumber FromUInt64(ulong value) => new NSNumber((long)value);
        public static NSNumber FromNInt(nint value) => new NSNumber((long)value);
        public static NSNumber FromNFloat(nfloat value) => new NSNumber(value);
        public static NSNumber FromFloat(float value) => new NSNumber(value);
        public static NSNumber FromDouble(double value) => new NSNumber(value);

        public bool BoolValue => number != 0;
        public int Int32Value => isInteger ? (int)integer : (int)number;
        public uint UInt32Value => (uint)Int64Value;
        public long Int64Value => isInteger ? integer : (long)number;
        public nint NIntValue => (nint)Int64Value;
        public ulong UInt64Value => (ulong)Int64Value;
        public float FloatValue => (float)number;
        public double DoubleValue => number;
        public nfloat NFloatValue => number;
        public string StringValue => isBool ? (integer != 0 ? "1" : "0") : isInteger ? integer.ToString(CultureInfo.InvariantCulture) : number.ToString(CultureInfo.InvariantCulture);
        public override string Description => StringValue;
        public override string ToString() => StringValue;
        internal override bool IsEqualTo(NSObject other) => other is NSNumber n && n.number == number;
        internal override int ValueHash() => number.GetHashCode();
        public int CompareTo(object obj) => obj is NSNumber n ? number.CompareTo(n.number) : 1;

        public static implicit operator NSNumber(bool value) => new NSNumber(value);
        public static implicit operator NSNumber(int value) => new NSNumber(value);
        public static implicit operator NSNumber(long value) => new NSNumber(value);
        public static implicit operator NSNumber(float value) => new NSNumber(value);
        public static implicit operator NSNumber(double value) => new NSNumber(value);
        public static explicit operator bool(NSNumber n) => n.BoolValue;
        public static explicit operator int(NSNumber n) => n.Int32Value;
        public static explicit operator long(NSNumber n) => n.Int64Value;
        public static explicit operator float(NSNumber n) => n.FloatValue;
        public static explicit operator double(NSNumber n) => n.DoubleValue;
    }

    /// <summary>A boxed value: a pointer, an object kept unretained, or geometry.</summary>
    public class NSValue : NSObject
    {
        public NSValue() { }
        public NSValue(IntPtr handle) : base(handle) { }

        public IntPtr PointerValue { get; private set; }
        public NSObject NonretainedObjectValue { get; private set; }
        public CoreGraphics.CGRect CGRectValue { get; private set; }
        public CoreGraphics.CGPoint CGPointValue { get; private set; }
        public CoreGraphics.CGSize CGSizeValue { get; private set; }
        public NSRange RangeValue { get; private set; }

        /// <summary>Boxes a pointer; when the pointer is the handle of a known object, that object is its NonretainedObjectValue.</summary>
        public static NSValue ValueFromPointer(IntPtr ptr) => new NSValue { PointerValue = ptr, NonretainedObjectValue = Runtime.GetNSObject(ptr) };
        public static NSValue ValueFromNonretainedObject(NSObject obj) => new NSValue { NonretainedObjectValue = obj, PointerValue = obj?.Handle ?? IntPtr.Zero };
        public static NSValue FromCGRect(CoreGraphics.CGRect r) => new NSValue { CGRectValue = r };
        public static NSValue FromCGPoint(CoreGraphics.CGPoint p) => new NSValue { CGPointValue = p };
        public static NSValue FromCGSize(CoreGraphics.CGSize s) => new NSValue { CGSizeValue = s };
        public static NSValue FromRange(NSRange r) => new NSValue { RangeValue = r };
    }

    /// <summary>Bytes.</summary>
    public class NSData : NSObject, IEnumerable<byte>
    {
        readonly byte[] bytes;
        public NSData() { bytes = new byte[0]; }
        NSData(byte[] b) { bytes = b; }

        public static NSData FromArray(byte[] buffer) => new NSData((byte[])buffer.Clone());
        public static NSData FromString(string s) => new NSData(Encoding.UTF8.GetBytes(s ?? ""));
        public static NSData FromString(string s, NSStringEncoding encoding) => new NSData(NSString.EncodingOf(encoding).GetBytes(s ?? ""));
        public static NSData FromFile(string path) => System.IO.File.Exists(path) ? new NSData(System.IO.File.ReadAllBytes(path)) : null;
        public static NSData FromStream(System.IO.Stream stream) { var ms = new System.IO.MemoryStream(); stream.CopyTo(ms); return new NSData(ms.ToArray()); }

        public nuint Length => (nuint)bytes.Length;
        public byte[] ToArray() => (byte[])bytes.Clone();
        public System.IO.Stream AsStream() => new System.IO.MemoryStream(bytes, false);
        public override string ToString() => Encoding.UTF8.GetString(bytes);
        public NSString ToString(NSStringEncoding encoding) => new NSString(NSString.EncodingOf(encoding).GetString(bytes));
        /// <summary>
        /// This always returns true and ignores atomically. A failed write throws from
        /// File.WriteAllBytes instead of returning false as on macOS.
        /// </summary>
        public bool Save(string file, bool atomically) { System.IO.File.WriteAllBytes(file, bytes); return true; }
        internal override bool IsEqualTo(NSObject other) => other is NSData d && d.bytes.AsSpan().SequenceEqual(bytes);
        public IEnumerator<byte> GetEnumerator() => ((IEnumerable<byte>)bytes).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => bytes.GetEnumerator();
    }

    /// <summary>An ordered list of objects.</summary>
    public class NSArray : NSObject, IEnumerable<NSObject>
    {
        protected readonly List<NSObject> items = new List<NSObject>();

        public NSArray() { }

        public nuint Count => (nuint)items.Count;

        public static NSArray FromNSObjects(params NSObject[] items)
        {
            var a = new NSArray();
            a.items.AddRange(items.Select(i => i ?? NSNull.Null));
            return a;
        }
        public static NSArray FromStrings(params string[] items) => FromNSObjects(items.Select(s => (NSObject)new NSString(s)).ToArray());
        public static NSArray FromObjects(params object[] items) => FromNSObjects(items.Select(FromObject).ToArray());

        public static T[] ArrayFromHandle<T>(IntPtr handle) where T : class, INativeObject
        {
            var a = Runtime.GetNSObject(handle) as NSArray;
            return a == null ? new T[0] : a.items.Select(i => i as T).ToArray();
        }
        public static T[] FromArray<T>(NSArray weakArray) where T : NSObject => weakArray?.items.Select(i => i as T).ToArray();

        public T GetItem<T>(nuint index) where T : class, INativeObject
        {
            var item = items[(int)index];
            if (item is NSDictionary d && typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(NSDictionary<,>) && !(item is T))
                return (T)typeof(T).GetMethod("From", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { d });
            return item as T;
        }

        /// <summary>Key-value coding on an array gives the array of each item's value for the key.</summary>
        public override NSObject ValueForKey(NSString key) => FromNSObjects(items.Select(i => i.ValueForKey(key) ?? NSNull.Null).ToArray());

        public IEnumerator<NSObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
        public override string Description => "(" + string.Join(", ", items.Select(i => i?.Description)) + ")";
    }

    public class NSMutableArray : NSArray
    {
        public NSMutableArray() { }
        public void Add(NSObject obj) => items.Add(obj ?? NSNull.Null);
        public void RemoveObject(nint index) => items.RemoveAt((int)index);
        public void RemoveAllObjects() => items.Clear();
        public void Insert(NSObject obj, nint index) => items.Insert((int)index, obj ?? NSNull.Null);
    }

    /// <summary>A map from keys to objects.</summary>
    public class NSDictionary : NSObject, IEnumerable<KeyValuePair<NSObject, NSObject>>
    {
        protected readonly Dictionary<NSObject, NSObject> map = new Dictionary<NSObject, NSObject>();
        protected readonly List<NSObject> order = new List<NSObject>();

        public NSDictionary() { }
        public NSDictionary(NSObject key, NSObject value) { Put(key, value); }
        /// <summary>Keys and values alternate: key, value, key, value...</summary>
        public NSDictionary(object first, object second, params object[] args)
        {
            var all = new List<object> { first, second };
            all.AddRange(args);
            for (int i = 0; i + 1 < all.Count; i += 2)
                Put(FromObject(all[i]), FromObject(all[i + 1]));
        }

        public static NSDictionary FromObjectsAndKeys(NSObject[] objects, NSObject[] keys)
        {
            var d = new NSDictionary();
            for (int i = 0; i < Math.Min(objects.Length, keys.Length); i++) d.Put(keys[i], objects[i]);
            return d;
        }
        public static NSDictionary FromObjectsAndKeys(object[] objects, object[] keys) =>
            FromObjectsAndKeys(objects.Select(FromObject).ToArray(), keys.Select(FromObject).ToArray());
        public static NSDictionary FromObjectAndKey(NSObject obj, NSObject key) => new NSDictionary(key, obj);

        internal void Put(NSObject key, NSObject value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (!map.ContainsKey(key)) order.Add(key);
            map[key] = value ?? NSNull.Null;
        }
        internal void Drop(NSObject key)
        {
            if (key != null && map.Remove(key)) order.Remove(key);
        }

        public nuint Count => (nuint)map.Count;
        public NSObject[] Keys => order.ToArray();
        public NSObject[] Values => order.Select(k => map[k]).ToArray();
        public NSObject ObjectForKey(NSObject key) => key != null && map.TryGetValue(key, out var v) ? v : null;
        public bool ContainsKey(NSObject key) => key != null && map.ContainsKey(key);
        public bool TryGetValue(NSObject key, out NSObject value) => map.TryGetValue(key, out value);

        public virtual NSObject this[NSObject key] { get => ObjectForKey(key); set => throw new NotSupportedException("NSDictionary is immutable"); }
        public virtual NSObject this[NSString key] { get => ObjectForKey(key); set => throw new NotSupportedException("NSDictionary is immutable"); }
        public virtual NSObject this[string key] { get => ObjectForKey(new NSString(key)); set => throw new NotSupportedException("NSDictionary is immutable"); }

        public override NSObject ValueForKey(NSString key) => ObjectForKey(key);

        public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator() => order.Select(k => new KeyValuePair<NSObject, NSObject>(k, map[k])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string Description => "{" + string.Join("; ", order.Select(k => $"{k} = {map[k]}")) + "}";
    }

    public class NSMutableDictionary : NSDictionary
    {
        public NSMutableDictionary() { }
        public NSMutableDictionary(NSDictionary other) { foreach (var kv in other) Put(kv.Key, kv.Value); }

        public void Add(NSObject key, NSObject value) => Put(key, value);
        public override void SetValueForKey(NSObject value, NSString key) => Put(key, value);
        public void Remove(NSObject key) => Drop(key);
        public void Clear() { map.Clear(); order.Clear(); }

        public override NSObject this[NSObject key] { get => ObjectForKey(key); set => Put(key, value); }
        public override NSObject this[NSString key] { get => ObjectForKey(key); set => Put(key, value); }
        public override NSObject this[string key] { get => ObjectForKey(new NSString(key)); set => Put(new NSString(key), value); }
    }

    public class NSDictionary<TKey, TValue> : NSDictionary where TKey : class, INativeObject where TValue : class, INativeObject
    {
        public NSDictionary() { }
        public TValue this[TKey key] => base.ObjectForKey(key as NSObject) as TValue;
        public TValue ObjectForKey(TKey key) => base.ObjectForKey(key as NSObject) as TValue;
        internal static NSDictionary<TKey, TValue> From(NSDictionary d)
        {
            var r = new NSDictionary<TKey, TValue>();
            foreach (var kv in d) r.Put(kv.Key, kv.Value);
            return r;
        }
    }

    public struct NSRange : IEquatable<NSRange>
    {
        public nint Location;
        public nint Length;
        public static readonly nint NotFound = nint.MaxValue;
        public NSRange(nint start, nint len) { Location = start; Length = len; }
        public bool Equals(NSRange other) => Location == other.Location && Length == other.Length;
        public override bool Equals(object obj) => obj is NSRange r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(Location, Length);
        public override string ToString() => $"[Location={Location}, Length={Length}]";
    }

    public class NSUrl : NSObject
    {
        public NSUrl(string urlString) { AbsoluteString = urlString; }
        public static NSUrl FromString(string s) => s == null ? null : new NSUrl(s);
        /// <summary>
        /// The path is appended without percent-escaping, unlike the file URL that Foundation
        /// builds.
        /// </summary>
        public static NSUrl FromFilename(string path) => new NSUrl("file://" + path) { Path = path };
        public string AbsoluteString { get; }
        /// <summary>
        /// This is set only by FromFilename and is null for a URL made from a string. On macOS it
        /// is the path part of any URL.
        /// </summary>
        public string Path { get; private set; }
        public override string Description => AbsoluteString;
        internal override bool IsEqualTo(NSObject other) => other is NSUrl u && u.AbsoluteString == AbsoluteString;
    }

    public class NSError : NSObject
    {
        public NSError() { }
        public NSError(NSString domain, nint code) { Domain = domain?.ToString(); Code = code; }
        public string Domain { get; }
        public nint Code { get; }
        /// <summary>
        /// This is a fixed text made of the domain and code. It is not the localized system message
        /// that macOS gives.
        /// </summary>
        public string LocalizedDescription => $"{Domain} error {Code}";
    }

    public class NSDate : NSObject
    {
        public NSDate() : this(DateTime.UtcNow) { }
        NSDate(DateTime utc) { Utc = utc; }
        internal DateTime Utc { get; }
        public static NSDate Now => new NSDate();
        public static NSDate DistantFuture => new NSDate(DateTime.MaxValue);
        public static NSDate DistantPast => new NSDate(DateTime.MinValue);
        public static NSDate FromTimeIntervalSinceNow(double secs) => new NSDate(DateTime.UtcNow.AddSeconds(secs));
        public static explicit operator DateTime(NSDate d) => d.Utc;
        public static explicit operator NSDate(DateTime d) => new NSDate(d.ToUniversalTime());
        public override string Description => Utc.ToString("u");
    }
}
