/*
 * Decodes standard Base64 text into bytes. Whitespace is removed, the remaining length must be a
 * multiple of four, and val maps each character of a four-character group through CHARS. Each
 * group is then packed into one to three bytes and written to a MemoryStream, whose contents are
 * copied into the returned array. '=' counts as padding only in the third or fourth place of a
 * group. Anywhere else it makes val throw, as does any character outside CHARS.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;

namespace ObmeNia.Util
{
    public class Base64Decode
    {
        /// <summary>
        /// A character's index in this string is its 6-bit value, from 'A' = 0 up to '/' = 63, and
        /// that index is what val returns.
        /// </summary>
        public static string CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
        public static char PAD = '=';

        public static byte[] decode(string s)
        {
            // remove any whitespace -- particularly newlines
            s = Regex.Replace(s, "\\s+", "");

            char[] toby = s.ToCharArray();

            // A leftover length such as 6 throws a bare Exception with no message. An empty input
            // passes this check and yields an empty array.
            if (toby.Length % 4 != 0)
            {
                throw new Exception();
            }

            MemoryStream ostream = new MemoryStream((toby.Length * 3 + 3) / 4);
            // Size is (n*3+3)/4 whatever the padding; 8 characters give 27/4 = 6 bytes. A final
            // group ending in "==" writes 1 byte and one ending in "=" writes 2, so the array is
            // resized to the bytes written before it is filled.
            byte[] outarr = new byte[(toby.Length * 3 + 3) / 4];

                // A full group such as "TWFu" has values 19, 22, 5 and 46, which pack into the
                // bytes 77, 97 and 110.
                for (int i = 0; i < toby.Length; i += 4)
                {
                    if (toby[i + 2] == PAD)
                    {
                        int b0 = val(toby[i]);
                        int b1 = val(toby[i + 1]);
                        byte o0 = (byte)(((b0 << 2) | (b1 >> 4)) & 0xff);
                        ostream.WriteByte(o0);
                    }
                    else if (toby[i + 3] == PAD)
                    {
                        int b0 = val(toby[i]);
                        int b1 = val(toby[i + 1]);
                        int b2 = val(toby[i + 2]);
                        byte o0 = (byte)(((b0 << 2) | (b1 >> 4)) & 0xff);
                        byte o1 = (byte)((((b1 << 4) & 0xf0) | (b2 >> 2 & 0xf)) & 0xff);
                        ostream.WriteByte(o0);
                        ostream.WriteByte(o1);
                    }
                    else
                    {
                        int b0 = val(toby[i]);
                        int b1 = val(toby[i + 1]);
                        int b2 = val(toby[i + 2]);
                        int b3 = val(toby[i + 3]);

                        byte o0 = (byte)(((b0 << 2) | (b1 >> 4)) & 0xff);
                        byte o1 = (byte)((((b1 << 4) & 0xf0) | (b2 >> 2 & 0xf)) & 0xff);
                        byte o2 = (byte)((((b2 << 6) & 0xc0) | b3) & 0xff);
                        ostream.WriteByte(o0);
                        ostream.WriteByte(o1);
                        ostream.WriteByte(o2);
                    }
                }
            outarr = new byte[(int)ostream.Length];
            ostream.Seek(0, SeekOrigin.Begin);
            // The stream must be rewound first, because writing left its position at the end,
            // where Read would copy nothing.
            ostream.Read(outarr, 0, outarr.Length);
            
            return outarr;

        }

        private static int val(char c)
        {
            int index = CHARS.IndexOf(c);
            if (index < 0)
            {
                throw new Exception("Bad Base64 character: " + c);
            }
            return index;
        }
    }

}
