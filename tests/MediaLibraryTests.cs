using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BriviTec.Plist;
using ICSharpCode.SharpZipLib.Zip;
using LormeMex;
using LormeMex.CPod;
using LormeMex.IPodDevice.FileSystems;
using LormeMex.Parsers;
using LormeMex.Parsers.iTunesDB;
using VelraLix.DataAccess;
using VelraLixEncryptor;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// The device's media library (MediaLibrary.sqlitedb, voice memos, books) as the media jobs read it.
    /// The device folders are built here; the library's tables are those the project's SQL reads.
    /// </summary>
    [Collection("Service")]
    public class MediaLibraryTests
    {
        private readonly ServiceFixture _service;

        public MediaLibraryTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void TracksOfTheMediaLibraryAndPurchasesAreRead()
        {
            using (var session = new DeviceSession(_service, "00008030-MEDIA0000001"))
            {
                IPod pod = session.Pod;
                // A device without a media library has no tracks.
                var repository = new TrackRepository();
                repository.InitDeviceMediaData(pod);
                Assert.Empty(repository.SourceTracks);

                MediaDevice.WriteDeviceFile(session, "/iTunes_Control/Music/F00/ABCD.mp3", new byte[3000]);
                MediaDevice.WriteDeviceFile(session, "/Purchases/buy.m4a", new byte[10]);
                // No -wal/-shm beside the library: the copy goes on without them.
                MediaDevice.Sqlite(Path.Combine(session.DeviceFolder, "Media", "iTunes_Control", "iTunes", "MediaLibrary.sqlitedb"), MediaDevice.Schema + @"
insert into base_location values (1, 'iTunes_Control/Music/F00'), (2, 'Purchases');
insert into item_artist values (1, 'The Band', 'Band');
insert into album_artist values (1, 'Various');
insert into album values (1, 'First', 1, 101);
insert into genre values (1, 'Rock');
insert into composer values (1, 'Writer');
insert into location_kind values (1, 'MPEG audio file');
insert into item values (101, 1, 3, 500, 1, 1, 1, 1, 1, 1, 1), (102, 2, 0, 0, 1, 1, 0, 0, 0, 0, 0), (103, 1, 0, 0, 1, 2, 0, 0, 0, 0, 0);
insert into item_extra values (101, 'Blue Song', 'ABCD.mp3', 3000, 205000, 1999, 1, 600, 'nice', null, 1),
  (102, 'Home Clip', 'VID1.m4v', 99, 1000, 0, 0, 0, null, null, 0), (103, 'Bought', 'buy.m4a', 10, 0, 0, 0, 0, null, null, 0);
insert into item_playback values (101, 192, 44100, 0), (102, 0, 0, 1);
insert into item_stats values (101, 7, 100000000, 80, 0);
insert into container values (1, 'Road Trip', 0, 0, null), (2, 'Podcasts', 1, 1, null), (3, 'Recent', 0, 0, x'00');
insert into container_item (container_pid, item_pid, position) values (1, 102, 1), (1, 101, 0), (3, 101, 0);
insert into artwork_token values ('t1', 0, 1, 101, 0);
insert into artwork values ('t1', 0, 'ab/cover1', 1);
");

                repository.InitDeviceMediaData(pod);
                List<Track> tracks = repository.SourceTracks;
                Assert.Equal(new long[] { 101, 102, 103 }, tracks.Select(t => t.DBId));
                Track song = tracks[0];
                Assert.Equal(new object[] { "Blue Song", "The Band", "First", "Various", "Rock", "Writer", "MPEG audio file", "nice" },
                    new object[] { song.Title, song.Artist, song.Album, song.AlbumArtist, song.Genre, song.Composer, song.FileType, song.Comment });
                Assert.Equal("/iTunes_Control/Music/F00/ABCD.mp3", song.FilePath);
                Assert.Equal(MediaType.Audio, song.MediaType);
                Assert.Equal(new object[] { 1999u, 3u, 192u, 44100u, 7u, "3:25" },
                    new object[] { song.Year, song.TrackNumber, song.Bitrate, song.SampleRate, song.PlayCount, song.Length.ToString() });
                Assert.Equal(new DateTime(2001, 1, 1).AddSeconds(100000000), song.DateLastPlayed.DateTime);
                Assert.True(song.FileIsExist);
                Assert.Equal(3000, song._NewfileSize.NewByteCount);
                Assert.Equal(new List<long> { 1, 3 }, song.PlaylistPids);
                Assert.Equal("/iTunes_Control/iTunes/Artwork/Originals/ab/cover1", song.ArtworkList.Single().FilePath);
                // The video's file is not on the device.
                Assert.True(tracks[1].IsVideo);
                Assert.False(tracks[1].FileIsExist);
                Assert.Equal(0, tracks[1]._NewfileSize.NewByteCount);
                // The track under /Purchases is a purchase, not a library track.
                Assert.True(tracks[2].IsPurchaseFile);
                Assert.Equal(new long[] { 103 }, pod.Purchase.PurchasesTracks.Select(t => t.DBId));
                Assert.Equal(2, pod.Tracks.Count);

                var playlists = PlaylistRepository.CreateInstence();
                playlists.InitPlaylistRepository(pod);
                Playlist trip = playlists.PlaylistData.Single(p => p.Id == 1);
                Assert.Equal("Road Trip", trip.Name);
                Assert.Equal(new long[] { 101, 102 }, trip.Tracks.Select(t => t.DBId));
                Assert.True(trip.IsUserDefinedPlaylist && trip.IsShow);
                Playlist podcasts = playlists.PlaylistData.Single(p => p.Id == 2);
                Assert.True(podcasts.IsPodcastPlaylist);
                Assert.False(podcasts.IsShow || podcasts.IsUserDefinedPlaylist);
                Assert.True(playlists.PlaylistData.Single(p => p.Id == 3).IsSmartPlaylist);
            }
        }

        [Fact]
        public void VoiceMemosAreListedExportedAndDeleted()
        {
            using (var session = new DeviceSession(_service, "00008030-MEMOS0000001"))
            {
                var none = session.Call("VoiceMemosService", new Dictionary<string, object> { { "Command", "GetVoiceMemos" } }).Last();
                Assert.Equal("off", none["state"]);

                MediaDevice.WriteDeviceFile(session, "/Recordings/20130909 100000.m4a", Encoding.ASCII.GetBytes("first memo"));
                MediaDevice.WriteDeviceFile(session, "/Recordings/20130910 110000.m4a", Encoding.ASCII.GetBytes("second"));
                MediaDevice.Sqlite(Path.Combine(session.DeviceFolder, "Media", "Recordings", "Recordings.db"), @"
create table ZRECORDING (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZDATE TIMESTAMP, ZDURATION FLOAT, ZCUSTOMLABEL VARCHAR, ZPATH VARCHAR, ZUNIQUEID VARCHAR);
insert into ZRECORDING values (1, 1, 1, 400000000, 12.5, 'Lecture', '/var/mobile/Media/Recordings/20130909 100000.m4a', 'A-1');
insert into ZRECORDING values (2, 1, 1, 400090000, 3, null, '/var/mobile/Media/Recordings/20130910 110000.m4a', 'A-2');
insert into ZRECORDING values (3, 1, 1, 400100000, 4, 'Gone', '/var/mobile/Media/Recordings/gone.m4a', 'A-3');
");

                var list = (List<object>)session.Call("VoiceMemosService", new Dictionary<string, object> { { "Command", "GetVoiceMemos" } }).Last()["Trackslist"];
                var memos = list.Cast<Dictionary<string, object>>().ToList();
                Assert.Equal(new object[] { "Lecture", "20130910 110000" }, memos.Select(m => m["Title"]));
                Assert.Equal(new object[] { 1L, 2L }, memos.Select(m => m["DBId"]));
                Assert.Equal("/Recordings/20130909 100000.m4a", memos[0]["FilePath"]);
                Assert.Equal("12500", memos[0]["Length"]);
                Assert.Equal(10L, ((Dictionary<string, object>)memos[0]["IPodTrackSize"])["ByteCount"]);

                string pc = ServiceFixture.NewPcFolder();
                var source = new Dictionary<string, object> { { "Lecture", new Dictionary<string, object> { { "1", "/Recordings/20130909 100000.m4a" } } } };
                for (int i = 0; i < 2; i++)
                {
                    var export = session.Call("VoiceMemosService", new Dictionary<string, object> {
                        { "Command", "ExportVoiceMemos" }, { "source", source }, { "destination", pc } });
                    Assert.Contains(export, r => "FileCopy".Equals(r["state"]));
                    Assert.Equal("ok", export.Last()["state"]);
                    Assert.Equal(new List<object> { "1" }, export.Last()["DBId"]);
                }
                Assert.Equal("first memo", File.ReadAllText(Path.Combine(pc, "Lecture.m4a")));
                Assert.Equal("first memo", File.ReadAllText(Path.Combine(pc, "Lecture(0).m4a")));

                Assert.Equal("ok", session.Call("VoiceMemosService", new Dictionary<string, object> {
                    { "Command", "DeleteVoiceMemos" }, { "nodes", "Category_VoiceMemos" },
                    { "dbidlist", new List<object> { "1" } }, { "pathlist", new List<object> { "/Recordings/20130909 100000.m4a" } } }).Last()["state"]);
                Assert.False(File.Exists(Path.Combine(session.DeviceFolder, "Media", "Recordings", "20130909 100000.m4a")));
                list = (List<object>)session.Call("VoiceMemosService", new Dictionary<string, object> { { "Command", "GetVoiceMemos" } }).Last()["Trackslist"];
                Assert.Equal(new object[] { "20130910 110000" }, list.Cast<Dictionary<string, object>>().Select(m => m["Title"]));
            }
        }

        [Fact]
        public void BooksAreReadWithCoversAndAnEpubFolderIsZipped()
        {
            using (var session = new DeviceSession(_service, "00008030-BOOKS0000001"))
            {
                IPod pod = session.Pod;
                byte[] cover = { 0x89, (byte)'P', (byte)'N', (byte)'G', 1, 2, 3 };
                MediaDevice.WriteDeviceFile(session, "/Books/Thumbnails/1234567890.png", cover);
                MediaDevice.WriteDeviceFile(session, "/Books/1234567890.epub/OEBPS/content.opf", Encoding.ASCII.GetBytes("<package/>"));
                MediaDevice.WriteDeviceFile(session, "/Books/1234567890.epub/META-INF/container.xml", Encoding.ASCII.GetBytes("<container/>"));
                MediaDevice.WriteDeviceFile(session, "/Books/1234567890.epub/mimetype", Encoding.ASCII.GetBytes("application/epub+zip"));
                MediaDevice.WriteDeviceFile(session, "/Books/Manual.pdf", new byte[42]);
                PListReadWrite.writeXml(new Dictionary<string, object> { { "Books", new List<object> {
                    new Dictionary<string, object> { { "Name", "Moby" }, { "Artist", "Herman" }, { "Persistent ID", "1234567890" }, { "Path", "1234567890.epub" }, { "Extension", "epub" }, { "Package Hash", "abc" } },
                    new Dictionary<string, object> { { "Name", "Manual" }, { "Persistent ID", "A1B2" }, { "Path", "Manual.pdf" } } } } },
                    Path.Combine(session.DeviceFolder, "Media", "Books", "Books.plist"));
                MediaDevice.WriteDeviceFile(session, "/Books/Purchases/Purchases.plist", Encoding.UTF8.GetBytes(PListReadWrite.writeXml(new Dictionary<string, object> { { "Books", new List<object> {
                    new Dictionary<string, object> { { "Name", "Bought" }, { "Persistent ID", "555" }, { "Path", "Bought.epub" } } } } })));

                var manager = new IBookManager();
                manager.initIBookManager(pod);
                manager.RefreshBooksData();
                List<Track> books = manager.BookTracks;
                Assert.Equal(new object[] { "Moby", "Manual", "Bought" }, books.Select(b => b.Title));
                Assert.Equal(new long[] { 1234567890, 0xA1B2, 555 }, books.Select(b => b.DBId));
                Assert.Equal(new[] { "Books", "PDFBooks", "Books" }, books.Select(b => b.MediaType.ToString()));
                Assert.Equal(new[] { false, false, true }, books.Select(b => b.IsPurchaseFile));
                Assert.Equal("/Books/Purchases/Bought.epub", books[2].FilePath);
                Assert.Equal(new long[] { 10 + 12 + 20, 42, 0 }, books.Select(b => b.BookSize));
                Assert.False(books[2].FileIsExist);
                Assert.Equal(cover, books[0].ArtworkByteData);
                Assert.Null(books[1].ArtworkByteData);

                string epub = Path.Combine(ServiceFixture.NewPcFolder(), "Moby.epub");
                var zip = new DeviceZipClass(pod);
                var progress = new List<double>();
                zip.FileProcessValueEvent += v => progress.Add(v);
                zip.CompressDeviceFolderFiles("/Books/1234567890.epub", epub);
                Assert.Equal(3, zip.EpubFileCount);
                Assert.Equal(3, progress.Count);
                using (var file = new ZipFile(epub))
                {
                    // EPUB: "mimetype" first and stored.
                    Assert.Equal("mimetype", file[0].Name);
                    Assert.Equal(CompressionMethod.Stored, file[0].CompressionMethod);
                    Assert.Equal(new[] { "META-INF/container.xml", "OEBPS/content.opf", "mimetype" }, file.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));
                    using (var reader = new StreamReader(file.GetInputStream(file.GetEntry("OEBPS/content.opf"))))
                    {
                        Assert.Equal("<package/>", reader.ReadToEnd());
                    }
                }
            }
        }

        [Fact]
        public void ExportCopyIsEncryptedWithTheClientsPublicKey()
        {
            using (var session = new DeviceSession(_service, "00008030-CRYPT0000001"))
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                IPod pod = session.Pod;
                byte[] song = Encoding.ASCII.GetBytes(string.Join(",", Enumerable.Range(0, 5000)));
                MediaDevice.WriteDeviceFile(session, "/iTunes_Control/Music/F01/SONG.mp3", song);
                DMEncryDataInitializer keys = DMEncryDataInitializer.getInstence();
                string pc = Path.Combine(ServiceFixture.NewPcFolder(), "Song.mp3");
                try
                {
                    keys.PubString = null;
                    Assert.Throws<InvalidOperationException>(() => pod.FileSystem.CopyFileFromDeviceWithEncrypt("/iTunes_Control/Music/F01/SONG.mp3", pc, 1));
                    Assert.False(File.Exists(pc + ".velralix"));

                    keys.PubString = PublicKeyPem(rsa.ExportParameters(false));
                    keys.stateL = (1 << 1) | (1 << 9);
                    Assert.True(keys.GetStateWithModel(1) && keys.GetStateWithModel(9));
                    Assert.False(keys.GetStateWithModel(2));
                    long copied = 0;
                    FileCopyProgressHandler progress = (length, transferred, count) => copied += count;
                    pod.FileSystem.FileCopyProgress += progress;
                    pod.FileSystem.CopyFileFromDeviceWithEncrypt("/iTunes_Control/Music/F01/SONG.mp3", pc, 1);
                    pod.FileSystem.FileCopyProgress -= progress;
                    Assert.Equal(song.Length, copied);
                }
                finally
                {
                    keys.PubString = null;
                    keys.stateL = 0;
                }

                Assert.False(File.Exists(pc));
                using (var reader = new BinaryReader(File.OpenRead(pc + ".velralix")))
                {
                    Assert.Equal("VLXE", Encoding.ASCII.GetString(reader.ReadBytes(4)));
                    Assert.Equal(1, reader.ReadInt32());
                    byte[] keyAndIv = rsa.Decrypt(reader.ReadBytes(reader.ReadInt32()), true);
                    using (Aes aes = Aes.Create())
                    using (var decrypted = new MemoryStream())
                    {
                        aes.Key = keyAndIv.Take(32).ToArray();
                        aes.IV = keyAndIv.Skip(32).ToArray();
                        using (var crypto = new CryptoStream(reader.BaseStream, aes.CreateDecryptor(), CryptoStreamMode.Read))
                        {
                            crypto.CopyTo(decrypted);
                        }
                        Assert.Equal(song, decrypted.ToArray());
                    }
                }
            }
        }

        /// <summary>"-----BEGIN PUBLIC KEY-----" (SubjectPublicKeyInfo) of an RSA key.</summary>
        internal static string PublicKeyPem(RSAParameters key)
        {
            byte[] rsaKey = Der(0x30, Der(0x02, Unsigned(key.Modulus)).Concat(Der(0x02, Unsigned(key.Exponent))).ToArray());
            byte[] algorithm = Der(0x30, new byte[] { 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 });
            byte[] info = Der(0x30, algorithm.Concat(Der(0x03, new byte[] { 0 }.Concat(rsaKey).ToArray())).ToArray());
            return "-----BEGIN PUBLIC KEY-----\n" + Convert.ToBase64String(info, Base64FormattingOptions.InsertLineBreaks) + "\n-----END PUBLIC KEY-----\n";
        }

        private static byte[] Unsigned(byte[] value)
        {
            return value[0] >= 0x80 ? new byte[] { 0 }.Concat(value).ToArray() : value;
        }

        private static byte[] Der(byte tag, byte[] content)
        {
            List<byte> result = new List<byte> { tag };
            if (content.Length < 0x80)
            {
                result.Add((byte)content.Length);
            }
            else
            {
                byte[] length = Enumerable.Reverse(BitConverter.GetBytes(content.Length)).SkipWhile(b => b == 0).ToArray();
                result.Add((byte)(0x80 | length.Length));
                result.AddRange(length);
            }
            result.AddRange(content);
            return result.ToArray();
        }
    }
}
