/*
 * Exception raised for an unrecognised record type, carrying the numeric type and the record's raw
 * bytes. Its Message builds a diagnostic dump on each read: the type, a hex line and a
 * printable-character line.
 */
using BriviTec.SysLog;
using System;
using System.Linq;
using System.Text;

namespace ObmeNia.LibraryAnalyze
{
    public class UnknownHohmException : ItlException
    {
        private byte[] contents;
        private int hohmType;

        /// <summary>
        /// The contents array is kept by reference and must be non-null before Message is read,
        /// since both dumps use its Length.
        /// </summary>
        public UnknownHohmException(int hohmType, byte[] contents)
            : base(null)
        {
            this.hohmType = hohmType;
            this.contents = contents;
        }

        public override String Message
        {
            get
            {
                StringBuilder buf = new StringBuilder();
                buf.Append("Unknown type：");

                buf.Append(hohmType);

                buf.Append(hohmType.ToString("X"));

                // The hex line shows at most 64 bytes and the ASCII line at most 96; for a
                // 100-byte record both lines end with " ...", while a 50-byte one shows all bytes
                // without it.
                int dataLen = Math.Min(contents.Length, 64);
                buf.Append('\n');
                buf.Append("Hex:");
                for (int i = 0; i < dataLen; i++)
                {
                    buf.Append(' ');
                    buf.Append(String.Format("{0:X2}", contents[i] & 0xFF));
                }
                if (dataLen < contents.Length)
                {
                    buf.Append(" ...");
                }
                dataLen = Math.Min(contents.Length, 96);
                buf.Append('\n');
                buf.Append("ASCII：");
                for (int i = 0; i < dataLen; i++)
                {
                    int chr = contents[i] & 0xFF;
                    if ((chr >= 0x20) && (chr <= 0x7E)) // is it a printable character?
                    {
                        buf.Append((char)chr);
                    }
                    else
                    {
                        buf.Append('.');
                    }
                }
                if (dataLen < contents.Length)
                {
                    buf.Append(" ...");
                }

                return buf.ToString();
            }
        }

    }
}
