namespace LormeMex.Parsers.Photo
{
    /// <summary>
    /// 照片所属的分类相册（数值作为 PhotoType 发给客户端；未归类的照片为 0）
    /// </summary>
    public enum PhotoTypeEnum
    {
        Live = 1,
        Gif,
        Padder,
        PLVideo,
        PLPhoto
    }
}
