namespace LormeMex.Parsers.Photo
{
    /// <summary>
    /// 删除照片的方式：整个相册或相册中的部分照片
    /// </summary>
    public enum DelPhotoType
    {
        Albums,
        Photos
    }
}
