using System.IO;

namespace LormeMex.Parsers.iTunesDB
{
    /// <summary>
    /// 数据库中的一个列表容器（mhsd）：头中有整节长度与类型，其后是该类型的列表。
    /// 类型 1 为媒体列表，4 为专辑列表，8 为艺术家列表；其他类型的内容原样保存
    /// </summary>
    internal class ListContainerHeader : BaseDatabaseElement
    {
        private int _type;
        private BaseDatabaseElement _child;

        internal ListContainerHeader()
        {
            // 4 字符标识 + 头长度 + 整节长度 + 类型 = 16 字节
            _requiredHeaderSize = 16;
        }

        public int SectionSize
        {
            get { return _sectionSize; }
        }

        public int HeaderSize
        {
            get { return _headerSize; }
        }

        public int Type
        {
            get { return _type; }
        }

        internal BaseDatabaseElement Child
        {
            get { return _child; }
        }

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            _identifier = reader.ReadChars(4);
            _headerSize = reader.ReadInt32();
            ValidateHeader("mhsd");
            _sectionSize = reader.ReadInt32();
            _type = reader.ReadInt32();
            ReadToHeaderEnd(reader);
            switch (_type)
            {
                case 1:
                    _child = new TrackListContainer(this);
                    break;
                case 4:
                    _child = new AlbumList(iPod);
                    break;
                case 8:
                    _child = new ArtistListContainer(this);
                    break;
                default:
                    _child = new UnknownListContainer(this);
                    break;
            }
            _child.Read(iPod, reader);
        }

        /// <summary>
        /// 整节长度：专辑列表为头加列表，其他容器自己给出（含本头）
        /// </summary>
        internal override int GetSectionSize()
        {
            if (_child is AlbumList)
            {
                return _headerSize + _child.GetSectionSize();
            }
            return _child.GetSectionSize();
        }

        internal override void Write(BinaryWriter writer)
        {
            writer.Write(_identifier);
            writer.Write(_headerSize);
            writer.Write(GetSectionSize());
            writer.Write(_type);
            writer.Write(_unusedHeader);
            _child.Write(writer);
        }
    }
}
