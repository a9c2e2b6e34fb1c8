using System;
using System.IO;
using System.Linq;
using System.Text;
using LormeMex;
using LormeMex.Parsers.iTunesSD;
using LormeMex.Parsers.iTunesSD.Shuffle3Gen;
using Xunit;

namespace MacIosService.Tests
{
    /// <summary>
    /// The shuffle play databases written from the device's tracks and playlists (MediaDevice's library:
    /// 101 "Blue Song" in "Road Trip", 102 "Red Song", the book 201).
    /// </summary>
    [Collection("Service")]
    public class ShuffleDatabaseTests
    {
        private readonly ServiceFixture _service;

        public ShuffleDatabaseTests(ServiceFixture service)
        {
            _service = service;
        }

        private static int Int24(byte[] data, int offset)
        {
            return (data[offset] << 16) | (data[offset + 1] << 8) | data[offset + 2];
        }

        [Fact]
        public void FirstGenerationDatabaseHasOneEntryPerTrackAndTheOldOneIsKept()
        {
            using (var session = new DeviceSession(_service, "00008030-SHUFFLE00001"))
            {
                MediaDevice.MakeLibrary(session);
                // Every track on a shuffle has a kind.
                MediaDevice.Sqlite(MediaDevice.LibraryPath(session), "insert into location_kind values (2, 'Book'); update item_extra set location_kind_id = 2 where item_pid = 201;");
                IPod pod = session.Pod;
                pod.RefreshMusic();
                string path = MediaDevice.DevicePath(session, "/iTunes_Control/iTunes/iTunesSD");
                File.WriteAllBytes(path, new byte[] { 9 });

                var sd = new ITunesSD(pod);
                sd.Backup();
                sd.Generate();

                Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(path + ".spbackup"));
                byte[] data = File.ReadAllBytes(path);
                Assert.Equal(0x12 + 3 * 0x22e, data.Length);
                Assert.Equal(new[] { 3, 0x12 }, new[] { Int24(data, 0), Int24(data, 6) });
                int second = 0x12 + 0x22e;
                Assert.Equal(0x22e, Int24(data, second));
                // Volume 100 (unchanged), MP3, then the path in UTF-16.
                Assert.Equal(new[] { 100, 1 }, new[] { Int24(data, second + 24), Int24(data, second + 27) });
                Assert.Equal("/iTunes_Control/Music/F01/BBBB.mp3", Encoding.Unicode.GetString(data, second + 33, 522).TrimEnd('\0'));
            }
        }

        [Fact]
        public void ThirdGenerationDatabaseListsTracksAndTheirPlaylists()
        {
            using (var session = new DeviceSession(_service, "00008030-SHUFFLE00003"))
            {
                MediaDevice.MakeLibrary(session);
                // Every track on a shuffle has a kind.
                MediaDevice.Sqlite(MediaDevice.LibraryPath(session), "insert into location_kind values (2, 'Book'); update item_extra set location_kind_id = 2 where item_pid = 201;");
                IPod pod = session.Pod;
                pod.RefreshMusic();
                string path = MediaDevice.DevicePath(session, "/iTunes_Control/iTunes/iTunesSD");
                File.WriteAllBytes(path, new byte[] { 9 });

                var sd = new NewITunesSD(pod);
                sd.Backup();
                sd.Generate();

                Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(path + ".imbackup"));
                byte[] data = File.ReadAllBytes(path);
                Assert.Equal("bdhs", Encoding.ASCII.GetString(data, 0, 4));
                // Three tracks, one playlist ("Road Trip": the podcast playlist is empty).
                Assert.Equal(new[] { 3, 1 }, new[] { BitConverter.ToInt32(data, 12), BitConverter.ToInt32(data, 16) });
                int hths = BitConverter.ToInt32(data, 36);
                int hphs = BitConverter.ToInt32(data, 40);
                Assert.Equal("hths", Encoding.ASCII.GetString(data, hths, 4));
                int first = BitConverter.ToInt32(data, hths + 20);
                Assert.Equal("rths", Encoding.ASCII.GetString(data, first, 4));
                Assert.Equal(61000, BitConverter.ToInt32(data, first + 12));
                Assert.Equal("/iTunes_Control/Music/F00/AAAA.mp3", Encoding.ASCII.GetString(data, first + 24, 256).TrimEnd('\0'));
                Assert.Equal(hphs, first + 3 * 0x174);
                Assert.Equal("hphs", Encoding.ASCII.GetString(data, hphs, 4));
                int lphs = BitConverter.ToInt32(data, hphs + 20);
                Assert.Equal("lphs", Encoding.ASCII.GetString(data, lphs, 4));
                // One track index: 101 is the first track.
                Assert.Equal(new[] { 0x2c + 4, 1, 0 }, new[] { BitConverter.ToInt32(data, lphs + 4), BitConverter.ToInt32(data, lphs + 8), BitConverter.ToInt32(data, lphs + 0x2c) });
                Assert.Equal(data.Length, lphs + 0x2c + 4);
            }
        }
    }
}
