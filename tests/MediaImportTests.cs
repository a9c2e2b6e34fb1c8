using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// Imports of PC files through the running MediaService and iBookService: the files go to the device over
    /// AirTraffic and show in a later read.
    /// </summary>
    [Collection("Service")]
    public class MediaImportTests
    {
        private readonly ServiceFixture _service;

        public MediaImportTests(ServiceFixture service)
        {
            _service = service;
        }

        private static string TempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "maciosservice-import-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>A file made by ffmpeg from its lavfi test sources, with the given extra arguments (tags, codecs).</summary>
        private static string MakeMedia(string folder, string name, string arguments)
        {
            string path = Path.Combine(folder, name);
            var info = new ProcessStartInfo("ffmpeg", "-nostdin -hide_banner -loglevel error -y " + arguments + " \"" + path + "\"")
                { UseShellExecute = false, RedirectStandardError = true };
            using (Process p = Process.Start(info))
            {
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
            return path;
        }

        private static List<Dictionary<string, object>> AddTracks(DeviceSession session, string service, string nodes, params string[] paths)
        {
            return session.Call(service, new Dictionary<string, object> {
                { "Command", "AddTracks" }, { "nodes", nodes }, { "path", paths.Cast<object>().ToList() } });
        }

        private static List<string> States(List<Dictionary<string, object>> replies)
        {
            return replies.Select(r => (string)AgentClient.Get(r, "state")).ToList();
        }

        [Fact]
        public void AddTracksImportsMusicWithItsTagsAndArtwork()
        {
            using (var session = new DeviceSession(_service, "00008030-IMPORTMP3001"))
            {
                MediaDevice.MakeLibrary(session);
                string folder = TempFolder();
                string song = MakeMedia(folder, "song.mp3", "-f lavfi -i sine=frequency=440:duration=2 -c:a libmp3lame "
                    + "-metadata title=\"Green Song\" -metadata artist=\"New Band\" -metadata album=\"Second\" -metadata genre=Jazz -metadata track=3");
                string cover = MakeMedia(folder, "cover.jpg", "-f lavfi -i color=c=red:size=64x64 -frames:v 1");

                var replies = session.Call("MediaService", new Dictionary<string, object> {
                    { "Command", "AddTracks" }, { "nodes", "Category_Music" },
                    { "path", new List<object> { song } }, { "ArtWorkpath", new List<object> { cover } } });

                var states = States(replies);
                Assert.Equal("ok", states.Last());
                Assert.Contains("TransferFileCount", states);
                Assert.Equal(1L, Convert.ToInt64(replies.First(r => "TransferFileCount".Equals(AgentClient.Get(r, "state")))["TransCount"]));
                Assert.Contains(replies, r => "ProgressFileName".Equals(AgentClient.Get(r, "state")) && "song.mp3".Equals(r["fileName"]));
                Assert.Contains(replies, r => "FrackCreateCompleted".Equals(AgentClient.Get(r, "state")) && "Green Song".Equals(r["Title"]));
                Assert.Equal(100.0, replies.Last(r => "FileTotalProgress".Equals(AgentClient.Get(r, "state")))["num"]);
                var added = ((List<object>)replies.Last()["Trackslist"]).Cast<Dictionary<string, object>>().Single();
                Assert.Equal(song, added["LocalPath"]);

                var track = MediaDevice.Tracks(session).Values.Single(t => "Green Song".Equals(t["Title"]));
                Assert.Equal("New Band", track["Artist"]);
                Assert.Equal("Second", track["Album"]);
                Assert.Equal("Jazz", track["Genre"]);
                Assert.Equal(3L, Convert.ToInt64(track["TrackNumber"]));
                Assert.Equal("Audio", track["MediaTypeName"]);
                Assert.True((bool)track["FileIsExist"]);
                string devicePath = (string)track["FilePath"];
                Assert.StartsWith("/iTunes_Control/Music/F", devicePath);
                Assert.Equal(File.ReadAllBytes(song), File.ReadAllBytes(MediaDevice.DevicePath(session, devicePath)));

                // The artwork went with it.
                string artworkFolder = TempFolder();
                var artwork = session.Call("MediaService", new Dictionary<string, object> {
                    { "Command", "GetTracksArtwork" }, { "dbid", new List<object> { track["DBId"].ToString() } }, { "ArtworkPath", artworkFolder } }).Last();
                string name = (string)((Dictionary<string, object>)artwork["ArtworkList"])[track["DBId"].ToString()];
                Assert.Equal(File.ReadAllBytes(cover), File.ReadAllBytes(Path.Combine(artworkFolder, name)));
                Directory.Delete(folder, true);
                Directory.Delete(artworkFolder, true);
            }
        }
    }
}
