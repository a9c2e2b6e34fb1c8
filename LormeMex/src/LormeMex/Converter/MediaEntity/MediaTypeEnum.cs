namespace LormeMex.Converter.MediaEntity
{
    /// <summary>
    /// 媒体类型
    /// </summary>
    public enum MediaTypeEnum
    {
        Unknown,
        Audio,
        Video,
        Ringtone
    }
}
