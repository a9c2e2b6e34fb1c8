using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using BriviTec.Plist;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// A device's media partition for the media jobs: a media library (MediaLibrary.sqlitedb, the tables the
    /// project's SQL reads), its music files, and books; and the service calls that read them back.
    /// </summary>
    public static class MediaDevice
    {
        public const string Schema = @"
create table db_info (db_pid INTEGER);
create table item (item_pid INTEGER PRIMARY KEY, media_type INTEGER, track_number INTEGER, date_added INTEGER, in_my_library INTEGER,
  base_location_id INTEGER, item_artist_pid INTEGER, album_pid INTEGER, album_artist_pid INTEGER, composer_pid INTEGER, genre_id INTEGER);
create table item_extra (item_pid INTEGER PRIMARY KEY, title TEXT, location TEXT, file_size INTEGER, total_time_ms INTEGER, year INTEGER,
  disc_count INTEGER, date_modified INTEGER, comment TEXT, description TEXT, location_kind_id INTEGER);
create table base_location (base_location_id INTEGER PRIMARY KEY, path TEXT);
create table item_artist (item_artist_pid INTEGER PRIMARY KEY, item_artist TEXT, sort_item_artist TEXT);
create table album_artist (album_artist_pid INTEGER PRIMARY KEY, album_artist TEXT);
create table album (album_pid INTEGER PRIMARY KEY, album TEXT, album_artist_pid INTEGER, representative_item_pid INTEGER);
create table genre (genre_id INTEGER PRIMARY KEY, genre TEXT);
create table composer (composer_pid INTEGER PRIMARY KEY, composer TEXT);
create table location_kind (location_kind_id INTEGER PRIMARY KEY, kind TEXT);
create table item_playback (item_pid INTEGER PRIMARY KEY, bit_rate INTEGER, sample_rate INTEGER, has_video INTEGER);
create table item_stats (item_pid INTEGER PRIMARY KEY, play_count_user INTEGER, date_played INTEGER, user_rating INTEGER, bookmark_time_ms INTEGER);
create table container (container_pid INTEGER PRIMARY KEY, name TEXT, distinguished_kind INTEGER, is_hidden INTEGER, smart_criteria BLOB);
create table container_item (container_item_pid INTEGER PRIMARY KEY AUTOINCREMENT, container_pid INTEGER, item_pid INTEGER, position INTEGER);
create table artwork_token (artwork_token TEXT, artwork_source_type INTEGER, artwork_type INTEGER, entity_pid INTEGER, entity_type INTEGER);
create table artwork (artwork_token TEXT PRIMARY KEY, artwork_source_type INTEGER, relative_path TEXT, artwork_type INTEGER);
";

        /// <summary>
        /// Two songs of "The Band" (101 "Blue Song" in the playlist "Road Trip" (1), 102 "Red Song"), a podcast
        /// playlist (2), the book 201 "Moby" (an .epub folder listed in Books.plist) and the songs' files.
        /// </summary>
        public static void MakeLibrary(DeviceSession session)
        {
            WriteDeviceFile(session, "/iTunes_Control/Music/F00/AAAA.mp3", new byte[100]);
            WriteDeviceFile(session, "/iTunes_Control/Music/F01/BBBB.mp3", new byte[50]);
            WriteDeviceFile(session, "/Books/201.epub/OEBPS/content.opf", Encoding.ASCII.GetBytes("<package/>"));
            WriteDeviceFile(session, "/Books/201.epub/mimetype", Encoding.ASCII.GetBytes("application/epub+zip"));
            PListReadWrite.writeXml(new Dictionary<string, object> { { "Books", new List<object> {
                new Dictionary<string, object> { { "Name", "Moby" }, { "Artist", "Herman" }, { "Persistent ID", "201" }, { "Path", "201.epub" } } } } },
                Path.Combine(session.DeviceFolder, "Media", "Books", "Books.plist"));
            Sqlite(LibraryPath(session), Schema + @"
insert into db_info values (77);
insert into base_location values (1, 'iTunes_Control/Music/F00'), (2, 'iTunes_Control/Music/F01'), (3, 'Books');
insert into item_artist values (1, 'The Band', 'Band');
insert into album_artist values (1, 'The Band');
insert into album values (1, 'First', 1, 101);
insert into genre values (1, 'Rock');
insert into location_kind values (1, 'MPEG audio file');
insert into item values (101, 1, 1, 0, 1, 1, 1, 1, 1, 0, 1), (102, 1, 2, 0, 1, 2, 1, 1, 1, 0, 1), (201, 4194304, 0, 0, 1, 3, 0, 0, 0, 0, 0);
insert into item_extra values (101, 'Blue Song', 'AAAA.mp3', 100, 61000, 1999, 1, 0, null, null, 1),
  (102, 'Red Song', 'BBBB.mp3', 50, 1000, 2001, 1, 0, null, null, 1), (201, 'Moby', '201.epub', 20, 0, 0, 0, 0, null, null, 0);
insert into container values (1, 'Road Trip', 0, 0, null), (2, 'Podcasts', 1, 0, null);
insert into container_item (container_pid, item_pid, position) values (1, 101, 0);
");
        }

        public static string LibraryPath(DeviceSession session)
        {
            return Path.Combine(session.DeviceFolder, "Media", "iTunes_Control", "iTunes", "MediaLibrary.sqlitedb");
        }

        public static void Sqlite(string db, string sql)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(db));
            var info = new ProcessStartInfo("sqlite3", "\"" + db + "\"") { UseShellExecute = false, RedirectStandardInput = true };
            using (Process p = Process.Start(info))
            {
                p.StandardInput.Write(sql);
                p.StandardInput.Close();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        public static void WriteDeviceFile(DeviceSession session, string devicePath, byte[] data)
        {
            string path = DevicePath(session, devicePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
        }

        /// <summary>Where a path of the media partition lies in the device folder.</summary>
        public static string DevicePath(DeviceSession session, string devicePath)
        {
            return Path.Combine(session.DeviceFolder, "Media", devicePath.TrimStart('/'));
        }

        /// <summary>GetTracks through the running MediaService: track dicts by DBId.</summary>
        public static Dictionary<long, Dictionary<string, object>> Tracks(DeviceSession session)
        {
            var reply = session.Call("MediaService", new Dictionary<string, object> { { "Command", "GetTracks" }, { "ArtworkPath", "" } }).Last();
            return ((List<object>)reply["Trackslist"]).Cast<Dictionary<string, object>>().ToDictionary(t => (long)t["DBId"]);
        }

        /// <summary>GetPlaylist through the running MediaService: playlist dicts by Id.</summary>
        public static Dictionary<long, Dictionary<string, object>> Playlists(DeviceSession session)
        {
            var reply = session.Call("MediaService", new Dictionary<string, object> { { "Command", "GetPlaylist" }, { "ArtworkPath", "" } }).Last();
            return ((List<object>)reply["Playlist"]).Cast<Dictionary<string, object>>().ToDictionary(p => (long)p["Id"]);
        }

        public static long[] TrackIds(Dictionary<string, object> playlist)
        {
            return ((List<object>)playlist["Trackslist"]).Cast<Dictionary<string, object>>().Select(t => (long)t["DBId"]).ToArray();
        }
    }
}
