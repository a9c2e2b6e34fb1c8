using System;
using System.IO;
using System.Linq;
using System.Text;
using LormeMex;
using LormeMex.Parsers.iTunesDB;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// List containers (mhsd) of the binary media database: album and artist lists with their text records,
    /// and containers of other kinds kept as they are.
    /// </summary>
    [Collection("Service")]
    public class ITunesDBSectionTests
    {
        private readonly ServiceFixture _service;

        public ITunesDBSectionTests(ServiceFixture service)
        {
            _service = service;
        }

        private static byte[] Mhod(int type, string text)
        {
            byte[] data = Encoding.Unicode.GetBytes(text);
            var s = new MemoryStream();
            var w = new BinaryWriter(s);
            w.Write("mhod".ToCharArray()); w.Write(0x18); w.Write(0x18 + 16 + data.Length); w.Write(type); w.Write(0); w.Write(0);
            w.Write(1); w.Write(data.Length); w.Write(1); w.Write(0); w.Write(data);
            return s.ToArray();
        }

        /// <summary>An album (mhia, 0x58) or artist (mhii, 0x50) item with one text record.</summary>
        private static byte[] Item(string id, int headerSize, long pid, byte[] mhod)
        {
            var s = new MemoryStream();
            var w = new BinaryWriter(s);
            w.Write(id.ToCharArray()); w.Write(headerSize); w.Write(headerSize + mhod.Length); w.Write(1); w.Write(5); w.Write(pid); w.Write(2); w.Write(77L);
            w.Write(new byte[headerSize - 40]); w.Write(mhod);
            return s.ToArray();
        }

        private static byte[] Container(int type, string listId, int count, byte[] body)
        {
            var s = new MemoryStream();
            var w = new BinaryWriter(s);
            w.Write("mhsd".ToCharArray()); w.Write(0x60); w.Write(0x60 + (listId == null ? 0 : 0x5c) + body.Length); w.Write(type); w.Write(new byte[0x60 - 16]);
            if (listId != null)
            {
                w.Write(listId.ToCharArray()); w.Write(0x5c); w.Write(count); w.Write(new byte[0x5c - 12]);
            }
            w.Write(body);
            return s.ToArray();
        }

        [Fact]
        public void ContainersAreReadAndWrittenBackAndAlbumsCanBeRemoved()
        {
            using (var session = new DeviceSession(_service, "00008030-ITUNESDB0001"))
            {
                IPod pod = session.Pod;
                byte[] albums = Container(4, "mhla", 2, Item("mhia", 0x58, 11, Mhod(200, "First")).Concat(Item("mhia", 0x58, 12, Mhod(200, "Second"))).ToArray());
                byte[] artists = Container(8, "mhli", 1, Item("mhii", 0x50, 21, Mhod(300, "The Band")));
                byte[] other = Container(3, null, 0, new byte[] { 1, 2, 3, 4, 5 });
                byte[] database = albums.Concat(artists).Concat(other).ToArray();

                var reader = new BinaryReader(new MemoryStream(database));
                var sections = Enumerable.Range(0, 3).Select(i => { var h = new ListContainerHeader(); h.Read(pod, reader); return h; }).ToList();
                var written = new MemoryStream();
                var writer = new BinaryWriter(written);
                sections.ForEach(h => h.Write(writer));
                Assert.Equal(database, written.ToArray());

                AlbumList albumList = (AlbumList)sections[0].Child;
                var items = new System.Collections.Generic.List<AlbumListItem>();
                foreach (AlbumListItem item in albumList)
                {
                    items.Add(item);
                }
                Assert.Equal(new long[] { 11, 12 }, items.Select(a => a.Pid));
                Assert.Equal(new[] { 5, 2, 77 }, new[] { items[0].SortIndex, items[0].Type, (int)items[0].DefaultTrackPid });
                Assert.Equal(artists.Length, sections[1].GetSectionSize());

                albumList.Remove(items[0]);
                written = new MemoryStream();
                sections[0].Write(new BinaryWriter(written));
                byte[] rewritten = written.ToArray();
                byte[] expected = Container(4, "mhla", 1, Item("mhia", 0x58, 12, Mhod(200, "Second")));
                Assert.Equal(expected, rewritten);
            }
        }

        private static byte[] TrackRecord(long dbId, uint length, params byte[][] mhods)
        {
            byte[] header = new byte[0x184];
            Encoding.ASCII.GetBytes("mhit").CopyTo(header, 0);
            BitConverter.GetBytes(0x184).CopyTo(header, 4);
            BitConverter.GetBytes(0x184 + mhods.Sum(m => m.Length)).CopyTo(header, 8);
            BitConverter.GetBytes(mhods.Length).CopyTo(header, 12);
            BitConverter.GetBytes(length).CopyTo(header, 40);
            BitConverter.GetBytes(44100 << 16).CopyTo(header, 60);
            BitConverter.GetBytes(dbId).CopyTo(header, 112);
            BitConverter.GetBytes(1).CopyTo(header, 0xD0);
            header[300] = 0xAB;
            return header.Concat(mhods.SelectMany(m => m)).ToArray();
        }

        [Fact]
        public void TrackListIsReadAsTracksAndWrittenWithTheirChanges()
        {
            using (var session = new DeviceSession(_service, "00008030-ITUNESDB0002"))
            {
                IPod pod = session.Pod;
                byte[] section = Container(1, "mhlt", 1, TrackRecord(0x1122334455L, 61000, Mhod(1, "Blue Song"), Mhod(2, ":iPod_Control:Music:F00:AAAA.mp3")));
                var header = new ListContainerHeader();
                header.Read(pod, new BinaryReader(new MemoryStream(section)));
                var written = new MemoryStream();
                header.Write(new BinaryWriter(written));
                Assert.Equal(section, written.ToArray());

                TrackList tracks = ((TrackListContainer)header.Child).GetTrackList();
                Track song = tracks[0];
                Assert.Equal(new object[] { "Blue Song", "/iPod_Control/Music/F00/AAAA.mp3", 0x1122334455L, 61000u, 44100u, MediaType.Audio },
                    new object[] { song.Title, song.FilePath, song.DBId, song.Length.MilliSeconds, song.SampleRate, song.MediaType });

                // An edited title is written back; the record's other header bytes stay.
                song.Title = "Blue";
                written = new MemoryStream();
                header.Write(new BinaryWriter(written));
                byte[] expected = Container(1, "mhlt", 1, TrackRecord(0x1122334455L, 61000, Mhod(1, "Blue"), Mhod(2, ":iPod_Control:Music:F00:AAAA.mp3")));
                Assert.Equal(expected, written.ToArray());
            }
        }
    }
}
