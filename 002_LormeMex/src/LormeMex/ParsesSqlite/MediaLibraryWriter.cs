using System.Collections.Generic;
using LormeMex.Parsers.iTunesDB;
using Mono.Data.Sqlite;

namespace LormeMex.ParsesSqlite
{
    /// <summary>
    /// 把内存中的媒体库写入 MediaLibrary.sqlitedb 的本地副本：不在列表中的媒体删除，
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
