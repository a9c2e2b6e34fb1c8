namespace LormeMex.Converter
{
    /// <summary>
    /// 要转换的媒体的种类
    /// </summary>
    public enum MediaTypeEnum
    {
        Unknown,
        Audio,
        Video,
        Ringtone
    }
}
