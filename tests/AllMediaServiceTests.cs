using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// AllMedia through the running AllMediaService: the client's pending edits (playlists, tags, deletes, adds, photo albums)
    /// applied in one AirTraffic sync, and shown by a later read.
    /// </summary>
    [Collection("Service")]
    public class AllMediaServiceTests
    {
        private readonly ServiceFixture _service;

        public AllMediaServiceTests(ServiceFixture service)
        {
            _service = service;
        }

        private static List<Dictionary<string, object>> AllMedia(DeviceSession session, Dictionary<string, object> request)
        {
            request["Command"] = "AllMedia";
            return session.Call("AllMediaService", request);
        }

        private static Dictionary<string, object> Edits()
        {
            return new Dictionary<string, object> {
                { "nodes", "Category_Music" },
                { "AddUpdatePlaylist", new Dictionary<string, object> { { "Gym", new List<object> { "102" } } } },
                { "DeletePlayIdlist", "3" },
                { "RemoveTrackToPlaylist", new Dictionary<string, object> { { "1", new List<object> { "101" } } } },
                { "AddTrackToPlaylist", new Dictionary<string, object> { { "1", new List<object> { "102" } } } },
                { "UpdatePlaylist", new Dictionary<string, object> { { "1", "Long Drive" } } },
                { "UpdteTracks", new Dictionary<string, object> { { "102", new Dictionary<string, object> {
                    { "Title", "Red Moon" }, { "Artist", "New Band" }, { "Album", "Second" }, { "Year", "2010" } } } } },
                { "DeleteTracks", "101" } };
        }

        [Fact]
        public void AllMediaAppliesTheBatchedPlaylistTagAndDeleteEdits()
        {
            using (var session = new DeviceSession(_service, "00008030-ALLMEDIA0001"))
            {
                MediaDevice.MakeLibrary(session);
                MediaDevice.Sqlite(MediaDevice.LibraryPath(session), "insert into container values (3, 'Old Mix', 0, 0, null);");
                var replies = AllMedia(session, Edits());
                Assert.Equal("ok", replies.Last()["state"]);
                var reported = ((List<object>)replies.Last()["Trackslist"]).Cast<Dictionary<string, object>>().Single();
                Assert.Equal("Red Moon", reported["Title"]);

                // The new playlist does not take the number of the one deleted in the same sync.
                var playlists = MediaDevice.Playlists(session);
                Assert.Equal(new[] { "Long Drive", "Podcasts", "Gym" }, playlists.Values.Select(p => (string)p["Name"]));
                Assert.Equal(new long[] { 102 }, MediaDevice.TrackIds(playlists[1]));
                Assert.Equal(new long[] { 102 }, MediaDevice.TrackIds(playlists.Values.Single(p => "Gym".Equals(p["Name"]))));

                var tracks = MediaDevice.Tracks(session);
                Assert.Equal(new long[] { 102, 201 }, tracks.Keys.OrderBy(k => k));
                Assert.Equal(new object[] { "Red Moon", "New Band", "Second", 2010L }, new[] { "Title", "Artist", "Album", "Year" }.Select(k => tracks[102][k]));
                Assert.False(File.Exists(MediaDevice.DevicePath(session, "/iTunes_Control/Music/F00/AAAA.mp3")));
            }
        }

        [Fact]
        public void AllMediaImportsPcFilesWithTheBatch()
        {
            using (var session = new DeviceSession(_service, "00008030-ALLMEDIA0002"))
            {
                MediaDevice.MakeLibrary(session);
                string folder = ServiceFixture.NewPcFolder();
                string song = MediaImportTests.MakeMedia(folder, "song.mp3", "-f lavfi -i sine=duration=1 -c:a libmp3lame -metadata title=\"Green Song\"");

                // A PC path in AddUpdatePlaylist puts the imported track into the playlist.
                var replies = AllMedia(session, new Dictionary<string, object> {
                    { "nodes", "Category_Music" },
                    { "AddTracks", new List<object> { song } },
                    { "AddUpdatePlaylist", new Dictionary<string, object> { { "1", new List<object> { song } } } } });
                var states = MediaImportTests.States(replies);
                Assert.Equal("ok", states.Last());
                Assert.Contains(replies, r => "FrackCreateCompleted".Equals(AgentClient.Get(r, "state")) && "Green Song".Equals(r["Title"]));
                Assert.Equal(song, ((Dictionary<string, object>)((List<object>)replies.Last()["Trackslist"]).Single())["LocalPath"]);
                var green = MediaDevice.Tracks(session).Values.Single(t => "Green Song".Equals(t["Title"]));
                Assert.Equal(File.ReadAllBytes(song), File.ReadAllBytes(MediaDevice.DevicePath(session, (string)green["FilePath"])));
                Assert.Equal(new[] { 101L, (long)green["DBId"] }, MediaDevice.TrackIds(MediaDevice.Playlists(session)[1]));

                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AllMediaMakesANewPhotoAlbumAndDeletesAPhoto()
        {
            using (var session = new DeviceSession(_service, "00008030-ALLMEDIA0003"))
            {
                PhotoServiceTests.MakeLibrary(session);
                string pc = ServiceFixture.NewPcFolder();
                string sea = Path.Combine(pc, "sea.jpg"), hill = Path.Combine(pc, "hill.jpg");
                File.WriteAllBytes(sea, Encoding.ASCII.GetBytes("sea picture"));
                File.WriteAllBytes(hill, Encoding.ASCII.GetBytes("hill picture"));
                // Each added photo goes to the album that it is listed under.
                var photos = new List<object> {
                    new Dictionary<string, object> { { "AlbumKey", "5" }, { "AlbumTitle", "Trip" }, { "IsDelete", false },
                        { "Photolist", new List<object> { new Dictionary<string, object> { { "Key", "9" }, { "FilePath", "" }, { "IsAdd", false } },
                            new Dictionary<string, object> { { "Key", "0" }, { "FilePath", hill }, { "IsAdd", true } } } } },
                    new Dictionary<string, object> { { "AlbumKey", "-1000" }, { "AlbumTitle", "Fresh" }, { "IsDelete", false },
                        { "Photolist", new List<object> { new Dictionary<string, object> { { "Key", "0" }, { "FilePath", sea }, { "IsAdd", true } } } } } };
                var replies = AllMedia(session, new Dictionary<string, object> { { "nodes", "Category_Photos" }, { "Photos", photos } });
                Assert.Equal("ok", replies.Last()["state"]);
                Assert.Contains(replies, r => "FrackCreateCompleted".Equals(AgentClient.Get(r, "state")) && "Fresh".Equals(r["Title"]));

                var fresh = PhotoServiceTests.Photos(PhotoServiceTests.Album(session, "CustomerAlbum", "Fresh")).Single();
                Assert.Equal("sea.jpg", fresh["originalfilename"]);
                Assert.Equal("sea picture", File.ReadAllText(MediaDevice.DevicePath(session, (string)fresh["FilePath"])));
                var trip = PhotoServiceTests.Photos(PhotoServiceTests.Album(session, "CustomerAlbum", "Trip"));
                Assert.Equal(new[] { "IMG_0003.JPG", "hill.jpg" }, trip.Select(p => (string)p["originalfilename"]).OrderBy(n => n, StringComparer.Ordinal));
                Assert.False(File.Exists(MediaDevice.DevicePath(session, "/PhotoData/Sync/100SYNCF/IMG_0009.JPG")));
            }
        }

        [Fact]
        public void AllMediaOnALockedDeviceAnswersOffAndChangesNothing()
        {
            using (var session = new DeviceSession(_service, "00008030-ALLMEDIA0004"))
            {
                MediaDevice.MakeLibrary(session);
                MediaDevice.Sqlite(MediaDevice.LibraryPath(session), "insert into container values (3, 'Old Mix', 0, 0, null);");
                ServiceFixture.SetLockdownValue(session.DeviceFolder, "PasscodeLocked", true);
                var replies = AllMedia(session, Edits());
                Assert.Equal("off", replies.Last()["state"]);
                Assert.Equal("ImportSync_Failed", replies.Last()["msg"]);
                Assert.Equal(new[] { "Road Trip", "Podcasts", "Old Mix" }, MediaDevice.Playlists(session).Values.Select(p => (string)p["Name"]));
                Assert.Equal("Blue Song", MediaDevice.Tracks(session)[101]["Title"]);
            }
        }

        /// <summary>
        /// On books the adds come as {LocalPath, ArtworkPath, MediaTypeName} and the deletes as the books' entries; the device's book
        /// list goes with the sync.
        /// </summary>
        [Fact]
        public void AllMediaOnBooksImportsAndDeletesWithTheBookList()
        {
            using (var session = new DeviceSession(_service, "00008030-ALLMEDIA0005"))
            {
                MediaDevice.MakeLibrary(session);
                string folder = ServiceFixture.NewPcFolder();
                string pdf = Path.Combine(folder, "Manual.pdf");
                File.WriteAllText(pdf, "%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n2 0 obj<</Type/Pages/Kids[]/Count 0>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n");
                var add = new Dictionary<string, object> { { "LocalPath", pdf }, { "ArtworkPath", "" }, { "MediaTypeName", "PDFBooks" } };
                var delete = new Dictionary<string, object> { { "PersistentID", "201" }, { "Title", "Moby" }, { "FilePath", "Books\\201.epub" }, { "BookSize", "20" } };
                Assert.Equal("ok", AllMedia(session, new Dictionary<string, object> { { "nodes", "Category_iBooks" },
                    { "AddTracks", new List<object> { add } }, { "DeleteTracks", new List<object> { delete } } }).Last()["state"]);

                var books = ((List<object>)session.Call("iBookService", new Dictionary<string, object> {
                    { "Command", "GetTracks" }, { "ArtworkPath", folder } }).Last()["Trackslist"]).Cast<Dictionary<string, object>>().ToList();
                var manual = books.Single();
                Assert.Equal(new object[] { "Manual", "PDFBooks" }, new[] { manual["Title"], manual["MediaTypeName"] });
                Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(MediaDevice.DevicePath(session, (string)manual["FilePath"])));
                Assert.False(Directory.Exists(MediaDevice.DevicePath(session, "/Books/201.epub")));
                Assert.DoesNotContain(201L, MediaDevice.Tracks(session).Keys);
                Directory.Delete(folder, true);
            }
        }
    }
}
