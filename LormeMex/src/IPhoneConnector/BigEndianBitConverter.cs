using System;

namespace IPhoneConnector
{
    /// <summary>
    /// Reads integers stored most significant byte first, whatever the host byte order.
    /// </summary>
    public static class BigEndianBitConverter
    {
        /// <summary>
        /// Copies count bytes starting at offset into a new array in reverse order; the result
        /// always starts at index 0.
        /// </summary>
        public static byte[] ReverseBytes(byte[] inArray, int offset, int count)
        {
            int highCount = count;
            byte[] outArray = new byte[count];
            for (int i = offset; i < offset + count; i++)
            { outArray[--highCount] = inArray[i]; }
            return outArray;
        }

        public static Int16 ToInt16(byte[] value, int startIndex)
        {
            // On little-endian hosts the bytes are reversed before conversion; on big-endian hosts
            // they are read as they are.
            if (BitConverter.IsLittleEndian) return BitConverter.ToInt16(ReverseBytes(value, startIndex, 2), 0);
            return BitConverter.ToInt16(value, startIndex);
        }

        public static Int32 ToInt32(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian) return BitConverter.ToInt32(ReverseBytes(value, startIndex, 4), 0);
            return BitConverter.ToInt32(value, startIndex);
        }

        public static Int64 ToInt64(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian) return BitConverter.ToInt64(ReverseBytes(value, startIndex, 8), 0);
            return BitConverter.ToInt64(value, startIndex);
        }

        public static UInt16 ToUInt16(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian) return BitConverter.ToUInt16(ReverseBytes(value, startIndex, 2), 0);
            return BitConverter.ToUInt16(value, startIndex);
        }

        public static UInt32 ToUInt32(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian) return BitConverter.ToUInt32(ReverseBytes(value, startIndex, 4), 0);
            return BitConverter.ToUInt32(value, startIndex);
        }
    }
}
