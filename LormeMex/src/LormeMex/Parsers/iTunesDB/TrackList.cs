using System;
using System.Collections.Generic;

namespace LormeMex.Parsers.iTunesDB
{
    /// <summary>
    /// 设备媒体库的媒体列表
    /// </summary>
    public class TrackList
    {
        private readonly List<Track> _tracks;

        public TrackList(List<Track> tracks)
        {
            _tracks = tracks;
        }

        public int Count
        {
            get { return _tracks.Count; }
        }

        public Track this[int index]
        {
            get { return _tracks[index]; }
        }

        /// <summary>
        /// 供列表绑定、遍历的全部媒体
        /// </summary>
        public IEnumerable<Track> BindingList
        {
            get { return _tracks; }
        }

        /// <summary>
        /// 按媒体库编号查找，没有时为 null
        /// </summary>
        public Track FindByDBId(long dbId)
        {
            return _tracks.Find(t => t.DBId == dbId);
        }

        public Track Find(Predicate<Track> match)
        {
            return _tracks.Find(match);
        }

        public List<Track> FindAll(Predicate<Track> match)
        {
            return _tracks.FindAll(match);
        }

        /// <summary>
        /// 加入新的媒体（写到设备由导入完成）
        /// </summary>
        public void Add(Track track)
        {
            _tracks.Add(track);
        }

        /// <summary>
        /// 从列表中移除（设备上的删除由同步完成）
        /// </summary>
        public bool Remove(Track track)
        {
            return _tracks.Remove(track);
        }

        #region 其他
        public IEnumerator<Track> GetEnumerator()
        {
            return _tracks.GetEnumerator();
        }

        /// <summary>
        /// 媒体在列表中的位置，不在列表中为 -1
        /// </summary>
        public int GetTrackIndex(Track track)
        {
            return _tracks.IndexOf(track);
        }

        private byte[] _listHeader = new byte[0x5c - 12];
        private List<TrackItem> _items = new List<TrackItem>();

        /// <summary>
        /// 数据库中的媒体列表（mhlt），由 Read 读出
        /// </summary>
        public TrackList()
            : this(new List<Track>())
        {
        }

        /// <summary>
        /// 读出媒体列表（mhlt）：标识、头长度、媒体数，头后是各媒体记录
        /// </summary>
        internal void Read(IPod iPod, System.IO.BinaryReader reader)
        {
            string identifier = new string(reader.ReadChars(4));
            if (identifier != "mhlt")
            {
                throw new System.IO.InvalidDataException("Expected section mhlt, found " + identifier);
            }
            int headerSize = reader.ReadInt32();
            int count = reader.ReadInt32();
            _listHeader = reader.ReadBytes(headerSize - 12);
            for (int i = 0; i < count; i++)
            {
                TrackItem item = new TrackItem();
                item.Read(iPod, reader);
                _items.Add(item);
                _tracks.Add(item.Track);
            }
        }

        /// <summary>
        /// 写出列表中当前的媒体；新加入的媒体得到新的记录
        /// </summary>
        internal void Write(System.IO.BinaryWriter writer)
        {
            writer.Write("mhlt".ToCharArray());
            writer.Write(_listHeader.Length + 12);
            writer.Write(_tracks.Count);
            writer.Write(_listHeader);
            foreach (TrackItem item in GetItems())
            {
                item.Write(writer);
            }
        }

        internal int GetSectionSize()
        {
            int size = _listHeader.Length + 12;
            foreach (TrackItem item in GetItems())
            {
                size += item.GetSectionSize();
            }
            return size;
        }

        private List<TrackItem> GetItems()
        {
            List<TrackItem> items = new List<TrackItem>();
            foreach (Track track in _tracks)
            {
                TrackItem item = _items.Find(i => i.Track == track);
                if (item == null)
                {
                    item = new TrackItem(track);
                    _items.Add(item);
                }
                items.Add(item);
            }
            return items;
        }
        #endregion
    }
}
