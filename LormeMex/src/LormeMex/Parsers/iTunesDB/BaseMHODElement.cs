using System.IO;

namespace LormeMex.Parsers.iTunesDB
{
    /// <summary>
    /// 数据记录（mhod）：标识、头长度、整节长度、类型与两个保留值组成的 0x18 字节头，之后为内容
    /// </summary>
    public abstract class BaseMHODElement : BaseDatabaseElement
    {
        protected int _type;
        private int _unknown1;
        private int _unknown2;

        protected BaseMHODElement()
        {
            _identifier = "mhod".ToCharArray();
            _headerSize = 0x18;
            _requiredHeaderSize = 0x18;
        }

        public int Type
        {
            get { return _type; }
        }

        /// <summary>
        /// 头中标识、头长度、整节长度与类型已由 MHODFactory 读出，这里读头的其余部分
        /// </summary>
        internal void ReadHeader(char[] identifier, int headerSize, int sectionSize, int type, BinaryReader reader)
        {
            _identifier = identifier;
            _headerSize = headerSize;
            _sectionSize = sectionSize;
            _type = type;
            ValidateHeader("mhod");
            _unknown1 = reader.ReadInt32();
            _unknown2 = reader.ReadInt32();
            ReadToHeaderEnd(reader);
        }

        /// <summary>
        /// 写出公共的头；整节长度按当前内容计算
        /// </summary>
        internal override void Write(BinaryWriter writer)
        {
            writer.Write(_identifier);
            writer.Write(_headerSize);
            writer.Write(GetSectionSize());
            writer.Write(_type);
            writer.Write(_unknown1);
            writer.Write(_unknown2);
            writer.Write(_unusedHeader);
        }
    }
}
