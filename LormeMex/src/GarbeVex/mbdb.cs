using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using BriviTec.SysLog;
using IPhoneConnector;
using LormeMex.Parsers.Backup;

namespace GarbeVex
{
    /// <summary>
    /// iTunes 备份清单 Manifest.mbdb 的读写。文件头为 "mbdb" 05 00，其后逐条记录：
    /// Domain、Path、LinkTarget、DataHash、EncryptionKey（2 字节大端长度的字符串，FFFF 为空），
    /// Mode(2)、inode(8)、UserId(4)、GroupId(4)、三个时间(4)、FileLength(8)、保护等级(1)、属性数(1)
    /// 及属性名/值对，全部为大端序。备份中每个文件以 SHA1(Domain + "-" + Path) 命名。
    /// </summary>
    public static class mbdb
    {
        private static readonly byte[] MBDB_HEADER = new byte[] { (byte)'m', (byte)'b', (byte)'d', (byte)'b', 5, 0 };
        private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 读取清单中的全部记录；文件不存在或不是 mbdb 文件时返回 null
        /// </summary>
        public static List<MBFileRecord> ReadMBDB(string path)
        {
            if (!File.Exists(path))
            {
                LogMessager.WriteInfo("mbdb file not found:" + path);
                return null;
            }
            byte[] data = File.ReadAllBytes(path);
            if (data.Length < 6 || Encoding.ASCII.GetString(data, 0, 4) != "mbdb")
            {
                LogMessager.WriteInfo("not a mbdb file:" + path);
                return null;
            }
            List<MBFileRecord> records = new List<MBFileRecord>();
            int offset = 6;
            while (offset < data.Length)
            {
                MBFileRecord record = new MBFileRecord();
                record.Domain = ReadString(data, ref offset);
                record.Path = ReadString(data, ref offset);
                record.LinkTarget = ReadString(data, ref offset);
                byte[] hash = ReadBytes(data, ref offset);
                record.DataHash = hash == null ? null : ToHex(hash);
                record.AlwaysBytes = ReadBytes(data, ref offset);
                record.Mode = (ushort)BigEndianBitConverter.ToInt16(data, offset);
                record.alwaysZero = BigEndianBitConverter.ToInt32(data, offset + 2);
                record.inode = (uint)BigEndianBitConverter.ToInt32(data, offset + 6);
                record.UserId = (uint)BigEndianBitConverter.ToInt32(data, offset + 10);
                record.GroupId = (uint)BigEndianBitConverter.ToInt32(data, offset + 14);
                record.aTime = UNIX_EPOCH.AddSeconds((uint)BigEndianBitConverter.ToInt32(data, offset + 18));
                record.bTime = UNIX_EPOCH.AddSeconds((uint)BigEndianBitConverter.ToInt32(data, offset + 22));
                record.cTime = UNIX_EPOCH.AddSeconds((uint)BigEndianBitConverter.ToInt32(data, offset + 26));
                record.FileLength = BigEndianBitConverter.ToInt64(data, offset + 30);
                record.flag = data[offset + 38];
                record.PropertyCount = data[offset + 39];
                offset += 40;
                record.Properties = new MBFileRecord.Property[record.PropertyCount];
                for (int i = 0; i < record.PropertyCount; i++)
                {
                    record.Properties[i].NameBytes = ReadBytes(data, ref offset);
                    record.Properties[i].Name = record.Properties[i].NameBytes == null ? null : Encoding.UTF8.GetString(record.Properties[i].NameBytes);
                    record.Properties[i].ValueBytes = ReadBytes(data, ref offset);
                    record.Properties[i].Value = record.Properties[i].ValueBytes == null ? null : Encoding.UTF8.GetString(record.Properties[i].ValueBytes);
                }
                record.key = ToHex(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(record.Domain + "-" + record.Path)));
                records.Add(record);
            }
            return records;
        }

        /// <summary>
        /// 文件内容改变后更新记录的长度与修改时间，返回文件新的 SHA1（DataHash）
        /// </summary>
        public static string UpdateMBDBContentFileInfo(string filePath, MBFileRecord record)
        {
            FileInfo info = new FileInfo(filePath);
            record.FileLength = info.Length;
            record.aTime = info.LastWriteTimeUtc;
            using (FileStream fs = info.OpenRead())
            {
                return ToHex(SHA1.Create().ComputeHash(fs));
            }
        }

        /// <summary>
        /// 把记录写成清单文件 outPath；文件头取自原清单 manifestPath（不存在时用 mbdb 05 00）
        /// </summary>
        public static void WriteMBDB(List<MBFileRecord> records, string manifestPath, string outPath)
        {
            byte[] header = MBDB_HEADER;
            if (File.Exists(manifestPath))
            {
                using (FileStream fs = File.OpenRead(manifestPath))
                {
                    byte[] buf = new byte[6];
                    if (fs.Read(buf, 0, 6) == 6 && Encoding.ASCII.GetString(buf, 0, 4) == "mbdb")
                    {
                        header = buf;
                    }
                }
            }
            using (FileStream fs = File.Create(outPath))
            {
                fs.Write(header, 0, header.Length);
                foreach (MBFileRecord record in records)
                {
                    WriteBytes(fs, record.Domain == null ? null : Encoding.UTF8.GetBytes(record.Domain));
                    WriteBytes(fs, record.Path == null ? null : Encoding.UTF8.GetBytes(record.Path));
                    WriteBytes(fs, record.LinkTarget == null ? null : Encoding.UTF8.GetBytes(record.LinkTarget));
                    WriteBytes(fs, record.DataHash == null ? null : FromHex(record.DataHash));
                    WriteBytes(fs, record.AlwaysBytes);
                    WriteBigEndian(fs, record.Mode, 2);
                    WriteBigEndian(fs, (uint)record.alwaysZero, 4);
                    WriteBigEndian(fs, record.inode, 4);
                    WriteBigEndian(fs, record.UserId, 4);
                    WriteBigEndian(fs, record.GroupId, 4);
                    WriteBigEndian(fs, ToUnixTime(record.aTime), 4);
                    WriteBigEndian(fs, ToUnixTime(record.bTime), 4);
                    WriteBigEndian(fs, ToUnixTime(record.cTime), 4);
                    WriteBigEndian(fs, (ulong)record.FileLength, 8);
                    fs.WriteByte(record.flag);
                    int count = record.Properties == null ? 0 : record.Properties.Length;
                    fs.WriteByte((byte)count);
                    for (int i = 0; i < count; i++)
                    {
                        MBFileRecord.Property property = record.Properties[i];
                        WriteBytes(fs, property.NameBytes ?? (property.Name == null ? null : Encoding.UTF8.GetBytes(property.Name)));
                        WriteBytes(fs, property.ValueBytes ?? (property.Value == null ? null : Encoding.UTF8.GetBytes(property.Value)));
                    }
                }
            }
        }

        private static byte[] ReadBytes(byte[] data, ref int offset)
        {
            int length = (data[offset] << 8) | data[offset + 1];
            offset += 2;
            if (length == 0xFFFF)
            {
                return null;
            }
            byte[] bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            offset += length;
            return bytes;
        }

        private static string ReadString(byte[] data, ref int offset)
        {
            byte[] bytes = ReadBytes(data, ref offset);
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        private static void WriteBytes(Stream stream, byte[] bytes)
        {
            if (bytes == null)
            {
                WriteBigEndian(stream, 0xFFFF, 2);
                return;
            }
            WriteBigEndian(stream, (ulong)bytes.Length, 2);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static void WriteBigEndian(Stream stream, ulong value, int size)
        {
            for (int i = size - 1; i >= 0; i--)
            {
                stream.WriteByte((byte)(value >> (i * 8)));
            }
        }

        private static uint ToUnixTime(DateTime time)
        {
            return (uint)(time.ToUniversalTime() - UNIX_EPOCH).TotalSeconds;
        }

        private static string ToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "").ToLower();
        }

        private static byte[] FromHex(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }
    }
}
