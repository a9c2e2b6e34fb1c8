namespace LormeMex.Parsers.Photo
{
    /// <summary>
    /// 相册类型（名称作为 AlbumType 发给客户端）
    /// </summary>
    public enum AlbumTypeEnum
    {
        Other,
        CameraRoll,
        PhotoLibrary,
        PhotoStream,
        PhotoShare,
        CustomerAlbum,
        Video,
        Panoramas,
        PhotoBursts,
        Live,
        Gif,
        Padder,
        PLVideo,
        PLPhoto
    }
}
