namespace LormeMex.Parsers.iTunesDB
{
    /// <summary>
    /// 媒体的一张封面：设备上的图片文件与其格式
    /// </summary>
    public class TrackArtwork
    {
        /// <summary>
        /// 格式编号（文本）
        /// </summary>
        public string FormatType { get; set; }

        /// <summary>
        /// 设备上的图片路径
        /// </summary>
        public string FilePath { get; set; }
    }
}
