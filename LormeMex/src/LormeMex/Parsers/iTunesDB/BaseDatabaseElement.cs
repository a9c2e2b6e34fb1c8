using System.IO;

namespace LormeMex.Parsers.iTunesDB
{
    /// <summary>
    /// 设备数据库中的一节：4 字符标识、头长度，头后是该节的内容
    /// </summary>
    public abstract class BaseDatabaseElement
    {
        protected char[] _identifier;
        protected int _headerSize;
        protected int _sectionSize;
        /// <summary>
        /// 本类读出的头字节数；其余的头字节原样保存在 _unusedHeader
        /// </summary>
        protected int _requiredHeaderSize;
        protected byte[] _unusedHeader = new byte[0];
        protected IPod _iPod;

        internal virtual void Read(IPod iPod, BinaryReader reader)
        {
            _iPod = iPod;
        }

        internal abstract void Write(BinaryWriter writer);

        internal abstract int GetSectionSize();

        /// <summary>
        /// 读出的标识不是 identifier、或头比本类需要的短时，数据库无法解析
        /// </summary>
        protected void ValidateHeader(string identifier)
        {
            string read = new string(_identifier);
            if (read != identifier)
            {
                throw new InvalidDataException(string.Format("Expected section {0}, found {1}", identifier, read));
            }
            if (_headerSize < _requiredHeaderSize)
            {
                throw new InvalidDataException(string.Format("Section {0}: header size {1} is below {2}", identifier, _headerSize, _requiredHeaderSize));
            }
        }

        /// <summary>
        /// 读出头中余下的字节，写回时原样写出
        /// </summary>
        protected void ReadToHeaderEnd(BinaryReader reader)
        {
            _unusedHeader = reader.ReadBytes(_headerSize - _requiredHeaderSize);
        }
    }
}
