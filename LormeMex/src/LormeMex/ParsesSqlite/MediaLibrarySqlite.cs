using System;
using System.Collections.Generic;
using BriviTec.SysLog;
using LormeMex.DataTypes;
using LormeMex.Parsers.iTunesDB;
using LormeMex.Parsers.PlayCounts;
using LormeMex.Parsers.PlayCounts.Sqlite;
using Mono.Data.Sqlite;

namespace LormeMex.ParsesSqlite
{
    /// <summary>
    /// 读取设备的媒体库 MediaLibrary.sqlitedb（iOS 5 起）：媒体、封面、播放列表与播放统计。
    /// 数据库由 IOS5Sqlite 拷到本地后打开。
    /// </summary>
    public class MediaLibrarySqlite : IOS5Sqlite
    {
        /// <summary>
        /// 封面图片在设备上的目录，artwork.relative_path 相对于它
        /// </summary>
        private const string ArtworkFolder = "/iTunes_Control/iTunes/Artwork/Originals/";

        private readonly List<Track> _tracks = new List<Track>();
        private readonly PlaylistList _playlists;

        public MediaLibrarySqlite(IPod pod)
            : base(pod)
        {
            _playlists = new PlaylistList(pod.Session);
        }

        public List<Track> Tracks
        {
            get { return _tracks; }
        }

        public PlaylistList Playlists
        {
            get { return _playlists; }
        }

        /// <summary>
        /// 读取整个媒体库
        /// </summary>
        public void QueryMediaLibrary()
        {
            Dictionary<long, Track> byPid = new Dictionary<long, Track>();
            using (SqliteCommand cmd = new SqliteCommand("select i.item_pid, i.media_type, i.track_number, i.date_added, i.in_my_library, "
                + "e.title, e.location, e.file_size, e.total_time_ms, e.year, e.disc_count, e.date_modified, e.comment, e.description, "
                + "b.path, ia.item_artist, ia.sort_item_artist, aa.album_artist, al.album, g.genre, c.composer, k.kind, "
                + "p.bit_rate, p.sample_rate, p.has_video, s.bookmark_time_ms "
                + "from item as i "
                + "left join item_extra as e on e.item_pid = i.item_pid "
                + "left join base_location as b on b.base_location_id = i.base_location_id "
                + "left join item_artist as ia on ia.item_artist_pid = i.item_artist_pid "
                + "left join album_artist as aa on aa.album_artist_pid = i.album_artist_pid "
                + "left join album as al on al.album_pid = i.album_pid "
                + "left join genre as g on g.genre_id = i.genre_id "
                + "left join composer as c on c.composer_pid = i.composer_pid "
                + "left join location_kind as k on k.location_kind_id = e.location_kind_id "
                + "left join item_playback as p on p.item_pid = i.item_pid "
                + "left join item_stats as s on s.item_pid = i.item_pid "
                + "order by i.item_pid", _mediaLibraryConnection))
            {
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Track track = new Track();
                        track.DBId = GetLong(reader, 0);
                        track.sqlID = track.DBId;
                        track.PersistentID = track.DBId.ToString();
                        track.MediaType = (MediaType)GetLong(reader, 1);
                        track.TotalDiscCount = (uint)GetLong(reader, 10);
                        track.TrackNumber = (uint)GetLong(reader, 2);
                        track.DateAdded = IPodDateTime.FromTimeStamp2001(GetLong(reader, 3));
                        track.IsShow = GetLong(reader, 4) != 0;
                        track.Title = GetString(reader, 5);
                        track.FileSize = new IPodTrackSize(GetLong(reader, 7));
                        track.Length = new IPodTrackLength((uint)GetLong(reader, 8));
                        track.Year = (uint)GetLong(reader, 9);
                        track.DateLastModified = IPodDateTime.FromTimeStamp2001(GetLong(reader, 11));
                        track.Comment = GetString(reader, 12);
                        track.DescriptionText = GetString(reader, 13);
                        // 文件在设备上的路径：base_location.path 下的 item_extra.location
                        string basePath = GetString(reader, 14);
                        string location = GetString(reader, 6);
                        if (!string.IsNullOrEmpty(location))
                        {
                            track.FilePath = "/" + (string.IsNullOrEmpty(basePath) ? "" : basePath.Trim('/') + "/") + location;
                        }
                        track.Artist = GetString(reader, 15);
                        track.SortArtist = GetString(reader, 16);
                        track.AlbumArtist = GetString(reader, 17);
                        track.Album = GetString(reader, 18);
                        track.Genre = GetString(reader, 19);
                        track.Composer = GetString(reader, 20);
                        track.FileType = GetString(reader, 21);
                        track.Bitrate = (uint)GetLong(reader, 22);
                        track.SampleRate = (uint)GetLong(reader, 23);
                        track.IsVideo = GetLong(reader, 24) != 0;
                        track.BookmarkTime = (uint)GetLong(reader, 25);
                        _tracks.Add(track);
                        byPid[track.DBId] = track;
                    }
                }
            }

            foreach (Entry entry in GetPlayCoutsAndRating())
            {
                Track track;
                if (byPid.TryGetValue(long.Parse(entry.PersistentID), out track))
                {
                    track.PlayCount = (uint)entry.PlayCount;
                    if (entry.DateLastPlayed != DateTime.MinValue)
                    {
                        track.DateLastPlayed = new IPodDateTime(entry.DateLastPlayed);
                    }
                }
            }

            QueryArtwork(byPid);
            QueryPlaylists(byPid);

            // 设备上实际的文件
            foreach (Track track in _tracks)
            {
                long length = 0;
                if (!string.IsNullOrEmpty(track.FilePath) && _iPod.FileSystem.FileExists(track.FilePath))
                {
                    track.FileIsExist = true;
                    length = _iPod.FileSystem.GetFileLength(track.FilePath);
                }
                track._NewfileSize = new IPodTrackSize(length);
            }
            LogMessager.WriteInfo(string.Format("Media library: {0} tracks, {1} playlists.", _tracks.Count, _playlists.Count));
        }

        /// <summary>
        /// 每个媒体的封面（artwork_token 中 entity_type 0 为媒体）
        /// </summary>
        private void QueryArtwork(Dictionary<long, Track> byPid)
        {
            using (SqliteCommand cmd = new SqliteCommand("select t.entity_pid, a.artwork_type, a.relative_path from artwork_token as t "
                + "inner join artwork as a on a.artwork_token = t.artwork_token where t.entity_type = 0 order by t.entity_pid", _mediaLibraryConnection))
            {
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Track track;
                        string relativePath = GetString(reader, 2);
                        if (!byPid.TryGetValue(GetLong(reader, 0), out track) || string.IsNullOrEmpty(relativePath))
                        {
                            continue;
                        }
                        TrackArtwork artwork = new TrackArtwork();
                        artwork.FormatType = GetLong(reader, 1).ToString();
                        artwork.FilePath = ArtworkFolder + relativePath.TrimStart('/');
                        track.ArtworkList.Add(artwork);
                        if (string.IsNullOrEmpty(track.DeviceArtworkPath))
                        {
                            track.DeviceArtworkPath = artwork.FilePath;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 播放列表（container）及其媒体（container_item，按 position 排列）
        /// </summary>
        private void QueryPlaylists(Dictionary<long, Track> byPid)
        {
            List<ContainerItem> items = new List<ContainerItem>();
            using (SqliteCommand cmd = new SqliteCommand("select container_pid, item_pid from container_item order by container_pid, position", _mediaLibraryConnection))
            {
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ContainerItem item = new ContainerItem();
                        item.ContainerPid = GetLong(reader, 0);
                        item.ItemPid = GetLong(reader, 1);
                        items.Add(item);
                    }
                }
            }
            using (SqliteCommand cmd = new SqliteCommand("select container_pid, name, distinguished_kind, is_hidden, smart_criteria from container order by container_pid", _mediaLibraryConnection))
            {
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        PlaylistFromSqlite row = new PlaylistFromSqlite();
                        row.DBID = GetLong(reader, 0);
                        row.Name = GetString(reader, 1) ?? "";
                        row.DistinguishedKind = (int)GetLong(reader, 2);
                        row.IsSmartPlaylist = !reader.IsDBNull(4);
                        List<Track> tracks = new List<Track>();
                        foreach (ContainerItem item in items.FindAll(c => c.ContainerPid == row.DBID))
                        {
                            Track track;
                            if (byPid.TryGetValue(item.ItemPid, out track))
                            {
                                row.TrackItems.Add(item.ItemPid);
                                tracks.Add(track);
                                if (!track.PlaylistPids.Contains(row.DBID))
                                {
                                    track.PlaylistPids.Add(row.DBID);
                                }
                            }
                        }
                        _playlists.Add(new Playlist(row, GetLong(reader, 3) == 0, tracks));
                    }
                }
            }
        }

        private static long GetLong(SqliteDataReader reader, int i)
        {
            return reader.IsDBNull(i) ? 0 : Convert.ToInt64(reader.GetValue(i));
        }

        private static string GetString(SqliteDataReader reader, int i)
        {
            return reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i));
        }
    }
}
