/*
 * Holds one file entry of a backup record: path, domain, link target, hash, owner and group ids,
 * mode, timestamps, length and a list of name/value properties. Each text part is kept as a
 * string, as raw bytes and as two separate byte fields. Every member is a public field with no
 * logic, so a parser fills them and other code reads them; two properties only alias existing
 * fields under other names.
 */
using System;

namespace LormeMex.Parsers.Backup
{
    public class MBFileRecord
    {
        /// <summary>
        /// Leaves every field at its default: arrays and strings null, numbers zero and times
        /// DateTime.MinValue, so callers cannot assume any field has been read.
        /// </summary>
        public MBFileRecord()
        {
        }

        public byte AlwaysByte0;

        public byte AlwaysByte1;
        public byte[] AlwaysBytes;
        public string alwaysNull;
        public int alwaysZero;
        public DateTime aTime;
        public DateTime bTime;
        public DateTime cTime;
        public string data;
        public string DataHash;

        public byte[] dbyte;
        public string Domain;

        public byte DomainByte0;

        public byte DomainByte1;
        public byte[] DomainBytes;

        public long FileLength;
        public byte flag;
        public byte[] flagbyte;

        public uint GroupId;
        public uint inode;
        public bool IsAlwaysASCII;
        public bool IsHashASCII;
        public string key;

        public byte[] lengbyte;

        public byte LinkByte0;

        public byte LinkByte1;
        public byte[] LinkBytes;
        public string LinkTarget;

        public ushort Mode;
        public string Path;

        public byte PathByte0;

        public byte PathByte1;
        public byte[] PathBytes;

        public struct Property
        {
            public byte NameByte0;

            public byte NameByte1;
            public byte[] NameBytes;

            public string Name;

            public byte ValueByte0;

            public byte ValueByte1;
            public byte[] ValueBytes;

            public string Value;
            public bool IsPropertyASCII;
        }

        /// <summary>
        /// Nothing ties the length of Properties to PropertyCount; code that fills one must keep
        /// the other in step.
        /// </summary>
        public Property[] Properties;
        public byte[] propertybyte;
        public byte PropertyCount;

        public uint UserId;

        /// <summary>
        /// 加密备份中文件的密钥字段（未加密的备份中为空，即 AlwaysBytes）
        /// </summary>
        public byte[] Encryption_Key
        {
            get { return AlwaysBytes; }
            set { AlwaysBytes = value; }
        }

        /// <summary>
        /// 文件的数据保护等级（即 flag 字节）
        /// </summary>
        public byte ProtectionClass
        {
            get { return flag; }
            set { flag = value; }
        }
    }
}
