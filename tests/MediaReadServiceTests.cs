using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BriviTec.Plist;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// The media reads and exports through the running MediaService and iBookService.
    /// </summary>
    [Collection("Service")]
    public class MediaReadServiceTests
    {
        private readonly ServiceFixture _service;

        public MediaReadServiceTests(ServiceFixture service)
        {
            _service = service;
        }

        private static Dictionary<string, object> Source(string name, string dbId, string devicePath)
        {
            return new Dictionary<string, object> { { name, new Dictionary<string, object> { { dbId, devicePath } } } };
        }

        [Fact]
        public void GetTracksListsTheLibraryAndPurchasesButNotVoiceMemos()
        {
            using (var session = new DeviceSession(_service, "00008030-READTRK00001"))
            {
                MediaDevice.MakeLibrary(session);
                MediaDevice.WriteDeviceFile(session, "/Purchases/buy.m4a", new byte[7]);
                MediaDevice.Sqlite(MediaDevice.LibraryPath(session), @"
insert into base_location values (4, 'Purchases');
insert into item values (103, 1, 0, 0, 1, 4, 0, 0, 0, 0, 0), (301, 1048576, 0, 0, 1, 0, 0, 0, 0, 0, 0);
insert into item_extra (item_pid, title, location, file_size) values (103, 'Bought', 'buy.m4a', 7), (301, 'Memo', null, 0);
");
                var tracks = MediaDevice.Tracks(session);
                Assert.Equal(new long[] { 101, 102, 103, 201 }, tracks.Keys.OrderBy(k => k));
                Assert.Equal(new object[] { "Blue Song", "The Band", "First", "/iTunes_Control/Music/F00/AAAA.mp3", true, "1:01" },
                    new[] { "Title", "Artist", "Album", "FilePath", "FileIsExist", "Length" }.Select(k => tracks[101][k]));
                Assert.Equal(7L, ((Dictionary<string, object>)tracks[103]["IPodTrackSize"])["ByteCount"]);
            }
        }

        [Fact]
        public void GetTracksArtworkCopiesTheCovers()
        {
            using (var session = new DeviceSession(_service, "00008030-READART00001"))
            {
                MediaDevice.MakeLibrary(session);
                MediaDevice.WriteDeviceFile(session, "/iTunes_Control/iTunes/Artwork/Originals/ab/cover1", new byte[] { 9, 8, 7 });
                MediaDevice.Sqlite(MediaDevice.LibraryPath(session), @"
insert into artwork_token values ('t1', 0, 1, 101, 0);
insert into artwork values ('t1', 0, 'ab/cover1', 1);
");
                MediaDevice.Tracks(session);
                string pc = ServiceFixture.NewPcFolder();
                var reply = session.Call("MediaService", new Dictionary<string, object> {
                    { "Command", "GetTracksArtwork" }, { "dbid", new List<object> { "101", "102" } }, { "ArtworkPath", pc } }).Last();
                Assert.Equal("ok", reply["state"]);
                Assert.Equal(new Dictionary<string, object> { { "101", "cover1" } }, reply["ArtworkList"]);
                Assert.Equal(new byte[] { 9, 8, 7 }, File.ReadAllBytes(Path.Combine(pc, "cover1")));
            }
        }

        [Fact]
        public void GetPlaylistListsThePlaylistsWithTheirTracks()
        {
            using (var session = new DeviceSession(_service, "00008030-READPLST0001"))
            {
                MediaDevice.MakeLibrary(session);
                var playlists = MediaDevice.Playlists(session);
                Assert.Equal("Road Trip", playlists[1]["Name"]);
                Assert.True((bool)playlists[1]["IsUserDefinedPlaylist"]);
                Assert.Equal(new long[] { 101 }, MediaDevice.TrackIds(playlists[1]));
                Assert.True((bool)playlists[2]["IsPodcastPlaylist"]);
            }
        }

        [Fact]
        public void GetRingtoneListsTheRingtonesOnTheDevice()
        {
            using (var session = new DeviceSession(_service, "00008030-READRING0001"))
            {
                MediaDevice.WriteDeviceFile(session, "/iTunes_Control/Ringtones/RING.m4r", new byte[12]);
                MediaDevice.WriteDeviceFile(session, "/iTunes_Control/iTunes/Ringtones.plist", Encoding.UTF8.GetBytes(PListReadWrite.writeXml(new Dictionary<string, object> {
                    { "Ringtones", new Dictionary<string, object> {
                        { "RING.m4r", new Dictionary<string, object> { { "Name", "Bell" }, { "PID", 4242L }, { "Total Time", 30000L } } },
                        { "GONE.m4r", new Dictionary<string, object> { { "Name", "Gone" }, { "PID", 4343L } } } } } })));
                var reply = session.Call("MediaService", new Dictionary<string, object> { { "Command", "GetRingtone" } }).Last();
                var bell = (Dictionary<string, object>)((List<object>)reply["Trackslist"]).Single();
                Assert.Equal(new object[] { "Bell", 4242L, "/iTunes_Control/Ringtones/RING.m4r", "0:30" },
                    new[] { "Title", "DBId", "FilePath", "Length" }.Select(k => bell[k]));
            }
        }

        [Fact]
        public void ExportTracksCopiesUnderFreeNames()
        {
            using (var session = new DeviceSession(_service, "00008030-READEXP00001"))
            {
                MediaDevice.MakeLibrary(session);
                string pc = ServiceFixture.NewPcFolder();
                for (int i = 0; i < 2; i++)
                {
                    var replies = session.Call("MediaService", new Dictionary<string, object> { { "Command", "ExportTracks" }, { "nodes", "Category_Music" },
                        { "source", Source("Blue", "101", "/iTunes_Control/Music/F00/AAAA.mp3") }, { "destination", pc } });
                    Assert.Contains(replies, r => "FileCopy".Equals(r["state"]));
                    Assert.Equal("ok", replies.Last()["state"]);
                    Assert.Equal(new List<object> { "101" }, replies.Last()["DBId"]);
                }
                Assert.Equal(100, new FileInfo(Path.Combine(pc, "Blue.mp3")).Length);
                Assert.Equal(100, new FileInfo(Path.Combine(pc, "Blue(0).mp3")).Length);
            }
        }

        [Fact]
        public void ExportTracks1CopiesTheTracks()
        {
            using (var session = new DeviceSession(_service, "00008030-READEXP10001"))
            {
                MediaDevice.MakeLibrary(session);
                string pc = ServiceFixture.NewPcFolder();
                var reply = session.Call("MediaService", new Dictionary<string, object> { { "Command", "ExportTracks1" },
                    { "source", Source("Red", "102", "/iTunes_Control/Music/F01/BBBB.mp3") }, { "destination", pc } }).Last();
                Assert.Equal("ok", reply["state"]);
                Assert.Equal(50, new FileInfo(Path.Combine(pc, "Red.mp3")).Length);
            }
        }

        [Fact]
        public void BookGetTracksListsTheBooksAndWritesTheirCovers()
        {
            using (var session = new DeviceSession(_service, "00008030-READBOOK0001"))
            {
                MediaDevice.MakeLibrary(session);
                MediaDevice.WriteDeviceFile(session, "/Books/Thumbnails/201.png", new byte[] { 1, 2, 3 });
                string pc = ServiceFixture.NewPcFolder();
                var books = (List<object>)session.Call("iBookService", new Dictionary<string, object> { { "Command", "GetTracks" }, { "ArtworkPath", pc } }).Last()["Trackslist"];
                var book = (Dictionary<string, object>)books.Single();
                Assert.Equal(new object[] { "Moby", "Herman", "201", "201.png", "Books" },
                    new[] { "Title", "Artist", "PersistentID", "ArtworkPath", "MediaTypeName" }.Select(k => book[k]));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(pc, "201.png")));
            }
        }

        [Fact]
        public void BookExportTracksZipsAnEpubFolder()
        {
            using (var session = new DeviceSession(_service, "00008030-READBEXP0001"))
            {
                MediaDevice.MakeLibrary(session);
                string pc = ServiceFixture.NewPcFolder();
                var reply = session.Call("iBookService", new Dictionary<string, object> { { "Command", "ExportTracks" }, { "destination", pc },
                    { "source", new Dictionary<string, object> { { "Moby", new Dictionary<string, object> { { "201", "/Books/201.epub" }, { "length", "30" } } } } } }).Last();
                Assert.Equal("ok", reply["state"]);
                using (var zip = new ZipFile(Path.Combine(pc, "Moby.epub")))
                {
                    Assert.Equal(new[] { "OEBPS/content.opf", "mimetype" }, zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));
                }
            }
        }
    }
}
