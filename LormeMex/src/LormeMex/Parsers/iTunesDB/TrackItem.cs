using System;
using System.Collections.Generic;
using System.IO;
using LormeMex.DataTypes;

namespace LormeMex.Parsers.iTunesDB
{
    /// <summary>
    /// 媒体记录（mhit）：定长的头（各数值在固定位置），之后是媒体的文字记录（标题、路径、专辑…）。
    /// 读出时填入 Track，写出时取 Track 当前的值；头中其余的字节原样写回
    /// </summary>
    internal class TrackItem : BaseDatabaseElement
    {
        private byte[] _header;
        private List<BaseMHODElement> _mhodList = new List<BaseMHODElement>();

        internal TrackItem()
        {
            _identifier = "mhit".ToCharArray();
            _headerSize = 0x184;
            _requiredHeaderSize = 0xD4;
            _header = new byte[_headerSize];
            Track = new Track();
        }

        internal TrackItem(Track track)
            : this()
        {
            Track = track;
        }

        internal Track Track { get; private set; }

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            _identifier = reader.ReadChars(4);
            _headerSize = reader.ReadInt32();
            ValidateHeader("mhit");
            _header = new byte[_headerSize];
            reader.ReadBytes(_headerSize - 8).CopyTo(_header, 8);
            int count = BitConverter.ToInt32(_header, 12);
            Track.Length = new IPodTrackLength(BitConverter.ToUInt32(_header, 40));
            Track.TrackNumber = BitConverter.ToUInt32(_header, 44);
            Track.Year = BitConverter.ToUInt32(_header, 52);
            Track.Bitrate = BitConverter.ToUInt32(_header, 56);
            Track.SampleRate = BitConverter.ToUInt32(_header, 60) >> 16;
            Track.VolumeAdjustment = BitConverter.ToInt32(_header, 64);
            Track.StartTime = BitConverter.ToUInt32(_header, 68);
            Track.PlayCount = BitConverter.ToUInt32(_header, 80);
            Track.DiscNumber = BitConverter.ToUInt32(_header, 92);
            Track.TotalDiscCount = BitConverter.ToUInt32(_header, 96);
            Track.BookmarkTime = BitConverter.ToUInt32(_header, 108);
            Track.DBId = BitConverter.ToInt64(_header, 112);
            Track.MediaType = (MediaType)BitConverter.ToInt32(_header, 0xD0);
            for (int i = 0; i < count; i++)
            {
                BaseMHODElement mhod = MHODFactory.ReadMHOD(iPod, reader);
                _mhodList.Add(mhod);
                StringMHOD text = mhod as StringMHOD;
                if (text != null)
                {
                    SetText(text.Type, text.Data);
                }
            }
        }

        internal override int GetSectionSize()
        {
            SyncTexts();
            int size = _headerSize;
            foreach (BaseMHODElement mhod in _mhodList)
            {
                size += mhod.GetSectionSize();
            }
            return size;
        }

        internal override void Write(BinaryWriter writer)
        {
            SyncTexts();
            byte[] header = (byte[])_header.Clone();
            Put(header, 8, GetSectionSize());
            Put(header, 12, _mhodList.Count);
            Put(header, 40, Track.Length == null ? 0 : (int)Track.Length.MilliSeconds);
            Put(header, 44, (int)Track.TrackNumber);
            Put(header, 52, (int)Track.Year);
            Put(header, 56, (int)Track.Bitrate);
            Put(header, 60, (int)(Track.SampleRate << 16));
            Put(header, 64, Track.VolumeAdjustment);
            Put(header, 68, (int)Track.StartTime);
            Put(header, 80, (int)Track.PlayCount);
            Put(header, 92, (int)Track.DiscNumber);
            Put(header, 96, (int)Track.TotalDiscCount);
            Put(header, 108, (int)Track.BookmarkTime);
            BitConverter.GetBytes(Track.DBId).CopyTo(header, 112);
            Put(header, 0xD0, (int)Track.MediaType);
            writer.Write(_identifier);
            writer.Write(_headerSize);
            writer.Write(header, 8, _headerSize - 8);
            foreach (BaseMHODElement mhod in _mhodList)
            {
                mhod.Write(writer);
            }
        }

        /// <summary>
        /// 文字记录取 Track 当前的值；Track 有而记录中没有的文字加一条记录
        /// </summary>
        private void SyncTexts()
        {
            foreach (BaseMHODElement mhod in _mhodList)
            {
                StringMHOD text = mhod as StringMHOD;
                if (text != null && IsTrackText(text.Type))
                {
                    text.Data = GetText(text.Type);
                }
            }
            foreach (int type in new[] { 1, 2, 3, 4, 5, 6, 8, 12, 22 })
            {
                if (!_mhodList.Exists(m => m.Type == type) && !string.IsNullOrEmpty(GetText(type)))
                {
                    NewMHOD text = new NewMHOD(type);
                    text.Data = GetText(type);
                    _mhodList.Add(text);
                }
            }
        }

        private static void Put(byte[] header, int offset, int value)
        {
            BitConverter.GetBytes(value).CopyTo(header, offset);
        }

        private static bool IsTrackText(int type)
        {
            return type == 1 || type == 2 || type == 3 || type == 4 || type == 5 || type == 6 || type == 8 || type == 12 || type == 22;
        }

        /// <summary>
        /// 文字记录的类型：1 标题、2 路径（以 : 分隔）、3 专辑、4 艺术家、5 流派、6 文件类型、8 注释、12 作曲、22 专辑艺术家
        /// </summary>
        private void SetText(int type, string data)
        {
            switch (type)
            {
                case 1: Track.Title = data; break;
                case 2: Track.FilePath = data == null ? null : data.Replace(':', '/'); break;
                case 3: Track.Album = data; break;
                case 4: Track.Artist = data; break;
                case 5: Track.Genre = data; break;
                case 6: Track.FileType = data; break;
                case 8: Track.Comment = data; break;
                case 12: Track.Composer = data; break;
                case 22: Track.AlbumArtist = data; break;
            }
        }

        private string GetText(int type)
        {
            switch (type)
            {
                case 1: return Track.Title;
                case 2: return Track.FilePath == null ? null : Track.FilePath.Replace('/', ':');
                case 3: return Track.Album;
                case 4: return Track.Artist;
                case 5: return Track.Genre;
                case 6: return Track.FileType;
                case 8: return Track.Comment;
                case 12: return Track.Composer;
                default: return Track.AlbumArtist;
            }
        }
    }
}
