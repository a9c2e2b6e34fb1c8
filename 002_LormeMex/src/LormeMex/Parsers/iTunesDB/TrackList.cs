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
    }
}
