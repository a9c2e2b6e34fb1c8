/*
 * Static helpers for reading and writing big-endian binary data and for formatting ids, tags and
 * paths. Integers are read from a BinaryReader or a byte array by reversing the bytes before
 * reinterpreting them. Four-character tags convert to and from packed ints, and byte arrays render
 * as lowercase or uppercase hex.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ObmeNia.LibraryAnalyze {
    public class Util {

        /// <param name="expected"></param>
        /// <param name="actual"></param>
        public static void assertEquals(String expected, String actual) {
            // expected must not be null, since Equals is called on it; a null actual just fails
            // the comparison and throws.
            if (!expected.Equals(actual))
                throw new Exception("Expected: " + expected + " but was: " + actual);
        }

        public static String ByteToHexString(byte[] data)
        {
            string id = "";

            // Each byte becomes two lowercase hex digits, padded with a leading zero: {0x0A, 0xFF}
            // gives "0aff". pidToString gives the same digits in uppercase.
            for (int i = 0; i < data.Length; i++)
            {
                string value = Convert.ToString(data[i], 16);

                id += (value.Length == 1) ? "0" + value : value;
            }

            return id;
        }

        /// <summary>
        /// 4个字节组成
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static int fromString(String source) {
            char[] s = source.ToCharArray();
            if (s.Length != 4)
                throw new Exception();

            int i = 0;
            for (int j = 0; j < 4; j++) {
                int ch = s[j];
                if (ch > 255)
                    throw new Exception();
                // Packs the chars big-endian, first char in the top byte: "ABCD" gives 0x41424344.
                // toString reverses this.
                i = i | ch << ((3 - j) << 3);
            }
            return i;
        }

        public static byte[] GetBytes(int num, int len)
        {
            byte[] b = new byte[len];
            // Takes the low len bytes in big-endian order: num 0x01020304 with len 2 gives {0x03,
            // 0x04}; a len above 4 makes the copy throw.
            Array.Copy(Enumerable.Reverse(BitConverter.GetBytes(num)).ToArray(), 4 - len, b, 0, len);
            return b;
        }

        public static int GetInt32(BinaryReader reader)
        {
            // Need to reverse because .NET is little endian but iTunesDB is big endian
            unsafe
            {
                // Reverses the four bytes read, then reinterprets them in place as an int, so
                // bytes 00 00 01 02 give 258.
                byte[] reversed = Enumerable.Reverse(reader.ReadBytes(4)).ToArray();
                fixed (byte* pValue = reversed)
                {
                    return *(int*)pValue;
                }
            }
        }

        public static int GetInt32(byte[] data)
        {
            // Need to reverse because .NET is little endian but iTunesDB is big endian
            unsafe
            {
                // The whole array is reversed, so its last four bytes, taken big-endian, end up in
                // the first four positions that are read.
                byte[] reversed = Enumerable.Reverse(data).ToArray();
                fixed (byte* pValue = reversed)
                {
                    return *(int*)pValue;
                }
            }
        }

        public static int GetShort(BinaryReader reader)
        {
            // Need to reverse because .NET is little endian but iTunesDB is big endian
            unsafe
            {
                byte[] reversed = Enumerable.Reverse(reader.ReadBytes(2)).ToArray();
                fixed (byte* pValue = reversed)
                {
                    // The result is a signed 16-bit value widened to int, so bytes FF FE yield -2,
                    // not 65534.
                    return *(Int16*)pValue;
                        
                }
            }
        }

        private static Regex ID_PATTERN = new Regex("[a-zA-Z0-9]+");

        public static bool isIdentifier(String id)
        {
            // IsMatch searches for any alphanumeric run, not the whole string: "a-b" matches,
            // while "--" and "" do not.
            return ID_PATTERN.IsMatch(id);
        }

        public static String pidToString(byte[] libraryPersistentId)
        {
            StringBuilder buf = new StringBuilder(libraryPersistentId.Length * 2);
            foreach (byte id in libraryPersistentId) {

                buf.Append(String.Format("{0:X2}", (id & 0xFF)));
            }

            return buf.ToString();
        }

        #region 

        //逆序
        private static byte[] ReverseBytes(byte[] inArray, int offset, int count)
        {
            int highCount = count;
            byte[] rev = new byte[count];
            // Copies count bytes starting at offset into a new array, last byte first; offset plus
            // count must stay within inArray.
            for (int i = offset; i < offset + count; i++)
            {
                rev[--highCount] = inArray[i];
            }
            return rev;
        }
        /// <summary>
        /// 捕获字节数组中的int32数据4个字节
        /// </summary>
        /// <param name="value"></param>
        /// <param name="startIndex"></param>
        /// <param name="isReverse">是否翻转</param>
        /// <returns></returns>
        public static int ToInt32(byte[] value, int startIndex, bool isReverse)
        {

            int tempInt = 0;

            if (isReverse)
                //对目标数据进行翻转，即大端模式
                try
                {
                    // Any exception, such as a startIndex too close to the end, yields 0 here, the
                    // same as in the unreversed branch.
                    return BitConverter.ToInt32(ReverseBytes(value, startIndex, 4), 0);
                }
                catch (Exception exp)
                {
                    return 0;
                }


            else
            {

                //高位在前还是后
                try
                {
                    return BitConverter.ToInt32(value, startIndex);
                }
                catch
                {
                    tempInt = 0;
                }
                return tempInt;
               
            }
        }
        //偏移量为2
        public static int ToShort(byte[] value, int startIndex, bool isReverse)
        {

            // Unlike ToInt32, an out-of-range index is not caught here and throws.
            if (isReverse)
                //对目标数据进行翻转，即大端模式
                return BitConverter.ToInt16(ReverseBytes(value, startIndex, 2), 0);


            else
            {

                //高位在前还是后

                return BitConverter.ToInt16(value, startIndex);


            }
        }
        #endregion


        public static string toString(int tag)
        {
            char[] chars = new char[4];
            for (int i = 0; i < 4; i++)
            {
                // Unpacks the int into four chars, high byte first, each in the range 0 to 255.
                chars[i] = (char)((tag >> ((3 - i) << 3)) & 0xFF);
            }
            return new string(chars);
        }

        #region Common Tools
        /// <summary>
        /// Backslashes become forward slashes, after "file://localhost/": C:\a.mp3 gives
        /// file://localhost/C:/a.mp3.
        /// </summary>
        public static string toUrl(string p)
        {
            try
            {
                return "file://localhost/" + p.Replace('\\', '/');
            }
            catch (Exception exp)
            {
                // Rethrows with only the message, so a null p surfaces as a plain Exception
                // without the original type or stack.
                throw new Exception(exp.Message.ToString());
            }
        }
        #endregion

       

    }
}
