namespace LormeMex.ParsesSqlite
{
    using LormeMex.DataTypes;

    /// <summary>
    /// 媒体库数据库中的一个媒体记录
    /// </summary>
    public class TrackFromSqlite
    {
        /// <summary>
        /// 文件所在的文件夹（base_location）与文件名（location）
        /// </summary>
        public string Path { get; set; }

        public string Location { get; set; }

        public string Title { get; set; }

        public string Album { get; set; }

        public string Artist { get; set; }

        public string AlbumArtist { get; set; }

        public string Composer { get; set; }

        public string Genre { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// 文件类型说明（location_kind）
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

        public uint UserRating { get; set; }

        public IPodDateTime DatePlayed { get; set; }

        /// <summary>
        /// media_type 值
        /// </summary>
        public int Mediakind { get; set; }
    }
}
