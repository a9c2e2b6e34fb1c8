using LormeMex.DataTypes;

namespace LormeMex.ParsesSqlite
{
    /// <summary>
    /// 从媒体库数据库读出的一行媒体：所在目录（Path）与文件名（Location）、标签、播放统计
    /// </summary>
    public class TrackFromSqlite
    {
        /// <summary>
        /// 文件所在的目录（base_location）
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// 文件名
        /// </summary>
        public string Location { get; set; }

        public string Title { get; set; }

        public string Album { get; set; }

        public string Artist { get; set; }

        public string AlbumArtist { get; set; }

        public string Genre { get; set; }

        public string Composer { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// 文件类型说明（location_kind，如 "MPEG audio file"）
        /// </summary>
        public string Kind { get; set; }

        public uint Bitrate { get; set; }

        public uint SampleRate { get; set; }

        public IPodTrackLength TrackLength { get; set; }

        public uint TrackNumber { get; set; }

        public uint TrackCount { get; set; }

        public uint DiscNumber { get; set; }

        public uint DiscCount { get; set; }

        public uint Year { get; set; }

        public uint PlayCountUser { get; set; }

        public int UserRating { get; set; }

        public IPodDateTime DatePlayed { get; set; }

        /// <summary>
        /// media_type 值
        /// </summary>
        public long Mediakind { get; set; }
    }
}
