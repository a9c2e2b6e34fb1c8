using LormeMex.Parsers.iTunesDB;

namespace LormeMex
{
    /// <summary>
    /// 准备导入设备的一个电脑上的媒体文件及其信息（由 UtilTools.AnalyCreateTrack 从文件的标签读出）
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

        public uint DiscNumber { get; set; }

        public uint TotalDiscCount { get; set; }

        /// <summary>
        /// 专辑的曲目数
        /// </summary>
        public uint AlbumTrackCount { get; set; }

        /// <summary>
        /// 时长（毫秒）
        /// </summary>
        public uint Length { get; set; }

        /// <summary>
        /// 比特率（kbit/s）
        /// </summary>
        public uint Bitrate { get; set; }

        /// <summary>
        /// 采样率（Hz）
        /// </summary>
        public int SampleRate { get; set; }

        public long AudioChannels { get; set; }

        /// <summary>
        /// 是否视频；未分析时为 null
        /// </summary>
        public bool? IsVideo { get; set; }

        public long PlayCount { get; set; }

        public int Rating { get; set; }

        /// <summary>
        /// 最后播放时间（2001-01-01 起的秒数）
        /// </summary>
        public uint LastPlayedInt { get; set; }

        /// <summary>
        /// 电脑上的封面图片，没有时为空
        /// </summary>
        public string ArtworkFile { get; set; }

        /// <summary>
        /// 在设备媒体库中的类型
        /// </summary>
        public MediaType DBMediaType { get; set; }
    }
}
