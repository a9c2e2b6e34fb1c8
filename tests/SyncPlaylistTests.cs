using System.Collections.Generic;
using System.IO;
using System.Linq;
using BriviTec.Plist;
using LormeMex;
using LormeMex.Parsers.iTunesDB;
using LormeMex.Parsers.SyncPlaylist;
using Xunit;

namespace MacIosService.Tests
{
    [Collection("Service")]
    public class SyncPlaylistTests
    {
        private readonly ServiceFixture _service;

        public SyncPlaylistTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void OnTheGoPlaylistsOfTheDeviceAreAppliedToTheLibraryAndThenDeleted()
        {
            using (var session = new DeviceSession(_service, "00008030-ONTHEGO00001"))
            {
                MediaDevice.MakeLibrary(session);
                IPod pod = session.Pod;
                pod.RefreshMusic();
                string folder = MediaDevice.DevicePath(session, "/iTunes_Control/iTunes");
                // A new list (the unknown track 999 is dropped), a list that replaces one of the same name, a deletion.
                PListReadWrite.writeXml(new Dictionary<string, object> { { "name", "Gym" }, { "playlistPersistentID", 500L },
                    { "trackPersistentIDs", new List<object> { 102L, 999L } } }, Path.Combine(folder, "OnTheGoPlaylist_1.plist"));
                PListReadWrite.writeXml(new Dictionary<string, object> { { "name", "Podcasts" }, { "playlistPersistentID", 600L },
                    { "trackPersistentIDs", new List<object> { 101L } } }, Path.Combine(folder, "OnTheGoPlaylist_2.plist"));
                PListReadWrite.writeXml(new Dictionary<string, object> { { "playlistDeleted", true }, { "playlistPersistentID", 1L } },
                    Path.Combine(folder, "OnTheGoPlaylist.plist"));

                ISyncPlaylistToCDB sync = SyncPlaylistFactory.GetSyncInstance(pod);
                sync.StartSync();

                Playlist gym = pod.Playlists.GetPlaylistByName("Gym");
                Assert.Equal(500, gym.Id);
                Assert.Equal(new long[] { 102 }, gym.Tracks.Select(t => t.DBId));
                Playlist podcasts = pod.Playlists.GetPlaylistByName("Podcasts");
                Assert.Equal(2, podcasts.Id);
                Assert.Equal(new long[] { 101 }, podcasts.Tracks.Select(t => t.DBId));
                Assert.Null(pod.Playlists.GetPlaylistById(1));
                Assert.Contains(pod.Session.DeletedPlaylists, p => p.Id == 1);
                Assert.Equal(3, Directory.GetFiles(folder, "OnTheGoPlaylist*").Length);

                sync.CleanUp();
                Assert.Empty(Directory.GetFiles(folder, "OnTheGoPlaylist*"));
            }
        }
    }
}
