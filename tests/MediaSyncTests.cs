using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BriviTec.Plist;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// The media changes through the running MediaService and iBookService: each is synced to the device
    /// (AirTraffic) and shows in a later read.
    /// </summary>
    [Collection("Service")]
    public class MediaSyncTests
    {
        private readonly ServiceFixture _service;

        public MediaSyncTests(ServiceFixture service)
        {
            _service = service;
        }

        private static List<Dictionary<string, object>> Media(DeviceSession session, Dictionary<string, object> request)
        {
            return session.Call("MediaService", request);
        }

        [Fact]
        public void AddPlaylistMakesAnEmptyPlaylist()
        {
            using (var session = new DeviceSession(_service, "00008030-SYNCADD00001"))
            {
                MediaDevice.MakeLibrary(session);
                var replies = Media(session, new Dictionary<string, object> { { "Command", "AddPlaylist" }, { "addName", "Gym" } });
                Assert.Equal("ok", replies.Last()["state"]);
                var gym = MediaDevice.Playlists(session).Values.Single(p => "Gym".Equals(p["Name"]));
                Assert.True((bool)gym["IsUserDefinedPlaylist"]);
                Assert.Empty(MediaDevice.TrackIds(gym));
                // The sync plan and its signature are gone once the device took them.
                Assert.Empty(Directory.GetFiles(MediaDevice.DevicePath(session, "/iTunes_Control/Sync/Media")));
            }
        }

        [Fact]
        public void DelPlaylistDeletesThePlaylists()
        {
            using (var session = new DeviceSession(_service, "00008030-SYNCDEL00001"))
            {
                MediaDevice.MakeLibrary(session);
                Media(session, new Dictionary<string, object> { { "Command", "AddPlaylist" }, { "addName", "Gym" } });
                long gym = MediaDevice.Playlists(session).Single(p => "Gym".Equals(p.Value["Name"])).Key;
                Assert.Equal("ok", Media(session, new Dictionary<string, object> { { "Command", "DelPlaylist" }, { "PlayIdlist", "1," + gym } }).Last()["state"]);
                Assert.Equal(new long[] { 2 }, MediaDevice.Playlists(session).Keys);
            }
        }

        [Fact]
        public void AddTrackToPlaylistAppendsTheTracks()
        {
            using (var session = new DeviceSession(_service, "00008030-SYNCADDT0001"))
            {
                MediaDevice.MakeLibrary(session);
                Assert.Equal("ok", Media(session, new Dictionary<string, object> {
                    { "Command", "AddTrackToPlaylist" }, { "dbidlist", "102,101" }, { "PlayIdlist", "1" } }).Last()["state"]);
                Assert.Equal(new long[] { 101, 102 }, MediaDevice.TrackIds(MediaDevice.Playlists(session)[1]));
                Assert.Equal("1", MediaDevice.Tracks(session)[102]["PlaylistPids"]);
            }
        }

        [Fact]
        public void RemoveTrackToPlaylistTakesTheTracksOut()
        {
            using (var session = new DeviceSession(_service, "00008030-SYNCREMT0001"))
            {
                MediaDevice.MakeLibrary(session);
                Assert.Equal("ok", Media(session, new Dictionary<string, object> {
                    { "Command", "RemoveTrackToPlaylist" }, { "dbidlist", "101" }, { "PlayIdlist", "1" } }).Last()["state"]);
                Assert.Empty(MediaDevice.TrackIds(MediaDevice.Playlists(session)[1]));
                // The track itself stays in the library.
                Assert.True(MediaDevice.Tracks(session).ContainsKey(101));
            }
        }

        [Fact]
        public void UpdatePlaylistRenamesIt()
        {
            using (var session = new DeviceSession(_service, "00008030-SYNCREN00001"))
            {
                MediaDevice.MakeLibrary(session);
                Assert.Equal("ok", Media(session, new Dictionary<string, object> {
                    { "Command", "UpdatePlaylist" }, { "UpdateName", "Long Drive" }, { "PlayId", "1" } }).Last()["state"]);
                var trip = MediaDevice.Playlists(session)[1];
                Assert.Equal("Long Drive", trip["Name"]);
                Assert.Equal(new long[] { 101 }, MediaDevice.TrackIds(trip));
            }
        }

        [Fact]
        public void PlaylistJobsAnswerOffForWhatTheyCannotDo()
        {
            using (var session = new DeviceSession(_service, "00008030-SYNCPLERR001"))
            {
                MediaDevice.MakeLibrary(session);
                // No playlist 999: the procedure stops before any sync.
                var rename = Media(session, new Dictionary<string, object> { { "Command", "UpdatePlaylist" }, { "UpdateName", "X" }, { "PlayId", "999" } });
                Assert.Equal("off", rename.Last()["state"]);
                Assert.Equal("off", Media(session, new Dictionary<string, object> {
                    { "Command", "AddTrackToPlaylist" }, { "dbidlist", "101" }, { "PlayIdlist", "999" } }).Last()["state"]);
                // A track that is not on the device.
                Assert.Equal("off", Media(session, new Dictionary<string, object> {
                    { "Command", "AddTrackToPlaylist" }, { "dbidlist", "555" }, { "PlayIdlist", "1" } }).Last()["state"]);
                // The device's own podcast playlist can't be deleted.
                var delete = Media(session, new Dictionary<string, object> { { "Command", "DelPlaylist" }, { "PlayIdlist", "2" } });
                Assert.Equal("off", delete.Last()["state"]);
                Assert.Equal("MSG_Playlist_Delete_Not_Allowed", delete.Last()["msg"]);
                Assert.Equal(new long[] { 1, 2 }, MediaDevice.Playlists(session).Keys.OrderBy(k => k));
                Assert.Equal("Road Trip", MediaDevice.Playlists(session)[1]["Name"]);
            }
        }

        [Fact]
        public void UpdteTracksEditsTheTags()
        {
            using (var session = new DeviceSession(_service, "00008030-SYNCTAGS0001"))
            {
                MediaDevice.MakeLibrary(session);
                string pc = ServiceFixture.NewPcFolder(), cover = Path.Combine(pc, "moon.jpg");
                File.WriteAllBytes(cover, new byte[] { 1, 2, 3 });
                var edit = new Dictionary<string, object> { { "DBId", "101" }, { "Title", "Blue Moon" }, { "Artist", "New Band" }, { "Album", "Second" },
                    { "AlbumArtist", "New Band" }, { "Genre", "Jazz" }, { "Composer", "Writer" }, { "Comment", "fine" }, { "Year", "2005" },
                    { "ArtworkPath", cover } };
                var replies = Media(session, new Dictionary<string, object> {
                    { "Command", "UpdteTracks" }, { "nodes", "Category_Music" }, { "dbidlist", new List<object> { edit } } });
                Assert.Equal("ok", replies.Last()["state"]);
                var reported = (Dictionary<string, object>)((List<object>)replies.Last()["Trackslist"]).Single();
                Assert.Equal("Blue Moon", reported["Title"]);

                var tracks = MediaDevice.Tracks(session);
                var song = tracks[101];
                Assert.Equal(new object[] { "Blue Moon", "New Band", "Second", "New Band", "Jazz", "Writer", "fine", 2005L },
                    new[] { "Title", "Artist", "Album", "AlbumArtist", "Genre", "Composer", "Comment", "Year" }.Select(k => song[k]));
                // The other song keeps its names.
                Assert.Equal(new object[] { "Red Song", "The Band", "First" }, new[] { "Title", "Artist", "Album" }.Select(k => tracks[102][k]));
                // The new cover is the song's.
                var artwork = session.Call("MediaService", new Dictionary<string, object> {
                    { "Command", "GetTracksArtwork" }, { "dbid", new List<object> { "101" } }, { "ArtworkPath", pc } }).Last();
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(pc, (string)((Dictionary<string, object>)artwork["ArtworkList"])["101"])));
            }
        }

        [Fact]
        public void UpdteTracksOnALockedDeviceAnswersOff()
        {
            using (var session = new DeviceSession(_service, "00008030-SYNCLOCK0001"))
            {
                MediaDevice.MakeLibrary(session);
                ServiceFixture.SetLockdownValue(session.DeviceFolder, "PasscodeLocked", true);
                var edit = new Dictionary<string, object> { { "DBId", "101" }, { "Title", "Blue Moon" } };
                var replies = Media(session, new Dictionary<string, object> {
                    { "Command", "UpdteTracks" }, { "nodes", "Category_Music" }, { "dbidlist", new List<object> { edit } } });
                Assert.Equal("off", replies.Last()["state"]);
                Assert.Equal("ImportSync_Failed", replies.Last()["msg"]);
                Assert.Equal("Blue Song", MediaDevice.Tracks(session)[101]["Title"]);
            }
        }

        [Fact]
        public void DeleteTracksRemovesTracksAndTheirFiles()
        {
            using (var session = new DeviceSession(_service, "00008030-SYNCDELT0001"))
            {
                MediaDevice.MakeLibrary(session);
                Assert.Equal("ok", Media(session, new Dictionary<string, object> {
                    { "Command", "DeleteTracks" }, { "nodes", "Category_Music" }, { "dbidlist", "101" } }).Last()["state"]);
                Assert.Equal(new long[] { 102 }, MediaDevice.Tracks(session).Keys.Where(k => k < 200));
                Assert.False(File.Exists(MediaDevice.DevicePath(session, "/iTunes_Control/Music/F00/AAAA.mp3")));
                Assert.True(File.Exists(MediaDevice.DevicePath(session, "/iTunes_Control/Music/F01/BBBB.mp3")));
                Assert.Empty(MediaDevice.TrackIds(MediaDevice.Playlists(session)[1]));
                Assert.Equal("off", Media(session, new Dictionary<string, object> {
                    { "Command", "DeleteTracks" }, { "nodes", "Category_Music" }, { "dbidlist", "101" } }).Last()["state"]);
            }
        }

        [Fact]
        public void DeleteTracksOfVoiceMemosGoesThroughTheRecordings()
        {
            using (var session = new DeviceSession(_service, "00008030-SYNCMEMO0001"))
            {
                MediaDevice.MakeLibrary(session);
                MediaDevice.WriteDeviceFile(session, "/Recordings/20130909 100000.m4a", Encoding.ASCII.GetBytes("memo"));
                MediaDevice.Sqlite(MediaDevice.DevicePath(session, "/Recordings/Recordings.db"), @"
create table ZRECORDING (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZDATE TIMESTAMP, ZDURATION FLOAT, ZCUSTOMLABEL VARCHAR, ZPATH VARCHAR, ZUNIQUEID VARCHAR);
insert into ZRECORDING values (101, 1, 1, 400000000, 12.5, 'Lecture', '/var/mobile/Media/Recordings/20130909 100000.m4a', 'A-1');
");
                Assert.Equal("ok", Media(session, new Dictionary<string, object> { { "Command", "DeleteTracks" }, { "nodes", "Category_VoiceMemos" },
                    { "dbidlist", "101" }, { "Pathlist", "/Recordings/20130909 100000.m4a" } }).Last()["state"]);
                var memos = (List<object>)Media(session, new Dictionary<string, object> { { "Command", "GetVoiceMemos" } }).Last()["VoiceMemos"];
                Assert.Empty(memos);
                Assert.False(File.Exists(MediaDevice.DevicePath(session, "/Recordings/20130909 100000.m4a")));
                // The memo's number is no library track's: the song 101 stays.
                Assert.True(MediaDevice.Tracks(session).ContainsKey(101));
            }
        }

        [Fact]
        public void BookTagsAreEditedInTheLibraryAndTheBookList()
        {
            using (var session = new DeviceSession(_service, "00008030-SYNCBOOK0001"))
            {
                MediaDevice.MakeLibrary(session);
                var edit = new Dictionary<string, object> { { "DBId", "201" }, { "Title", "Moby Dick" }, { "Artist", "Melville" } };
                // A DBId that no book has, before the known one, is passed over.
                var unknown = new Dictionary<string, object> { { "DBId", "999" }, { "Title", "Nobody" } };
                Assert.Equal("ok", session.Call("iBookService", new Dictionary<string, object> {
                    { "Command", "UpdteTracks" }, { "nodes", "Category_iBooks" }, { "dbidlist", new List<object> { unknown, edit } } }).Last()["state"]);
                var books = (List<object>)session.Call("iBookService", new Dictionary<string, object> {
                    { "Command", "GetTracks" }, { "ArtworkPath", Path.GetTempPath() } }).Last()["Trackslist"];
                var book = (Dictionary<string, object>)books.Single();
                Assert.Equal(new object[] { "Moby Dick", "Melville" }, new[] { book["Title"], book["Artist"] });
                var list = (Dictionary<string, object>)PListReadWrite.readPlist(MediaDevice.DevicePath(session, "/Books/Books.plist"));
                Assert.Equal("Moby Dick", ((Dictionary<string, object>)((List<object>)list["Books"]).Single())["Name"]);
            }
        }

        [Fact]
        public void BooksAreDeletedWithTheirFiles()
        {
            using (var session = new DeviceSession(_service, "00008030-SYNCBDEL0001"))
            {
                MediaDevice.MakeLibrary(session);
                Assert.Equal("ok", session.Call("iBookService", new Dictionary<string, object> {
                    { "Command", "DeleteTracks" }, { "nodes", "Category_iBooks" }, { "dbidlist", "201" } }).Last()["state"]);
                var books = (List<object>)session.Call("iBookService", new Dictionary<string, object> {
                    { "Command", "GetTracks" }, { "ArtworkPath", Path.GetTempPath() } }).Last()["Trackslist"];
                Assert.Empty(books);
                Assert.False(Directory.Exists(MediaDevice.DevicePath(session, "/Books/201.epub")));
                Assert.Equal(new long[] { 101, 102 }, MediaDevice.Tracks(session).Keys.OrderBy(k => k));
            }
        }

        [Fact]
        public void WithoutAirTrafficTheLibraryIsWrittenBack()
        {
            using (var session = new DeviceSession(_service, "00008030-SYNCIOS40001"))
            {
                MediaDevice.MakeLibrary(session);
                // An iOS 4 device: the changes are saved into its library by the program itself.
                ServiceFixture.SetLockdownValue(session.DeviceFolder, "ProductVersion", "4.3.5");
                session.Call("IpodBaseInfoService", new Dictionary<string, object> { { "Command", "RefreshBaseInfo" } });
                var replies = Media(session, new Dictionary<string, object> { { "Command", "UpdatePlaylist" }, { "UpdateName", "Long Drive" }, { "PlayId", "1" } });
                Assert.Equal("ok", replies.Last()["state"]);
                Assert.Contains(replies, r => "Updating database data, please wait…".Equals(r["msg"]));
                Assert.False(Directory.Exists(MediaDevice.DevicePath(session, "/iTunes_Control/Sync")));
                Assert.Equal("ok", Media(session, new Dictionary<string, object> { { "Command", "DeleteTracks" }, { "nodes", "Category_Music" }, { "dbidlist", "102" } }).Last()["state"]);
                Assert.Equal("Long Drive", MediaDevice.Playlists(session)[1]["Name"]);
                Assert.Equal(new long[] { 101 }, MediaDevice.Tracks(session).Keys.Where(k => k < 200));
                Assert.False(File.Exists(MediaDevice.DevicePath(session, "/iTunes_Control/Music/F01/BBBB.mp3")));
            }
        }
    }
}
