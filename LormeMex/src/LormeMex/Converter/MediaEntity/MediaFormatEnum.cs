namespace LormeMex.Converter.MediaEntity
{
    /// <summary>
    /// 媒体编码格式：视频 H264/MPEG4，音频 MP(MP3)/AAC；noMediaConvert/noAudiaConvert 为配置中的“不转换”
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
