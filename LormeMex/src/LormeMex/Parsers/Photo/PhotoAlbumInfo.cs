namespace LormeMex.Parsers.Photo
{
    /// <summary>
    /// 设备照片数据库中的一个相册 (ZGENERICALBUM)
    /// </summary>
    public class PhotoAlbumInfo
    {
        /// <summary>
        /// Z_PK
        /// </summary>
        public int Zkey { get; set; }

        public string AlbumName { get; set; }

        /// <summary>
        /// 相册的 ZUUID
        /// </summary>
        public string PhotoUUID { get; set; }

        /// <summary>
        /// ZKIND
        /// </summary>
        public int AlbumKIND { get; set; }
    }
}
