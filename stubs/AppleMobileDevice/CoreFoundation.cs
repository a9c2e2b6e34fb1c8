// Stand-in for Apple Mobile Device Support (iTunesMobileDevice, CoreFoundation, AirTrafficHost) and the
// iPhones behind it. This part plays CoreFoundation: CF objects are handles (real unmanaged blocks) kept in
// a table with retain counts; property lists in and out go through plist-cil.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Claunia.PropertyList;

namespace IPhoneConnector
{
    public static partial class AppleMobileDeviceAPI
    {
        private const int StringTypeID = 7, DictionaryTypeID = 18, ArrayTypeID = 19, DataTypeID = 20,
            BooleanTypeID = 21, NumberTypeID = 22, WriteStreamTypeID = 38, DateTypeID = 42;
        private static readonly DateTime CFEpoch = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly object cfLock = new object();
        private static readonly Dictionary<long, CFObject> cfTable = new Dictionary<long, CFObject>();

        public static readonly IntPtr kCFAllocatorDefault = IntPtr.Zero;
        public static readonly IntPtr kCFBooleanTrue = Immortal(new CFBoolean { Value = true });
        public static readonly IntPtr kCFBooleanFalse = Immortal(new CFBoolean { Value = false });
        public static readonly IntPtr kCFStreamPropertyDataWritten = Immortal(new CFString("kCFStreamPropertyDataWritten"));
        public static readonly IntPtr kCFTypeArrayCallBacks = Marshal.AllocHGlobal(5 * IntPtr.Size);
        public static readonly IntPtr kCFTypeDictionaryKeyCallBacks = Marshal.AllocHGlobal(6 * IntPtr.Size);
        public static readonly IntPtr kCFTypeDictionaryValueCallBacks = Marshal.AllocHGlobal(5 * IntPtr.Size);

        /// <summary>A CF object; its handle is an unmanaged block of BlockSize bytes.</summary>
        internal abstract class CFObject
        {
            public IntPtr Handle;
            public int RetainCount = 1;
            public bool Immortal;
            public abstract int TypeID { get; }
            public virtual int BlockSize => 16;
            public virtual void FillBlock() { }
            public virtual void Free() { }
        }

        internal sealed class CFString : CFObject
        {
            public readonly string Text;
            private readonly byte[] ansi;
            public IntPtr Chars;
            public CFString(string text) { Text = text; ansi = Encoding.UTF8.GetBytes(text); }
            public override int TypeID => StringTypeID;
            // The text sits at offset 9, NUL-terminated (Mono's "ANSI" is UTF-8).
            public override int BlockSize => 9 + ansi.Length + 1;
            public override void FillBlock() => Marshal.Copy(ansi, 0, Handle + 9, ansi.Length);
            public override void Free() { if (Chars != IntPtr.Zero) Marshal.FreeHGlobal(Chars); }
        }

        internal sealed class CFNumber : CFObject
        {
            public CFNumberType Type;
            public byte[] Raw;
            public override int TypeID => NumberTypeID;
        }

        internal sealed class CFBoolean : CFObject
        {
            public bool Value;
            public override int TypeID => BooleanTypeID;
        }

        internal sealed class CFDate : CFObject
        {
            public double At;
            public override int TypeID => DateTypeID;
        }

        internal sealed class CFData : CFObject
        {
            public IntPtr Bytes;
            public int Length, Capacity;
            public override int TypeID => DataTypeID;
            public void Append(IntPtr source, int count)
            {
                if (Bytes == IntPtr.Zero || Length + count > Capacity)
                {
                    Capacity = Math.Max(Math.Max(16, Capacity * 2), Length + count);
                    Bytes = Bytes == IntPtr.Zero ? Marshal.AllocHGlobal(Capacity) : Marshal.ReAllocHGlobal(Bytes, (IntPtr)Capacity);
                }
                if (count <= 0) return;
                byte[] tmp = new byte[count];
                Marshal.Copy(source, tmp, 0, count);
                Marshal.Copy(tmp, 0, Bytes + Length, count);
                Length += count;
            }
            public byte[] ToArray()
            {
                byte[] result = new byte[Length];
                if (Length > 0) Marshal.Copy(Bytes, result, 0, Length);
                return result;
            }
            public override void Free() { if (Bytes != IntPtr.Zero) Marshal.FreeHGlobal(Bytes); }
        }

        internal sealed class CFArray : CFObject
        {
            public readonly List<IntPtr> Items = new List<IntPtr>();
            public override int TypeID => ArrayTypeID;
            public override void Free() => Items.ForEach(CFRelease);
        }

        internal sealed class CFDictionary : CFObject
        {
            public readonly List<IntPtr> Keys = new List<IntPtr>(), Values = new List<IntPtr>();
            public override int TypeID => DictionaryTypeID;
            public int IndexOf(IntPtr key) => Keys.FindIndex(k => KeyEquals(k, key));
            public override void Free()
            {
                Keys.ForEach(CFRelease);
                Values.ForEach(CFRelease);
            }
        }

        internal sealed class CFWriteStream : CFObject
        {
            public readonly MemoryStream Buffer = new MemoryStream();
            public bool IsOpen;
            public override int TypeID => WriteStreamTypeID;
        }

        internal static IntPtr Register(CFObject obj)
        {
            obj.Handle = Marshal.AllocHGlobal(obj.BlockSize);
            Marshal.Copy(new byte[obj.BlockSize], 0, obj.Handle, obj.BlockSize);
            Marshal.WriteInt32(obj.Handle, obj.TypeID);
            obj.FillBlock();
            lock (cfLock) cfTable[obj.Handle.ToInt64()] = obj;
            return obj.Handle;
        }

        private static IntPtr Immortal(CFObject obj)
        {
            obj.Immortal = true;
            return Register(obj);
        }

        internal static T Get<T>(IntPtr handle) where T : CFObject
        {
            lock (cfLock) return cfTable.TryGetValue(handle.ToInt64(), out CFObject obj) ? obj as T : null;
        }

        public static IntPtr CFRetain(IntPtr cf)
        {
            lock (cfLock)
            {
                if (cfTable.TryGetValue(cf.ToInt64(), out CFObject obj) && !obj.Immortal) obj.RetainCount++;
            }
            return cf;
        }

        /// <summary>At a retain count of zero the block is freed and the children are released.</summary>
        public static void CFRelease(IntPtr cf)
        {
            CFObject obj;
            lock (cfLock)
            {
                if (!cfTable.TryGetValue(cf.ToInt64(), out obj) || obj.Immortal || --obj.RetainCount > 0) return;
                cfTable.Remove(cf.ToInt64());
            }
            obj.Free();
            Marshal.FreeHGlobal(cf);
        }

        public static void CFRelease(long cf) => CFRelease(new IntPtr(cf));
        public static int CFGetTypeID(IntPtr cf) => Get<CFObject>(cf)?.TypeID ?? 0;
        public static int CFStringGetTypeID() => StringTypeID;
        public static int CFNumberGetTypeID() => NumberTypeID;
        public static int CFBooleanGetTypeID() => BooleanTypeID;
        public static int CFDateGetTypeID() => DateTypeID;
        public static int CFDataGetTypeID() => DataTypeID;
        public static int CFArrayGetTypeID() => ArrayTypeID;
        public static int CFDictionaryGetTypeID() => DictionaryTypeID;

        private static bool KeyEquals(IntPtr a, IntPtr b)
        {
            if (a == b) return true;
            CFString sa = Get<CFString>(a), sb = Get<CFString>(b);
            if (sa != null || sb != null) return sa?.Text == sb?.Text && sa != null && sb != null;
            CFNumber na = Get<CFNumber>(a), nb = Get<CFNumber>(b);
            return na != null && nb != null && NumberAsDouble(na) == NumberAsDouble(nb);
        }

        public static IntPtr StringToCFString(string value) => value == null ? IntPtr.Zero : Register(new CFString(value));
        public static int CFStringGetLength(IntPtr theString) => Get<CFString>(theString)?.Text.Length ?? 0;

        /// <summary>Pointer to an unmanaged UTF-16 copy of the text, valid until the string is released.</summary>
        public static IntPtr CFStringGetCharactersPtr(IntPtr theString)
        {
            CFString s = Get<CFString>(theString);
            if (s == null) return IntPtr.Zero;
            lock (s)
            {
                if (s.Chars == IntPtr.Zero)
                {
                    s.Chars = Marshal.AllocHGlobal(s.Text.Length * 2 + 2);
                    Marshal.Copy((s.Text + "\0").ToCharArray(), 0, s.Chars, s.Text.Length + 1);
                }
                return s.Chars;
            }
        }

        public static void CFStringGetCharacters(IntPtr theString, CFRange range, IntPtr buffer)
        {
            CFString s = Get<CFString>(theString);
            if (s == null || buffer == IntPtr.Zero) return;
            int start = (int)Math.Max(0, Math.Min(range.location, s.Text.Length));
            int count = (int)Math.Max(0, Math.Min(range.length, s.Text.Length - start));
            Marshal.Copy(s.Text.ToCharArray(start, count), 0, buffer, count);
        }

        public static IntPtr CFDateCreate(IntPtr allocator, double at) => Register(new CFDate { At = at });
        public static double CFDateGetAbsoluteTime(IntPtr theDate) => Get<CFDate>(theDate)?.At ?? 0;

        private static int NumberSize(CFNumberType type)
        {
            switch (type)
            {
                case CFNumberType.kCFNumberSInt8Type:
                case CFNumberType.kCFNumberCharType:
                    return 1;
                case CFNumberType.kCFNumberSInt16Type:
                case CFNumberType.kCFNumberShortType:
                    return 2;
                case CFNumberType.kCFNumberSInt64Type:
                case CFNumberType.kCFNumberLongLongType:
                case CFNumberType.kCFNumberFloat64Type:
                case CFNumberType.kCFNumberDoubleType:
                    return 8;
                case CFNumberType.kCFNumberCFIndexType:
                case CFNumberType.kCFNumberNSIntegerType:
                case CFNumberType.kCFNumberCGFloatType:
                    return IntPtr.Size;
                default:
                    // SInt32, Float32, Int, Float, and Long (4 bytes in the Windows ABI of iTunes).
                    return 4;
            }
        }

        private static bool IsFloatType(CFNumberType type) => type == CFNumberType.kCFNumberFloat32Type || type == CFNumberType.kCFNumberFloat64Type
            || type == CFNumberType.kCFNumberFloatType || type == CFNumberType.kCFNumberDoubleType || type == CFNumberType.kCFNumberCGFloatType;

        private static bool IsNumberType(int type) => type >= (int)CFNumberType.kCFNumberSInt8Type && type <= (int)CFNumberType.kCFNumberCGFloatType;

        /// <summary>Keeps the declared type and that type's bytes, read from the caller's value.</summary>
        private static IntPtr CreateNumber(CFNumberType type, byte[] source)
        {
            if (!IsNumberType((int)type)) return IntPtr.Zero;
            byte[] raw = new byte[NumberSize(type)];
            Array.Copy(source, raw, Math.Min(raw.Length, source.Length));
            return Register(new CFNumber { Type = type, Raw = raw });
        }

        private static long NumberAsLong(CFNumber n) => n.Raw.Length == 1 ? (sbyte)n.Raw[0] : n.Raw.Length == 2 ? BitConverter.ToInt16(n.Raw, 0)
            : n.Raw.Length == 4 ? BitConverter.ToInt32(n.Raw, 0) : BitConverter.ToInt64(n.Raw, 0);

        private static double NumberAsDouble(CFNumber n) => !IsFloatType(n.Type) ? NumberAsLong(n)
            : n.Raw.Length == 4 ? BitConverter.ToSingle(n.Raw, 0) : BitConverter.ToDouble(n.Raw, 0);

        public static IntPtr CFNumberCreate(IntPtr allocator, CFNumberType theType, IntPtr valuePtr)
        {
            if (valuePtr == IntPtr.Zero || !IsNumberType((int)theType)) return IntPtr.Zero;
            byte[] raw = new byte[NumberSize(theType)];
            Marshal.Copy(valuePtr, raw, 0, raw.Length);
            return CreateNumber(theType, raw);
        }

        public static IntPtr CFNumberCreate_1(IntPtr allocator, CFNumberType theType, ref short valuePtr) => CreateNumber(theType, BitConverter.GetBytes(valuePtr));
        public static IntPtr CFNumberCreate_2(IntPtr allocator, CFNumberType theType, ref int valuePtr) => CreateNumber(theType, BitConverter.GetBytes(valuePtr));
        public static IntPtr CFNumberCreate_3(IntPtr allocator, CFNumberType theType, ref long valuePtr) => CreateNumber(theType, BitConverter.GetBytes(valuePtr));
        public static IntPtr CFNumberCreate_4(IntPtr allocator, CFNumberType theType, ref float valuePtr) => CreateNumber(theType, BitConverter.GetBytes(valuePtr));
        public static IntPtr CFNumberCreate_5(IntPtr allocator, CFNumberType theType, ref double valuePtr) => CreateNumber(theType, BitConverter.GetBytes(valuePtr));
        public static int CFNumberGetType(IntPtr number) => (int)(Get<CFNumber>(number)?.Type ?? 0);

        /// <summary>Converts the number to theType's bytes (8, zero-padded); false when that loses information, like Apple's.</summary>
        private static bool NumberGetValue<T>(IntPtr number, int theType, ref T value, Func<byte[], int, T> read)
        {
            byte[] bytes = new byte[8];
            CFNumber n = Get<CFNumber>(number);
            bool exact = false;
            if (n != null && IsNumberType(theType))
            {
                CFNumberType type = (CFNumberType)theType;
                int size = NumberSize(type);
                double d = NumberAsDouble(n);
                byte[] result;
                if (IsFloatType(type))
                {
                    result = size == 4 ? BitConverter.GetBytes((float)d) : BitConverter.GetBytes(d);
                    exact = double.IsNaN(d) || (size == 4 ? (double)(float)d == d : (!IsFloatType(n.Type) ? (long)d == NumberAsLong(n) : true));
                }
                else
                {
                    long l = IsFloatType(n.Type) ? (long)Math.Max(long.MinValue, Math.Min(long.MaxValue, d)) : NumberAsLong(n);
                    long min = size == 8 ? long.MinValue : -(1L << (size * 8 - 1)), max = size == 8 ? long.MaxValue : (1L << (size * 8 - 1)) - 1;
                    exact = l >= min && l <= max && (!IsFloatType(n.Type) || l == d);
                    result = BitConverter.GetBytes(Math.Max(min, Math.Min(max, l)));
                }
                Array.Copy(result, bytes, size);
            }
            value = read(bytes, 0);
            return exact;
        }

        public static bool CFNumberGetValue(IntPtr number, int theType, ref float valuePtr) => NumberGetValue(number, theType, ref valuePtr, BitConverter.ToSingle);
        public static bool CFNumberGetValue_1(IntPtr number, int theType, ref long valuePtr) => NumberGetValue(number, theType, ref valuePtr, BitConverter.ToInt64);
        public static bool CFNumberGetValue_2(IntPtr number, int theType, ref int valuePtr) => NumberGetValue(number, theType, ref valuePtr, BitConverter.ToInt32);
        public static bool CFNumberGetValue_3(IntPtr number, int theType, ref double valuePtr) => NumberGetValue(number, theType, ref valuePtr, BitConverter.ToDouble);

        public static IntPtr CFDataCreate(IntPtr allocator, IntPtr bytes, int length)
        {
            CFData data = new CFData();
            data.Append(bytes, bytes == IntPtr.Zero ? 0 : Math.Max(0, length));
            return Register(data);
        }

        public static IntPtr CFDataCreateMutable(IntPtr allocator, int capacity) => CFDataCreate(allocator, IntPtr.Zero, 0);

        public static void CFDataAppendBytes(IntPtr theData, IntPtr bytes, uint length)
        {
            CFData data = Get<CFData>(theData);
            if (data == null || bytes == IntPtr.Zero) return;
            lock (data) data.Append(bytes, (int)length);
        }

        /// <summary>Unmanaged bytes that stay valid until the data is released or appended to.</summary>
        public static IntPtr CFDataGetBytePtr(IntPtr theData) => Get<CFData>(theData)?.Bytes ?? IntPtr.Zero;
        public static int CFDataGetLength(IntPtr theData) => Get<CFData>(theData)?.Length ?? 0;

        public static IntPtr CFArrayCreateMutable(IntPtr allocator, int capacity, IntPtr callBacks) => Register(new CFArray());
        public static int CFArrayGetCount(IntPtr theArray) => Get<CFArray>(theArray)?.Items.Count ?? 0;

        /// <summary>Retains the value (kCFTypeArrayCallBacks); a zero value is not added.</summary>
        public static void CFArrayAppendValue(IntPtr theArray, IntPtr value)
        {
            CFArray array = Get<CFArray>(theArray);
            if (array == null || value == IntPtr.Zero) return;
            lock (array) array.Items.Add(CFRetain(value));
        }

        public static IntPtr CFArrayGetValueAtIndex(IntPtr theArray, int index)
        {
            CFArray array = Get<CFArray>(theArray);
            return array == null || index < 0 || index >= array.Items.Count ? IntPtr.Zero : array.Items[index];
        }

        /// <summary>Writes the handles of the range into values, IntPtr.Size apart.</summary>
        public static void CFArrayGetValues(IntPtr theArray, CFRange range, IntPtr values)
        {
            CFArray array = Get<CFArray>(theArray);
            if (array == null || values == IntPtr.Zero) return;
            lock (array)
            {
                for (int i = 0; i < range.length && range.location + i < array.Items.Count; i++)
                {
                    Marshal.WriteIntPtr(values, i * IntPtr.Size, array.Items[(int)range.location + i]);
                }
            }
        }

        public static IntPtr CFDictionaryCreateMutable(IntPtr allocator, int capacity, IntPtr keyCallBacks, IntPtr valueCallBacks) => Register(new CFDictionary());
        public static int CFDictionaryGetCount(IntPtr theDict) => Get<CFDictionary>(theDict)?.Keys.Count ?? 0;

        /// <summary>Adds the pair if the key is absent (retaining both).</summary>
        public static void CFDictionaryAddValue(IntPtr theDict, IntPtr key, IntPtr value)
        {
            CFDictionary dict = Get<CFDictionary>(theDict);
            if (dict == null || key == IntPtr.Zero || value == IntPtr.Zero) return;
            lock (dict)
            {
                if (dict.IndexOf(key) >= 0) return;
                dict.Keys.Add(CFRetain(key));
                dict.Values.Add(CFRetain(value));
            }
        }

        public static IntPtr CFDictionaryGetValue(IntPtr theDict, IntPtr key)
        {
            CFDictionary dict = Get<CFDictionary>(theDict);
            if (dict == null) return IntPtr.Zero;
            lock (dict)
            {
                int i = dict.IndexOf(key);
                return i < 0 ? IntPtr.Zero : dict.Values[i];
            }
        }

        /// <summary>Writes key and value handles into the buffers (either may be zero), IntPtr.Size apart.</summary>
        public static void CFDictionaryGetKeysAndValues(IntPtr theDict, IntPtr keys, IntPtr values)
        {
            CFDictionary dict = Get<CFDictionary>(theDict);
            if (dict == null) return;
            lock (dict)
            {
                for (int i = 0; i < dict.Keys.Count; i++)
                {
                    if (keys != IntPtr.Zero) Marshal.WriteIntPtr(keys, i * IntPtr.Size, dict.Keys[i]);
                    if (values != IntPtr.Zero) Marshal.WriteIntPtr(values, i * IntPtr.Size, dict.Values[i]);
                }
            }
        }

        public static IntPtr CFWriteStreamCreateWithAllocatedBuffers(IntPtr alloc, IntPtr bufferAllocator) => Register(new CFWriteStream());

        public static bool CFWriteStreamOpen(IntPtr stream)
        {
            CFWriteStream s = Get<CFWriteStream>(stream);
            return s != null && (s.IsOpen = true);
        }

        public static void CFWriteStreamClose(IntPtr stream)
        {
            CFWriteStream s = Get<CFWriteStream>(stream);
            if (s != null) s.IsOpen = false;
        }

        /// <summary>kCFStreamPropertyDataWritten gives a new CFData of every byte written so far.</summary>
        public static IntPtr CFWriteStreamCopyProperty(IntPtr stream, IntPtr propertyName)
        {
            CFWriteStream s = Get<CFWriteStream>(stream);
            if (s == null || Get<CFString>(propertyName)?.Text != "kCFStreamPropertyDataWritten") return IntPtr.Zero;
            lock (s) return DataFromBytes(s.Buffer.ToArray());
        }

        /// <summary>Serialises the CF tree (XML or binary) into the open stream; returns the bytes written, 0 on error.</summary>
        public static int CFPropertyListWriteToStream(IntPtr propertyList, IntPtr stream, CFPropertyListFormat format, ref IntPtr errorString)
        {
            CFWriteStream s = Get<CFWriteStream>(stream);
            try
            {
                if (s == null || !s.IsOpen) throw new InvalidOperationException("The stream is not open");
                NSObject tree = ToNSObject(propertyList);
                byte[] bytes = format == CFPropertyListFormat.kCFPropertyListXMLFormat_v1_0 ? Encoding.UTF8.GetBytes(tree.ToXmlPropertyList())
                    : format == CFPropertyListFormat.kCFPropertyListBinaryFormat_v1_0 ? BinaryPropertyListWriter.WriteToArray(tree)
                    : throw new NotSupportedException("Property list format " + format + " not supported for writing");
                lock (s) s.Buffer.Write(bytes, 0, bytes.Length);
                return bytes.Length;
            }
            catch (Exception ex)
            {
                errorString = StringToCFString(ex.Message);
                return 0;
            }
        }

        /// <summary>Parses XML or binary plist bytes into a new CF tree; zero (and errorString) on failure.</summary>
        public static IntPtr CFPropertyListCreateFromXMLData(IntPtr allocator, IntPtr xmlData, CFPropertyListMutabilityOptions mutabilityOption, ref IntPtr errorString)
        {
            try
            {
                CFData data = Get<CFData>(xmlData) ?? throw new ArgumentException("Not a CFData");
                return FromNSObject(PropertyListParser.Parse(data.ToArray()));
            }
            catch (Exception ex)
            {
                errorString = StringToCFString("Conversion of data failed: " + ex.Message);
                return IntPtr.Zero;
            }
        }

        /// <summary>Reads a plist file (XML or binary) and gives it back as XML bytes; null if unreadable.</summary>
        public static byte[] GetXmlFileData(string path)
        {
            try
            {
                return File.Exists(path) ? Encoding.UTF8.GetBytes(PropertyListParser.Parse(File.ReadAllBytes(path)).ToXmlPropertyList()) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static IntPtr DataFromBytes(byte[] bytes)
        {
            GCHandle pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return CFDataCreate(IntPtr.Zero, pin.AddrOfPinnedObject(), bytes.Length);
            }
            finally
            {
                pin.Free();
            }
        }

        internal static NSObject ToNSObject(IntPtr cf)
        {
            switch (Get<CFObject>(cf))
            {
                case CFString s: return new NSString(s.Text);
                case CFBoolean b: return new NSNumber(b.Value);
                case CFDate d: return new NSDate(CFEpoch.AddSeconds(d.At));
                case CFData data: return new NSData(data.ToArray());
                case CFNumber n: return IsFloatType(n.Type) ? new NSNumber(NumberAsDouble(n)) : new NSNumber(NumberAsLong(n));
                case CFArray a:
                    NSArray array = new NSArray();
                    foreach (IntPtr item in a.Items.ToArray()) array.Add(ToNSObject(item));
                    return array;
                case CFDictionary d:
                    NSDictionary dict = new NSDictionary();
                    for (int i = 0; i < d.Keys.Count; i++)
                    {
                        dict[Get<CFString>(d.Keys[i])?.Text ?? throw new InvalidOperationException("Dictionary keys must be strings")] = ToNSObject(d.Values[i]);
                    }
                    return dict;
                default:
                    throw new InvalidOperationException("Not a property list object: 0x" + cf.ToInt64().ToString("x"));
            }
        }

        /// <summary>Builds a new CF tree (retain count 1) from a plist-cil object.</summary>
        internal static IntPtr FromNSObject(NSObject ns)
        {
            switch (ns)
            {
                case NSString s: return StringToCFString(s.Content);
                case NSDate d: return CFDateCreate(IntPtr.Zero, (d.Date.ToUniversalTime() - CFEpoch).TotalSeconds);
                case NSData data: return DataFromBytes(data.Bytes);
                case NSNumber n:
                    if (n.isBoolean()) return n.ToBool() ? kCFBooleanTrue : kCFBooleanFalse;
                    return n.isReal() ? CreateNumber(CFNumberType.kCFNumberFloat64Type, BitConverter.GetBytes(n.ToDouble()))
                        : CreateNumber(CFNumberType.kCFNumberSInt64Type, BitConverter.GetBytes(n.ToLong()));
                case NSArray _:
                case NSSet _:
                    IntPtr array = CFArrayCreateMutable(IntPtr.Zero, 0, kCFTypeArrayCallBacks);
                    foreach (NSObject item in ns is NSArray a ? (IEnumerable<NSObject>)a : ((NSSet)ns).AllObjects())
                    {
                        IntPtr child = FromNSObject(item);
                        CFArrayAppendValue(array, child);
                        CFRelease(child);
                    }
                    return array;
                case NSDictionary dict:
                    IntPtr result = CFDictionaryCreateMutable(IntPtr.Zero, 0, kCFTypeDictionaryKeyCallBacks, kCFTypeDictionaryValueCallBacks);
                    foreach (KeyValuePair<string, NSObject> pair in dict)
                    {
                        IntPtr key = StringToCFString(pair.Key), value = FromNSObject(pair.Value);
                        CFDictionaryAddValue(result, key, value);
                        CFRelease(key);
                        CFRelease(value);
                    }
                    return result;
                case UID uid:
                    return FromNSObject(new NSDictionary { { "CF$UID", (long)uid.ToUInt64() } });
                default:
                    return IntPtr.Zero;
            }
        }
    }
}
