namespace LormeMex.Converter
{
    /// <summary>
    /// 音视频编码；noMediaConvert、noAudiaConvert 为不转换
    /// </summary>
    public enum MediaFormatEnum
    {
        Unknown,
        H264,
        MPEG4,
        MP,
        AAC,
        noMediaConvert,
        noAudiaConvert
    }
}
