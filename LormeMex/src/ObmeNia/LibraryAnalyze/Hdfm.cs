using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace ObmeNia.LibraryAnalyze
{
    /// <summary>
    /// The hdfm block heading an "iTunes Library.itl" file, and the file's body.
    /// The header is "hdfm" (in that byte order when its words are big-endian, "mfdh" when they are
    /// little-endian), the header length, the file length, one more word, then the version of the
    /// writing program as a length byte and ASCII text, then the rest of the header. The body after
    /// the header is AES-128 encrypted (ECB, the format's key); when the header word at 0x5C is not
    /// zero only that many leading bytes are encrypted. Newer libraries zlib-compress the body
    /// before encrypting it. fileData holds the body decrypted and inflated.
    /// </summary>
    public class Hdfm
    {
        private static readonly byte[] ITL_KEY = Encoding.ASCII.GetBytes("BHUILuilfghuila3");
        private const int MAX_CRYPT_SIZE_OFFSET = 0x5C;

        /// <summary>
        /// True when the body's blocks are big-endian (their tags read "hdsm", "htim"...).
        /// </summary>
        public bool isMustReverse;
        /// <summary>
        /// The plain body.
        /// </summary>
        public byte[] fileData;

        private byte[] header;
        private bool headerIsBigEndian;
        private int maxCryptSize;
        private bool isCompressed;
        private String version = "";

        private Hdfm()
        {
        }

        /// <summary>
        /// Reads the header and the body of a library file of fileLength bytes. A file whose header
        /// is not hdfm, whose recorded length differs from fileLength or that ends early throws
        /// ItlException.
        /// </summary>
        public static Hdfm read(BinaryReader reader, long fileLength)
        {
            byte[] tag = reader.ReadBytes(4);
            String tagText = Encoding.ASCII.GetString(tag);
            bool bigEndian;
            if (tagText == "hdfm")
            {
                bigEndian = true;
            }
            else if (tagText == "mfdh")
            {
                bigEndian = false;
            }
            else
            {
                throw new ItlException("Not an iTunes library, it starts with 0x" + Util.ByteToHexString(tag));
            }
            byte[] words = reader.ReadBytes(8);
            if (words.Length < 8)
            {
                throw new ItlException("The library header is cut short");
            }
            int headerLength = Util.ToInt32(words, 0, bigEndian);
            int recordedLength = Util.ToInt32(words, 4, bigEndian);
            if (recordedLength != fileLength)
            {
                throw new ItlException("The library records " + recordedLength + " bytes but has " + fileLength);
            }
            if (headerLength < 17 || headerLength > fileLength)
            {
                throw new ItlException("Bad library header length " + headerLength);
            }
            byte[] rest = reader.ReadBytes(headerLength - 12);
            byte[] body = reader.ReadBytes((int)(fileLength - headerLength));
            if (rest.Length != headerLength - 12 || body.Length != fileLength - headerLength)
            {
                throw new ItlException("The library ends before its recorded length");
            }

            Hdfm hdr = new Hdfm();
            hdr.header = new byte[headerLength];
            Array.Copy(tag, 0, hdr.header, 0, 4);
            Array.Copy(words, 0, hdr.header, 4, 8);
            Array.Copy(rest, 0, hdr.header, 12, rest.Length);
            hdr.headerIsBigEndian = bigEndian;
            hdr.version = Encoding.ASCII.GetString(hdr.header, 17, Math.Min(hdr.header[16], headerLength - 17));
            if (headerLength >= MAX_CRYPT_SIZE_OFFSET + 4)
            {
                hdr.maxCryptSize = Util.ToInt32(hdr.header, MAX_CRYPT_SIZE_OFFSET, bigEndian);
            }

            byte[] plain = Crypt(body, hdr.maxCryptSize, false);
            // A zlib stream starts with 0x78 and its first two bytes are a multiple of 31.
            hdr.isCompressed = plain.Length > 2 && plain[0] == 0x78 && ((plain[0] << 8) | plain[1]) % 31 == 0;
            hdr.fileData = hdr.isCompressed ? Inflate(plain) : plain;
            hdr.isMustReverse = hdr.fileData.Length > 0 ? hdr.fileData[0] == (byte)'h' : bigEndian;
            return hdr;
        }

        /// <summary>
        /// Reads the rest of an hdfm block met inside the body, of which pos bytes are already read;
        /// it leaves the reader at the block's end.
        /// </summary>
        public static Hdfm readInline(BinaryReader reader, int length, int pos, bool isMustReverse)
        {
            byte[] rest = reader.ReadBytes(length - pos);
            Hdfm hdr = new Hdfm();
            hdr.header = rest;
            hdr.headerIsBigEndian = isMustReverse;
            hdr.isMustReverse = isMustReverse;
            // The version's length byte sits at offset 16 of the block.
            int at = 16 - pos;
            if (at >= 0 && at < rest.Length)
            {
                hdr.version = Encoding.ASCII.GetString(rest, at + 1, Math.Min(rest[at], rest.Length - at - 1));
            }
            return hdr;
        }

        /// <summary>
        /// Writes the whole file: this header with the new file length, then body compressed and
        /// encrypted as the file read was. The file is then complete, so the writer is closed.
        /// </summary>
        public void write(BinaryWriter writer, byte[] body)
        {
            byte[] encoded = Crypt(isCompressed ? Deflate(body) : body, maxCryptSize, true);
            byte[] head = (byte[])header.Clone();
            byte[] fileLength = Util.GetBytes(head.Length + encoded.Length, 4);
            if (!headerIsBigEndian)
            {
                Array.Reverse(fileLength);
            }
            Array.Copy(fileLength, 0, head, 8, 4);
            writer.Write(head);
            writer.Write(encoded);
            writer.Close();
        }

        /// <summary>
        /// Encrypts or decrypts the leading whole 16-byte blocks, at most maxCryptSize bytes when
        /// that is above zero; the remaining bytes are copied as they are.
        /// </summary>
        private static byte[] Crypt(byte[] data, int maxCryptSize, bool encrypt)
        {
            byte[] result = (byte[])data.Clone();
            int count = data.Length;
            if (maxCryptSize > 0 && maxCryptSize < count)
            {
                count = maxCryptSize;
            }
            count -= count % 16;
            if (count == 0)
            {
                return result;
            }
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                aes.Key = ITL_KEY;
                using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                {
                    byte[] done = transform.TransformFinalBlock(data, 0, count);
                    Array.Copy(done, 0, result, 0, count);
                }
            }
            return result;
        }

        private static byte[] Inflate(byte[] data)
        {
            MemoryStream output = new MemoryStream();
            using (InflaterInputStream zin = new InflaterInputStream(new MemoryStream(data)))
            {
                zin.CopyTo(output);
            }
            return output.ToArray();
        }

        private static byte[] Deflate(byte[] data)
        {
            MemoryStream output = new MemoryStream();
            using (DeflaterOutputStream zout = new DeflaterOutputStream(output))
            {
                zout.IsStreamOwner = false;
                zout.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }
    }
}
