using System.Collections.Generic;
using LormeMex.Parsers.iTunesDB;
using Mono.Data.Sqlite;

namespace LormeMex.ParsesSqlite
{
    /// <summary>
    /// 把内存中的媒体库写入 MediaLibrary.sqlitedb 的本地副本：不在列表中的媒体删除，新导入的（IsDirty，库中还没有）插入，
    /// 改过的信息（IsUpdate）写入，播放列表按列表新建、改名、删除；返回删除的媒体在设备上的文件
    /// </summary>
    public class MediaLibraryWriter
    {
        private readonly string _dbPath;
        private SqliteConnection _connection;

        public MediaLibraryWriter(string dbPath)
        {
            _dbPath = dbPath;
        }

        public List<string> Write(List<Track> tracks, PlaylistList playlists)
        {
            List<string> deletedFiles = new List<string>();
            using (_connection = new SqliteConnection("Data Source=" + _dbPath + ";Version=3;"))
            {
                _connection.Open();
                using (SqliteTransaction transaction = _connection.BeginTransaction())
                {
                    HashSet<long> keep = new HashSet<long>();
                    foreach (Track track in tracks)
                    {
                        keep.Add(track.DBId);
                    }
                    foreach (long pid in ReadIds("select item_pid from item"))
                    {
                        if (!keep.Contains(pid))
                        {
                            object location = Scalar("select b.path || '/' || e.location from item_extra as e inner join item as i on i.item_pid = e.item_pid "
                                + "inner join base_location as b on b.base_location_id = i.base_location_id where e.item_pid = @pid", "@pid", pid);
                            if (location is string)
                            {
                                deletedFiles.Add("/" + ((string)location).TrimStart('/'));
                            }
                            foreach (string table in new string[] { "item", "item_extra", "item_playback", "item_stats", "container_item" })
                            {
                                Execute("delete from " + table + " where item_pid = @pid", "@pid", pid);
                            }
                        }
                    }
                    List<long> stored = ReadIds("select item_pid from item");
                    foreach (Track track in tracks.FindAll(t => t.IsDirty && !stored.Contains(t.DBId)))
                    {
                        InsertTrack(track);
                    }
                    foreach (Track track in tracks.FindAll(t => t.IsUpdate))
                    {
                        UpdateTrack(track);
                    }

                    HashSet<long> playlistIds = new HashSet<long>();
                    foreach (Playlist playlist in playlists)
                    {
                        playlistIds.Add(playlist.Id);
                    }
                    List<long> existing = ReadIds("select container_pid from container");
                    foreach (long pid in existing)
                    {
                        if (!playlistIds.Contains(pid))
                        {
                            Execute("delete from container_item where container_pid = @pid", "@pid", pid);
                            Execute("delete from container where container_pid = @pid", "@pid", pid);
                        }
                    }
                    foreach (Playlist playlist in playlists.FindAll(p => p.IsDirty))
                    {
                        string sql = existing.Contains(playlist.Id) ? "update container set name = @name where container_pid = @pid"
                            : "insert into container (container_pid, name, distinguished_kind, is_hidden) values (@pid, @name, 0, 0)";
                        Execute(sql, "@pid", playlist.Id, "@name", playlist.Name);
                        Execute("delete from container_item where container_pid = @pid", "@pid", playlist.Id);
                        long position = 0;
                        foreach (Track track in playlist.Tracks)
                        {
                            Execute("insert into container_item (container_pid, item_pid, position) values (@pid, @item, @position)",
                                "@pid", playlist.Id, "@item", track.DBId, "@position", position++);
                        }
                    }
                    transaction.Commit();
                }
            }
            return deletedFiles;
        }

        /// <summary>
        /// 新媒体的各行：位置（目录与文件名）、大小、时长、类型与播放参数；名称由 UpdateTrack 写入
        /// </summary>
        private void InsertTrack(Track track)
        {
            string folder = track.FilePath.Substring(0, track.FilePath.LastIndexOf('/')).Trim('/');
            long now = (long)(System.DateTime.UtcNow - new System.DateTime(2001, 1, 1)).TotalSeconds;
            Execute("insert into item (item_pid, media_type, track_number, date_added, in_my_library, base_location_id) values (@pid, @type, @number, @now, 1, @base)",
                "@pid", track.DBId, "@type", (long)track.MediaType, "@number", (long)track.TrackNumber, "@now", now,
                "@base", NameId("base_location", "base_location_id", "path", folder));
            Execute("insert into item_extra (item_pid, location, file_size, total_time_ms, disc_count, location_kind_id) values (@pid, @location, @size, @time, @discs, @kind)",
                "@pid", track.DBId, "@location", track.FilePath.Substring(track.FilePath.LastIndexOf('/') + 1), "@size", track.FileSize.NewByteCount,
                "@time", (long)track.Length.MilliSeconds, "@discs", (long)track.TotalDiscCount, "@kind", NameId("location_kind", "location_kind_id", "kind", track.FileType));
            Execute("insert into item_playback (item_pid, bit_rate, sample_rate, has_video) values (@pid, @rate, @sample, @video)",
                "@pid", track.DBId, "@rate", (long)track.Bitrate, "@sample", (long)track.SampleRate, "@video", track.IsVideo ? 1 : 0);
            Execute("insert into item_stats (item_pid, play_count_user, date_played, user_rating, bookmark_time_ms) values (@pid, 0, 0, 0, 0)", "@pid", track.DBId);
            UpdateTrack(track);
        }

        private void UpdateTrack(Track track)
        {
            long artist = NameId("item_artist", "item_artist_pid", "item_artist", track.Artist);
            long albumArtist = NameId("album_artist", "album_artist_pid", "album_artist", track.AlbumArtist);
            long album = 0;
            if (!string.IsNullOrEmpty(track.Album))
            {
                object id = Scalar("select album_pid from album where album = @name and album_artist_pid = @artist", "@name", track.Album, "@artist", albumArtist);
                album = id != null ? (long)id : Insert("insert into album (album, album_artist_pid, representative_item_pid) values (@name, @artist, @item)",
                    "@name", track.Album, "@artist", albumArtist, "@item", track.DBId);
            }
            Execute("update item set item_artist_pid = @artist, album_artist_pid = @albumArtist, album_pid = @album, genre_id = @genre, composer_pid = @composer where item_pid = @pid",
                "@artist", artist, "@albumArtist", albumArtist, "@album", album,
                "@genre", NameId("genre", "genre_id", "genre", track.Genre),
                "@composer", NameId("composer", "composer_pid", "composer", track.Composer), "@pid", track.DBId);
            Execute("update item_extra set title = @title, year = @year, comment = @comment where item_pid = @pid",
                "@title", track.Title, "@year", (long)track.Year, "@comment", track.Comment, "@pid", track.DBId);
        }

        /// <summary>
        /// 名称所在行的编号，没有时新增一行；名称为空时为 0
        /// </summary>
        private long NameId(string table, string idColumn, string nameColumn, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }
            object id = Scalar("select " + idColumn + " from " + table + " where " + nameColumn + " = @name", "@name", name);
            return id != null ? (long)id : Insert("insert into " + table + " (" + nameColumn + ") values (@name)", "@name", name);
        }

        private List<long> ReadIds(string sql)
        {
            List<long> ids = new List<long>();
            using (SqliteCommand cmd = new SqliteCommand(sql, _connection))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    ids.Add(reader.GetInt64(0));
                }
            }
            return ids;
        }

        private SqliteCommand Command(string sql, object[] parameters)
        {
            SqliteCommand cmd = new SqliteCommand(sql, _connection);
            for (int i = 0; i + 1 < parameters.Length; i += 2)
            {
                cmd.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
            }
            return cmd;
        }

        private void Execute(string sql, params object[] parameters)
        {
            using (SqliteCommand cmd = Command(sql, parameters))
            {
                cmd.ExecuteNonQuery();
            }
        }

        private object Scalar(string sql, params object[] parameters)
        {
            using (SqliteCommand cmd = Command(sql, parameters))
            {
                return cmd.ExecuteScalar();
            }
        }

        private long Insert(string sql, params object[] parameters)
        {
            Execute(sql, parameters);
            return (long)Scalar("select last_insert_rowid()");
        }
    }
}
