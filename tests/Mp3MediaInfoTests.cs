using System;
using System.IO;
using System.Linq;
using System.Text;
using ID3;
using Xunit;

namespace MacIosService.Tests
{
    public class Mp3MediaInfoTests
    {
        // MPEG-1 Layer III, no CRC, 128 kbit/s, 44100 Hz, stereo: 417-byte frames of 1152 samples.
        private static readonly byte[] FrameHeader = { 0xFF, 0xFB, 0x90, 0x00 };
        private const int FrameSize = 417;

        private static byte[] Frames(int count)
        {
            var data = new byte[count * FrameSize];
            for (int i = 0; i < count; i++)
            {
                FrameHeader.CopyTo(data, i * FrameSize);
                data[i * FrameSize + 100] = (byte)i;
            }
            return data;
        }

        private static MediaInfo Analyse(byte[] mp3)
        {
            string path = Path.Combine(Path.GetTempPath(), "mp3-" + Guid.NewGuid().ToString("N") + ".mp3");
            File.WriteAllBytes(path, mp3);
            try
            {
                return new MediaInfo(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void WithoutXingTheFramesAreCountedAndTagsLeaveTheAudioHashAlone()
        {
            byte[] audio = Frames(20);
            MediaInfo plain = Analyse(audio);

            Assert.Equal(20 * 1152 / 44100.0, plain.Duration, 6);
            Assert.Equal(128000, plain.BitRate);
            Assert.Equal(44100, plain.Sampling);
            Assert.Equal("MPEG-1", plain.MpegVersion);
            Assert.Equal("Layer 3", plain.LayerVersion);
            Assert.Equal(-1, plain.XingHead);
            Assert.Equal("", plain.LameTag);
            Assert.Equal(0, plain.Mp3Begin);
            Assert.Equal(audio.Length - 1, plain.Tail);

            // An ID3v2 tag in front (size 100 after its 10-byte header) and an ID3v1 tag behind.
            byte[] id3v2 = new byte[110];
            Encoding.ASCII.GetBytes("ID3").CopyTo(id3v2, 0);
            id3v2[3] = 3; id3v2[9] = 100;
            Encoding.ASCII.GetBytes("TIT2 title").CopyTo(id3v2, 10);
            byte[] id3v1 = new byte[128];
            Encoding.ASCII.GetBytes("TAGSome title").CopyTo(id3v1, 0);
            MediaInfo tagged = Analyse(id3v2.Concat(audio).Concat(id3v1).ToArray());

            Assert.Equal(110, tagged.Mp3Begin);
            Assert.Equal(110 + audio.Length - 1, tagged.Tail);
            Assert.Equal(plain.Duration, tagged.Duration, 6);
            Assert.Equal(plain.DNA, tagged.DNA);
            Assert.NotEqual(plain.Hash, tagged.Hash);
            Assert.Equal(24, plain.DNA.Length);
        }

        [Fact]
        public void AXingFrameGivesTheFrameCountAndTheLameTag()
        {
            byte[] mp3 = Frames(11);
            // Xing tag after the 32 bytes of stereo side information, frames flag and 1000 frames.
            Encoding.ASCII.GetBytes("Xing").CopyTo(mp3, 36);
            mp3[43] = 0x01;
            mp3[46] = 0x03; mp3[47] = 0xE8;
            Encoding.ASCII.GetBytes("LAME3.99r").CopyTo(mp3, 36 + 120);

            MediaInfo info = Analyse(mp3);

            Assert.Equal(36, info.XingHead);
            Assert.Equal(0, info.Head);
            Assert.Equal(FrameSize, info.Mp3Begin);
            Assert.Equal(1000 * 1152 / 44100.0, info.Duration, 6);
            Assert.Equal("LAME3.99", info.LameTag);
            Assert.Equal(128000, info.BitRate);
            Assert.Equal(44100, info.Sampling);
            Assert.Equal(Analyse(mp3.Skip(FrameSize).ToArray()).DNA, info.DNA);
        }
    }
}
