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
    }
}
