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

        /// <summary>A file made by ffmpeg from its lavfi test sources, with the given extra arguments (tags, codecs).</summary>
        internal static string MakeMedia(string folder, string name, string arguments)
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

        internal static Dictionary<string, object> AddRequest(string nodes, params string[] paths)
        {
            return new Dictionary<string, object> { { "Command", "AddTracks" }, { "nodes", nodes }, { "path", paths.Cast<object>().ToList() } };
        }

        private static List<Dictionary<string, object>> AddTracks(DeviceSession session, string service, string nodes, params string[] paths)
        {
            return session.Call(service, AddRequest(nodes, paths));
        }

        internal static List<string> States(List<Dictionary<string, object>> replies)
        {
            return replies.Select(r => (string)AgentClient.Get(r, "state")).ToList();
        }

        [Fact]
        public void AddTracksImportsMusicWithItsTagsAndArtwork()
        {
            using (var session = new DeviceSession(_service, "00008030-IMPORTMP3001"))
            {
                MediaDevice.MakeLibrary(session);
                string folder = ServiceFixture.NewPcFolder();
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
                string artworkFolder = ServiceFixture.NewPcFolder();
                var artwork = session.Call("MediaService", new Dictionary<string, object> {
                    { "Command", "GetTracksArtwork" }, { "dbid", new List<object> { track["DBId"].ToString() } }, { "ArtworkPath", artworkFolder } }).Last();
                string name = (string)((Dictionary<string, object>)artwork["ArtworkList"])[track["DBId"].ToString()];
                Assert.Equal(File.ReadAllBytes(cover), File.ReadAllBytes(Path.Combine(artworkFolder, name)));

                // With a playlist id the new track goes into that playlist too.
                string other = MakeMedia(folder, "other.mp3", "-f lavfi -i sine=duration=1 -c:a libmp3lame -metadata title=\"Road Song\"");
                var request = AddRequest("Category_Music", other);
                request["Playid"] = 1L;
                Assert.Equal("ok", session.Call("MediaService", request).Last()["state"]);
                long roadSong = MediaDevice.Tracks(session).Values.Where(t => "Road Song".Equals(t["Title"])).Select(t => (long)t["DBId"]).Single();
                Assert.Equal(new[] { 101L, roadSong }, MediaDevice.TrackIds(MediaDevice.Playlists(session)[1]));
                Directory.Delete(folder, true);
                Directory.Delete(artworkFolder, true);
            }
        }

        [Fact]
        public void iBookAddTracksImportsEpubAndPdf()
        {
            using (var session = new DeviceSession(_service, "00008030-IMPORTBOOK01"))
            {
                MediaDevice.MakeLibrary(session);
                string folder = ServiceFixture.NewPcFolder();
                string epub = Path.Combine(folder, "Whale Tale.epub");
                using (var zip = System.IO.Compression.ZipFile.Open(epub, System.IO.Compression.ZipArchiveMode.Create))
                {
                    foreach (var entry in new Dictionary<string, string> { { "mimetype", "application/epub+zip" },
                        { "META-INF/container.xml", "<container><rootfiles><rootfile full-path=\"content.opf\"/></rootfiles></container>" },
                        { "content.opf", "<package/>" } })
                    {
                        using (var writer = new StreamWriter(zip.CreateEntry(entry.Key).Open()))
                        {
                            writer.Write(entry.Value);
                        }
                    }
                }
                string pdf = Path.Combine(folder, "Manual.pdf");
                File.WriteAllText(pdf, "%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n2 0 obj<</Type/Pages/Kids[]/Count 0>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n");

                var replies = AddTracks(session, "iBookService", "Category_iBooks", epub, pdf);
                Assert.Equal("ok", replies.Last()["state"]);
                Assert.Equal(2, replies.Count(r => "FrackCreateCompleted".Equals(AgentClient.Get(r, "state"))));

                var books = ((List<object>)session.Call("iBookService", new Dictionary<string, object> {
                    { "Command", "GetTracks" }, { "ArtworkPath", folder } }).Last()["Trackslist"]).Cast<Dictionary<string, object>>().ToList();
                var whale = books.Single(b => "Whale Tale".Equals(b["Title"]));
                var manual = books.Single(b => "Manual".Equals(b["Title"]));
                Assert.Equal("Books", whale["MediaTypeName"]);
                Assert.Equal("PDFBooks", manual["MediaTypeName"]);
                Assert.Equal(File.ReadAllBytes(epub), File.ReadAllBytes(MediaDevice.DevicePath(session, (string)whale["FilePath"])));
                Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(MediaDevice.DevicePath(session, (string)manual["FilePath"])));
                Assert.Equal(new FileInfo(pdf).Length, Convert.ToInt64(manual["BookSize"]));
                // The book already there stays.
                Assert.Contains(books, b => "Moby".Equals(b["Title"]));
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void BelowiOS5FileImporterWritesTheTracksIntoTheLibrary()
        {
            using (var session = new DeviceSession(_service, "00008030-IMPORTIOS401"))
            {
                MediaDevice.MakeLibrary(session);
                ServiceFixture.SetLockdownValue(session.DeviceFolder, "ProductVersion", "4.3.5");
                session.Call("IpodBaseInfoService", new Dictionary<string, object> { { "Command", "RefreshBaseInfo" } });
                string folder = ServiceFixture.NewPcFolder();
                string song = MakeMedia(folder, "old.mp3", "-f lavfi -i sine=duration=1 -c:a libmp3lame -metadata title=\"Old Song\" -metadata artist=\"The Band\"");
                LormeMex.IPod pod = session.Pod;

                var prepare = VelraLix.Transfer.PrepareData.PrepareImport.getInstence();
                prepare.InitPrepareData(pod, LormeMex.CommonEnum.Nodes.Category_Music);
                prepare.PrepareImportPlaylist(new Dictionary<string, List<string>> { { "1", new List<string> { song } } });
                var importer = new LormeMex.Transfer.MediaTrans.FileImporter(pod, LormeMex.Transfer.MediaTrans.SyncCtrType.Add,
                    LormeMex.CommonEnum.Nodes.Category_Music, prepare.PreparePlaylists);
                var done = new System.Threading.ManualResetEvent(false);
                var events = new List<string>();
                importer.ProgressFileNameEvent += name => events.Add("file " + name);
                importer.TrackCreateCompletedEvent += track => events.Add("created " + ((LormeMex.Parsers.iTunesDB.Track)track).Title);
                importer.FileErrorMessageEvent += (id, parms) => { events.Add("error " + id); done.Set(); };
                importer.FileProgressCompleteEvent += (id, parms) => done.Set();
                importer.startProgress();
                Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
                Assert.Equal(new[] { "file old.mp3", "created Old Song" }, events);

                var track = MediaDevice.Tracks(session).Values.Single(t => "Old Song".Equals(t["Title"]));
                Assert.Equal("The Band", track["Artist"]);
                Assert.Equal(File.ReadAllBytes(song), File.ReadAllBytes(MediaDevice.DevicePath(session, (string)track["FilePath"])));
                Assert.Equal(new[] { 101L, (long)track["DBId"] }, MediaDevice.TrackIds(MediaDevice.Playlists(session)[1]));
                // Written into the library by the program, not through AirTraffic.
                Assert.False(Directory.Exists(MediaDevice.DevicePath(session, "/iTunes_Control/Sync")));
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AddTracksSkipsAFileThatIsNoMedia()
        {
            using (var session = new DeviceSession(_service, "00008030-IMPORTSKIP01"))
            {
                MediaDevice.MakeLibrary(session);
                string folder = ServiceFixture.NewPcFolder();
                string text = Path.Combine(folder, "notes.txt");
                File.WriteAllText(text, "not a song");

                var replies = AddTracks(session, "MediaService", "Category_Music", text);
                Assert.Equal("ok", replies.Last()["state"]);
                Assert.Empty((List<object>)replies.Last()["Trackslist"]);
                Assert.DoesNotContain(replies, r => "EncodeProgress".Equals(AgentClient.Get(r, "state")));
                Assert.Equal(new long[] { 101, 102, 201 }, MediaDevice.Tracks(session).Keys.OrderBy(k => k));
                Directory.Delete(folder, true);
            }
        }
    }

    /// <summary>
    /// The conversion on import, through the program started as its own process: the services look for ffmpeg beside
    /// the program, which a test host is not.
    /// </summary>
    public class MediaImportConversionTests
    {
        [Fact]
        public void AddTracksConvertsWhatTheDeviceCannotPlayAndImportsIt()
        {
            using (var session = new ProgramWithDevice("00008030-IMPORTCONV01"))
            {
                string folder = ServiceFixture.NewPcFolder();
                string song = MediaImportTests.MakeMedia(folder, "plain.mp3", "-f lavfi -i sine=duration=1 -c:a libmp3lame -metadata title=Plain");
                string wave = MediaImportTests.MakeMedia(folder, "tone.wav", "-f lavfi -i sine=frequency=880:duration=2");

                var replies = session.Call("MediaService", MediaImportTests.AddRequest("Category_Music", song, wave));
                var states = MediaImportTests.States(replies);
                Assert.Equal("ok", states.Last());
                // The playable file goes first, then the wave is converted and imported by the same sync.
                Assert.Equal(2L, Convert.ToInt64(replies.First(r => "TransferFileCount".Equals(AgentClient.Get(r, "state")))["TransCount"]));
                Assert.Contains(replies, r => "EncodeProgressMessage".Equals(AgentClient.Get(r, "state")) && "tone.wav".Equals(r["msg"]));
                Assert.Contains(replies, r => "EncodeProgress".Equals(AgentClient.Get(r, "state")) && ((string)r["msg"]).StartsWith("Converting tone.wav"));
                Assert.True(states.IndexOf("TransferComplete") > states.IndexOf("FrackCreateCompleted"));
                Assert.Contains(replies, r => "FrackCreateCompleted".Equals(AgentClient.Get(r, "state")) && "tone".Equals(r["Title"]));
                var imported = ((List<object>)replies.Last()["Trackslist"]).Cast<Dictionary<string, object>>().Select(t => (string)t["Title"]);
                Assert.Equal(new[] { "Plain", "tone" }, imported);

                var tracks = session.Tracks();
                var tone = tracks.Single(t => "tone".Equals(t["Title"]));
                Assert.EndsWith(".m4a", (string)tone["FilePath"]);
                Assert.True(File.Exists(Path.Combine(session.DeviceFolder, "Media", ((string)tone["FilePath"]).TrimStart('/'))));
                Assert.Contains(tracks, t => "Plain".Equals(t["Title"]));

                // A second conversion in a row answers for itself only.
                var again = session.Call("MediaService", MediaImportTests.AddRequest("Category_Music", MediaImportTests.MakeMedia(folder, "other.flac", "-f lavfi -i sine=duration=1")));
                Assert.Equal("ok", again.Last()["state"]);
                Assert.Single(again, r => "TransferComplete".Equals(AgentClient.Get(r, "state")));
                Assert.Contains(session.Tracks(), t => "other".Equals(t["Title"]));

                // The book service's AddTracks converts and imports the same way.
                var book = session.Call("iBookService", MediaImportTests.AddRequest("Category_Music", MediaImportTests.MakeMedia(folder, "third.flac", "-f lavfi -i sine=duration=1")));
                Assert.Equal("ok", book.Last()["state"]);
                Assert.Contains(session.Tracks(), t => "third".Equals(t["Title"]));
                Directory.Delete(folder, true);
            }
        }

        /// <summary>The program (the test build's MacIosService.exe under mono) with one device plugged in.</summary>
        private sealed class ProgramWithDevice : IDisposable
        {
            public readonly string DeviceFolder;
            private readonly string _udid, _devices;
            private readonly Process _program;
            private readonly AgentClient _agent, _device;

            public ProgramWithDevice(string udid)
            {
                _udid = udid;
                _devices = ServiceFixture.NewPcFolder();
                Process.Start(new ProcessStartInfo("bash", string.Format("\"{0}\" \"{1}\" {2} \"Import Phone\"",
                    Path.Combine(ServiceFixture.RepoRoot(), "stubs", "AppleMobileDevice", "new-device.sh"), _devices, udid)) { UseShellExecute = false }).WaitForExit();
                DeviceFolder = Path.Combine(_devices, udid);
                int port = new Random().Next(40000, 50000);
                var info = new ProcessStartInfo("mono", string.Format("\"{0}\" {1}", new Uri(typeof(Program).Assembly.CodeBase).LocalPath, port)) { UseShellExecute = false };
                info.EnvironmentVariables["MOBILEDEVICE_DEVICES"] = _devices;
                _program = Process.Start(info);
                for (int i = 0; _agent == null; i++)
                {
                    try
                    {
                        _agent = new AgentClient(port);
                    }
                    catch (System.Net.Sockets.SocketException)
                    {
                        Assert.True(i < 100, "the program listens");
                        System.Threading.Thread.Sleep(100);
                    }
                }
                _device = new AgentClient(int.Parse((string)_agent.ReadUntil("IpodAdd", "ok")["CreateService"]));
                _device.Read();
            }

            /// <summary>One request to a new service of the device; every reply up to the final one.</summary>
            public List<Dictionary<string, object>> Call(string serviceName, Dictionary<string, object> request)
            {
                _device.Send(new Dictionary<string, object> { { "Command", "CreateService" }, { "Udid", _udid }, { "ServiceName", serviceName } });
                var replies = new List<Dictionary<string, object>>();
                using (var client = new AgentClient(int.Parse((string)_device.Read()["port"])))
                {
                    client.Read();
                    request["Udid"] = _udid;
                    client.Send(request);
                    while (true)
                    {
                        replies.Add(client.Read());
                        object state = AgentClient.Get(replies.Last(), "state");
                        if (state == null || "ok".Equals(state) || "off".Equals(state))
                        {
                            return replies;
                        }
                    }
                }
            }

            public List<Dictionary<string, object>> Tracks()
            {
                return ((List<object>)Call("MediaService", new Dictionary<string, object> { { "Command", "GetTracks" }, { "ArtworkPath", "" } }).Last()["Trackslist"])
                    .Cast<Dictionary<string, object>>().ToList();
            }

            public void Dispose()
            {
                _device.Dispose();
                _agent.Dispose();
                _program.Kill();
                _program.WaitForExit();
                Directory.Delete(_devices, true);
            }
        }
    }
}
