using LormeMex.Parsers.iTunesDB;

namespace LormeMex
{
    /// <summary>
    /// 准备导入设备的一个电脑上的媒体文件及其信息
    /// </summary>
    public class NewTrack
    {
        /// <summary>
        /// 电脑上的文件
        /// </summary>
        public string FilePath { get; set; }

        public string Title { get; set; }

        public string Artist { get; set; }

        public string Album { get; set; }

        public string AlbumArtist { get; set; }

        public string Genre { get; set; }

        public string Composer { get; set; }

        public string Comments { get; set; }

        public uint Year { get; set; }

        public uint TrackNumber { get; set; }

        /// <summary>
        /// 时长（毫秒）
        /// </summary>
        public uint Length { get; set; }

        /// <summary>
        /// 在设备媒体库中的类型
        /// </summary>
        public MediaType DBMediaType { get; set; }
    }
}
