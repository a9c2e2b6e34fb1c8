using System.IO;
using System.Text;
using LormeMex.Parsers.iTunesDB;

namespace LormeMex.Parsers.iTunesSD
{
    /// <summary>
    /// 第 1、2 代 iPod shuffle 的播放数据库：0x12 字节的头（媒体数、版本、头长度），之后每个媒体一条 0x22e 字节的记录。
    /// 数值都是 3 字节大端整数
    /// </summary>
    internal class Header
    {
        private const int HeaderSize = 0x12;
        private const int EntrySize = 0x22e;
        private const int FileNameSize = 522;
        private IPod _iPod;

        public Header(IPod iPod)
        {
            _iPod = iPod;
        }

        public void Write(BinaryWriter writer)
        {
            WriteInt24(writer, _iPod.Tracks.Count);
            WriteInt24(writer, 0x010800);
            WriteInt24(writer, HeaderSize);
            writer.Write(new byte[HeaderSize - 9]);
            foreach (Track track in _iPod.Tracks)
            {
                WriteEntry(writer, track);
            }
        }

        /// <summary>
        /// 一条记录：起止时间以 256 毫秒为单位（终止为 0 时播到结尾），音量 0-200（100 为不调整），文件类型 1 MP3、2 AAC、4 WAV，
        /// 文件路径为 UTF-16 文字（以 / 分隔，不足处补 0），最后是随机播放、记住播放位置两个标志
        /// </summary>
        private void WriteEntry(BinaryWriter writer, Track track)
        {
            WriteInt24(writer, EntrySize);
            WriteInt24(writer, 0x5aa501);
            WriteInt24(writer, (int)(track.StartTime / 256));
            WriteInt24(writer, 0);
            WriteInt24(writer, 0);
            WriteInt24(writer, 0);
            WriteInt24(writer, 0);
            WriteInt24(writer, 0);
            WriteInt24(writer, 100 + track.VolumeAdjustment);
            WriteInt24(writer, FileType(track.FileType));
            WriteInt24(writer, 0x200);
            byte[] name = new byte[FileNameSize];
            byte[] path = Encoding.Unicode.GetBytes("/" + (track.FilePath ?? string.Empty).TrimStart('/', '\\').Replace("\\", "/"));
            System.Array.Copy(path, name, System.Math.Min(path.Length, FileNameSize - 2));
            writer.Write(name);
            writer.Write((byte)(track.MediaType == MediaType.Audiobook || track.MediaType == MediaType.Podcast ? 0 : 1));
            writer.Write(track.RememberPlaybackPosition);
            writer.Write((byte)0);
        }

        private static int FileType(string fileType)
        {
            string type = (fileType ?? string.Empty).ToLower();
            if (type.Contains("aac") || type.Contains("mp4") || type.Contains("m4a"))
            {
                return 2;
            }
            if (type.Contains("wav"))
            {
                return 4;
            }
            return 1;
        }

        private static void WriteInt24(BinaryWriter writer, int value)
        {
            writer.Write((byte)(value >> 16));
            writer.Write((byte)(value >> 8));
            writer.Write((byte)value);
        }
    }
}
