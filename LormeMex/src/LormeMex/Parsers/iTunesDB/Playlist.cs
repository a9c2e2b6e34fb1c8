using System.Collections.Generic;
using System.Linq;
using LormeMex.ParsesSqlite;

namespace LormeMex.Parsers.iTunesDB
{
    /// <summary>
    /// 设备上的一个播放列表及其媒体；种类标志取自媒体库中的播放列表记录
    /// </summary>
    public class Playlist
    {
        private readonly PlaylistFromSqlite _row;
        private readonly List<Track> _tracks;

        public Playlist(PlaylistFromSqlite row, bool isShow, List<Track> tracks)
        {
            _row = row;
            IsShow = isShow;
            _tracks = tracks;
        }

        public long Id
        {
            get { return _row.DBID; }
            set { _row.DBID = value; }
        }

        public string Name
        {
            get { return _row.Name; }
            set
            {
                _row.Name = value;
                _row.IsDirty = true;
            }
        }

        /// <summary>
        /// 有未同步到设备的修改（新建、改名、增减媒体）
        /// </summary>
        public bool IsDirty
        {
            get { return _row.IsDirty; }
            set { _row.IsDirty = value; }
        }

        public bool IsShow { get; private set; }

        public bool IsMaster
        {
            get { return _row.IsMaster; }
        }

        public bool IsSmartPlaylist
        {
            get { return _row.IsSmartPlaylist; }
        }

        public bool IsUserDefinedPlaylist
        {
            get { return _row.IsUserDefinedPlaylist; }
        }

        public bool IsAudiobookPlaylist
        {
            get { return _row.IsAudiobookPlaylist; }
        }

        public bool IsiTunesUPlaylist
        {
            get { return _row.IsiTunesUPlaylist; }
        }

        public bool IsPodcastPlaylist
        {
            get { return _row.IsPodcastPlaylist; }
            set { _row.DistinguishedKind = value ? 1 : 0; }
        }

        public bool IsVoiceMemoPlaylist
        {
            get { return _row.IsVoiceMemoPlaylist; }
        }

        public IEnumerable<Track> Tracks
        {
            get { return _tracks; }
        }

        /// <summary>
        /// 加入一个媒体（已在列表中的不重复加入）
        /// </summary>
        public void AddTrack(Track track)
        {
            if (_tracks.Exists(t => t.DBId == track.DBId))
            {
                return;
            }
            _tracks.Add(track);
            _row.TrackItems.Add(track.DBId);
            if (!track.PlaylistPids.Contains(Id))
            {
                track.PlaylistPids.Add(Id);
            }
            _row.IsDirty = true;
        }

        /// <summary>
        /// 移除一个媒体
        /// </summary>
        public void RemoveTrack(Track track)
        {
            if (_tracks.RemoveAll(t => t.DBId == track.DBId) > 0)
            {
                _row.TrackItems.RemoveAll(id => id == track.DBId);
                track.PlaylistPids.Remove(Id);
                _row.IsDirty = true;
            }
        }

        #region 其他
        /// <summary>
        /// 新的空播放列表（不在设备的媒体库中）
        /// </summary>
        public Playlist(IPod iPod)
            : this(new PlaylistFromSqlite(), true, new List<Track>())
        {
        }

        public int TrackCount
        {
            get { return _tracks.Count; }
        }

        /// <summary>
        /// 播放列表的项目。播客列表按节目（专辑）分组：每个节目先有一个分组项，其后是该节目的各集，各集的
        /// PodcastGroupParentId 为分组项的 GroupId
        /// </summary>
        public List<PlaylistItem> Items()
        {
            List<PlaylistItem> items = new List<PlaylistItem>();
            if (!IsPodcastPlaylist)
            {
                foreach (Track track in _tracks)
                {
                    items.Add(new PlaylistItem(track.DBId));
                }
                return items;
            }
            int groupId = 0;
            foreach (IGrouping<string, Track> show in _tracks.GroupBy(t => t.Album ?? string.Empty))
            {
                groupId++;
                items.Add(PlaylistItem.CreatePodcastGroup(groupId, show.First().Album_pid));
                foreach (Track track in show)
                {
                    PlaylistItem episode = new PlaylistItem(track.DBId);
                    episode.PodcastGroupParentId = groupId;
                    items.Add(episode);
                }
            }
            return items;
        }

        /// <summary>
        /// 移除全部媒体
        /// </summary>
        public void RemoveAllItems()
        {
            foreach (Track track in _tracks.ToList())
            {
                RemoveTrack(track);
            }
        }
        #endregion
    }
}
