using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Claunia.PropertyList;

namespace BriviTec.Plist
{
    /// <summary>
    /// plist 读写：字典读为 Dictionary&lt;string, object&gt;，数组读为 List&lt;object&gt;
    /// （XML 与二进制格式由 plist-cil 处理）
    /// </summary>
    public class PListReadWrite
    {
        public static object readPlist(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            try
            {
                return ToManaged(PropertyListParser.Parse(data));
            }
            catch (PropertyListFormatException)
            {
                // data that is not a property list
                return null;
            }
        }

        public static object readPlist(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            return readPlist(File.ReadAllBytes(path));
        }

        public static string writeXml(object value)
        {
            return ToNative(value).ToXmlPropertyList();
        }

        public static void writeXml(object value, string path)
        {
            File.WriteAllText(path, writeXml(value), new UTF8Encoding(false));
        }

        public static byte[] writeBinary(object value)
        {
            return BinaryPropertyListWriter.WriteToArray(ToNative(value));
        }

        public static void writeBinary(object value, string path)
        {
            File.WriteAllBytes(path, writeBinary(value));
        }

        private static object ToManaged(NSObject obj)
        {
            if (obj is NSDictionary)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                foreach (KeyValuePair<string, NSObject> item in (NSDictionary)obj)
                {
                    dic[item.Key] = ToManaged(item.Value);
                }
                return dic;
            }
            if (obj is NSArray)
            {
                List<object> list = new List<object>();
                foreach (NSObject item in (NSArray)obj)
                {
                    list.Add(ToManaged(item));
                }
                return list;
            }
            if (obj is NSSet)
            {
                List<object> list = new List<object>();
                foreach (NSObject item in ((NSSet)obj).AllObjects())
                {
                    list.Add(ToManaged(item));
                }
                return list;
            }
            if (obj is NSNumber)
            {
                NSNumber num = (NSNumber)obj;
                if (num.isBoolean())
                {
                    return num.ToBool();
                }
                if (num.isInteger())
                {
                    return num.ToLong();
                }
                return num.ToDouble();
            }
            if (obj is NSString)
            {
                return ((NSString)obj).Content;
            }
            if (obj is NSData)
            {
                return ((NSData)obj).Bytes;
            }
            if (obj is NSDate)
            {
                return ((NSDate)obj).Date.ToLocalTime();
            }
            if (obj is UID)
            {
                return ((UID)obj).Bytes;
            }
            return null;
        }

        private static NSObject ToNative(object value)
        {
            if (value == null)
            {
                return new NSString(string.Empty);
            }
            if (value is NSObject)
            {
                return (NSObject)value;
            }
            if (value is string)
            {
                return new NSString((string)value);
            }
            if (value is byte[])
            {
                return new NSData((byte[])value);
            }
            if (value is bool)
            {
                return new NSNumber((bool)value);
            }
            if (value is DateTime)
            {
                return new NSDate((DateTime)value);
            }
            if (value is float || value is double || value is decimal)
            {
                return new NSNumber(Convert.ToDouble(value));
            }
            if (value is System.Enum)
            {
                return new NSNumber(Convert.ToInt64(value));
            }
            if (value is IConvertible && !(value is char))
            {
                return new NSNumber(Convert.ToInt64(value));
            }
            if (value is IDictionary)
            {
                NSDictionary dic = new NSDictionary();
                foreach (DictionaryEntry item in (IDictionary)value)
                {
                    dic.Add(item.Key.ToString(), ToNative(item.Value));
                }
                return dic;
            }
            if (value is IEnumerable)
            {
                List<NSObject> list = new List<NSObject>();
                foreach (object item in (IEnumerable)value)
                {
                    list.Add(ToNative(item));
                }
                return new NSArray(list.ToArray());
            }
            return new NSString(value.ToString());
        }
    }
}
