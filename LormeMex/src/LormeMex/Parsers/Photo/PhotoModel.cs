namespace LormeMex.Parsers.Photo
{
    /// <summary>
    /// 等待同步到设备的一张电脑上的照片
    /// </summary>
    public class PhotoModel
    {
        /// <summary>
        /// 照片在设备上的 UUID（生成同步 Plist 时分配）
        /// </summary>
        public string AssetId { get; set; }

        /// <summary>
        /// 电脑上的照片文件
        /// </summary>
        public string PhotoPath { get; set; }

        /// <summary>
        /// 要放入的相册名称
        /// </summary>
        public string AlbumTitle { get; set; }
    }
}
