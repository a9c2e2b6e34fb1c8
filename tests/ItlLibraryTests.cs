using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ObmeNia.Entity;
using ObmeNia.LibraryAnalyze;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// Builds a small "iTunes Library.itl" the way iTunes stores one: big-endian blocks, the body
    /// zlib-compressed, then AES-128 (ECB) encrypted up to the size the header gives.
    /// </summary>
    internal class ItlBuilder
    {
        private readonly MemoryStream body = new MemoryStream();
        public int MasterOrigin, MusicOrigin;

        public static void Put(byte[] b, int at, int value)
        {
            b[at] = (byte)(value >> 24); b[at + 1] = (byte)(value >> 16); b[at + 2] = (byte)(value >> 8); b[at + 3] = (byte)value;
        }

        public static int Get(byte[] b, int at)
        {
            return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
        }

        public int Position { get { return (int)body.Length; } }

        public byte[] Block(string tag, int length)
        {
            var b = new byte[length];
            Encoding.ASCII.GetBytes(tag).CopyTo(b, 0);
            Put(b, 4, length);
            return b;
        }

        public void Add(byte[] block) { body.Write(block, 0, block.Length); }

        public void Text(int type, string text)
        {
            byte[] t = Encoding.BigEndianUnicode.GetBytes(text);
            var b = Block("hohm", 24);
            Array.Resize(ref b, 40 + t.Length);
            Put(b, 8, b.Length); Put(b, 12, type); Put(b, 24, 1); Put(b, 28, t.Length);
            t.CopyTo(b, 40);
            Add(b);
        }

        public void Track(int id, int size, int playCount, int rating, int mediaType, string name, string artist, string location)
        {
            var b = Block("htim", 660);
            Put(b, 16, id); Put(b, 36, size); Put(b, 40, 215000); Put(b, 76, playCount); b[108] = (byte)rating;
            Put(b, 264, mediaType);
            b[300] = 0xAB; b[307] = (byte)id;
            b[128] = 0x8A; b[135] = (byte)id; // the persistent id, bytes that are no UTF-8 text
            Add(b);
            Text(2, name);
            Text(4, artist);
            if (location != null)
                Text(13, location);
        }

        public int Playlist(bool master, int kind, string name, params int[] items)
        {
            int origin = Position;
            var b = Block("hpim", 600);
            Put(b, 8, 600 + 40 + name.Length * 2 + items.Length * 76); Put(b, 16, items.Length);
            b[22] = (byte)(master ? 1 : 0); b[447] = (byte)kind; b[569] = (byte)kind;
            Add(b);
            Text(100, name);
            foreach (int id in items)
            {
                var m = Block("hptm", 76);
                Put(m, 8, 76); Put(m, 24, id);
                Add(m);
            }
            return origin;
        }

        /// <summary>Two tracks with a location and one without, the master, Music and Podcasts
        /// playlists, one podcast with its artwork, the end block and the trailing path.</summary>
        public static ItlBuilder Sample(string firstSong = "First Song")
        {
            var itl = new ItlBuilder();
            var hdsm = itl.Block("hdsm", 96); Put(hdsm, 12, 1); itl.Add(hdsm);
            var htlm = itl.Block("htlm", 92); Put(htlm, 8, 3); itl.Add(htlm);
            itl.Track(1, 4000000, 7, 80, 0x20, firstSong, "Ann", "C:\\Music\\first.mp3");
            itl.Track(2, 3000000, 0, 0, 1, "Second Song", "Bob", "C:\\Music\\second.mp3");
            itl.Track(5, 10, 0, 0, 1, "Gone", "Nobody", null);
            itl.Add(itl.Block("hplm", 92));
            itl.MasterOrigin = itl.Playlist(true, 0, "Library", 1, 2);
            itl.MusicOrigin = itl.Playlist(false, 4, "Music", 1, 2);
            itl.Playlist(false, 10, "Podcasts");
            itl.Text(103, "http://feeds.example.org/show.xml");
            itl.Add(itl.Block("halm", 92));
            var haim = itl.Block("haim", 88); haim[32] = 0x12; haim[39] = 0x34; itl.Add(haim);
            itl.Text(300, "The Show");
            itl.Text(301, "Show Host");
            itl.Text(305, "http://example.org/ep1.mp3");
            itl.Text(400, "Ann");
            var end = itl.Block("hdsm", 16); Put(end, 12, 4); itl.Add(end);
            itl.Add(Encoding.GetEncoding("iso-8859-1").GetBytes("C:\\Music\\iTunes\\"));
            return itl;
        }

        public byte[] File(int maxCryptSize)
        {
            var zipped = new MemoryStream();
            using (var z = new DeflaterOutputStream(zipped) { IsStreamOwner = false })
                z.Write(body.ToArray(), 0, (int)body.Length);
            byte[] data = zipped.ToArray();
            int count = Math.Min(maxCryptSize, data.Length);
            count -= count % 16;
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB; aes.Padding = PaddingMode.None;
                aes.Key = Encoding.ASCII.GetBytes("BHUILuilfghuila3");
                aes.CreateEncryptor().TransformFinalBlock(data, 0, count).CopyTo(data, 0);
            }
            var header = new byte[0x60];
            Encoding.ASCII.GetBytes("hdfm").CopyTo(header, 0);
            Put(header, 4, header.Length); Put(header, 8, header.Length + data.Length);
            header[16] = 6; Encoding.ASCII.GetBytes("11.0.0").CopyTo(header, 17);
            Put(header, 0x5C, maxCryptSize);
            return header.Concat(data).ToArray();
        }
    }

    public class ItlLibraryTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "itl-" + Guid.NewGuid().ToString("N"));

        public ItlLibraryTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private FileInfo Write(byte[] content)
        {
            string path = Path.Combine(dir, "iTunes Library.itl");
            File.WriteAllBytes(path, content);
            return new FileInfo(path);
        }

        [Fact]
        public void ParsesTracksPlaylistsPodcastsAndArtwork()
        {
            var parser = new ParseLibrary();
            Library lib = parser.parse(Write(ItlBuilder.Sample().File(256)));

            Assert.NotNull(lib);
            Assert.False(parser.IsItlDamage);
            Assert.Equal(new[] { "First Song", "Second Song" }, lib.tracks.Select(t => t.Name));
            Track first = lib.tracks[0];
            Assert.Equal(1, first.Trackid);
            Assert.Equal("Ann", first.Artist);
            Assert.Equal("C:\\Music\\first.mp3", first.Location);
            Assert.Equal(4000000, first.Size);
            Assert.Equal(215000, first.Totaltime);
            Assert.Equal(7, first.Playcount);
            Assert.Equal(80, first.Rating);
            Assert.Equal(ItlMediaType.MusicVideo, first.MediaType);
            Assert.Equal(new byte[] { 0xAB, 0, 0, 0, 0, 0, 0, 1 }, first.AlbumPersistentid);

            Assert.Equal(new[] { "Library", "Music", "Podcasts" }, lib.playlists.Select(p => p.Name));
            Assert.True(lib.playlists[0].Master);
            Assert.Equal(new[] { 1, 2 }, lib.playlists[0].Items);
            Assert.Equal(4, lib.playlists[1].Distinguishedkind);
            Assert.Equal(new[] { 1, 2 }, lib.playlists[1].Items);
            Assert.Equal("http://feeds.example.org/show.xml", lib.playlists[2].Hohmpodcast.FeedUrl);

            Podcast podcast = Assert.Single(lib.podcasts);
            Assert.Equal("The Show", podcast.Podcasttitle);
            Assert.Equal("http://example.org/ep1.mp3", podcast.Podcasturl);
            Assert.Equal(new[] { "Ann" }, podcast.PodcastAuthors);
            Artwork art = Assert.Single(lib.artwork);
            Assert.Equal(new byte[] { 0x12, 0, 0, 0, 0, 0, 0, 0x34 }, art.Persistentid);
            Assert.Equal("The Show", art.Title);
            Assert.Equal("Show Host", art.Artist);
            Assert.Equal("C:\\Music\\iTunes\\", lib.path);
        }

        [Fact]
        public void WritesNewTracksIntoTheLibraryAndItsMasterAndCategoryPlaylists()
        {
            var parser = new ParseLibrary();
            Assert.NotNull(parser.parse(Write(ItlBuilder.Sample("A song whose name moves every later block").File(102400))));
            ItlBuilder itl = ItlBuilder.Sample();
            FileInfo file = Write(itl.File(102400));
            Assert.NotNull(parser.parse(file));
            parser.totalPreHpimPos = itl.MasterOrigin;
            parser.categoryPreHpimPos = itl.MusicOrigin;
            var added = new Track { Name = "New Song", Artist = "Cid", Size = 1234, Playcount = 3 };
            added.Location = "C:\\Music\\new.mp3";
            string firstId = parser.lib.tracks[0].Persistentid;
            added.Persistentid = firstId;

            string temp = Environment.GetEnvironmentVariable("TEMP");
            Environment.SetEnvironmentVariable("TEMP", Path.Combine(dir, "work"));
            Directory.CreateDirectory(Path.Combine(dir, "work"));
            try
            {
                typeof(ParseLibrary).GetMethod("WriteData", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(parser, new object[] { new List<Track> { added }, iTunesType.Music });
            }
            finally
            {
                Environment.SetEnvironmentVariable("TEMP", temp);
            }

            var reread = new ParseLibrary();
            Library lib = reread.parse(new FileInfo(file.FullName));
            Assert.NotNull(lib);
            Track track = lib.tracks.Single(t => t.Name == "New Song");
            Assert.Equal(6, track.Trackid);
            Assert.Equal("Cid", track.Artist);
            Assert.Equal("C:\\Music\\new.mp3", track.Location);
            Assert.Equal(1234, track.Size);
            Assert.Equal(3, track.Playcount);
            Assert.Equal(firstId, track.Persistentid);
            Assert.Equal(3, lib.tracks.Count);
            Assert.Equal(new[] { 1, 2, 6 }, lib.playlists[0].Items);
            Assert.Equal(new[] { 1, 2, 6 }, lib.playlists.Single(p => p.Name == "Music").Items);
            Assert.Empty(lib.playlists.Single(p => p.Name == "Podcasts").Items);

            // The counters iTunes reads: tracks in htlm, items and byte size in each changed hpim.
            byte[] data = lib.hdr.fileData;
            int htlm = IndexOf(data, "htlm", 0);
            Assert.Equal(4, ItlBuilder.Get(data, htlm + 8));
            int master = IndexOf(data, "hpim", 0);
            int music = IndexOf(data, "hpim", master + 4);
            Assert.Equal(3, ItlBuilder.Get(data, master + 16));
            Assert.Equal(3, ItlBuilder.Get(data, music + 16));
            Assert.Equal(600 + 40 + 10 + 3 * 76, ItlBuilder.Get(data, music + 8));
        }

        [Fact]
        public void ATruncatedLibraryIsReportedDamaged()
        {
            byte[] whole = ItlBuilder.Sample().File(102400);
            var parser = new ParseLibrary();

            Library lib = parser.parse(Write(whole.Take(whole.Length - 100).ToArray()));

            Assert.Null(lib);
            Assert.True(parser.IsItlDamage);
        }

        private static int IndexOf(byte[] data, string tag, int from)
        {
            byte[] t = Encoding.ASCII.GetBytes(tag);
            for (int i = from; i <= data.Length - 4; i++)
            {
                if (data[i] == t[0] && data[i + 1] == t[1] && data[i + 2] == t[2] && data[i + 3] == t[3])
                    return i;
            }
            return -1;
        }
    }
}
