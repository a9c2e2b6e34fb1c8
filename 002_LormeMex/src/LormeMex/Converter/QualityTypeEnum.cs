namespace LormeMex.Converter
{
    /// <summary>
    /// 转换的质量
    /// </summary>
    public enum QualityTypeEnum
    {
        HighQuality,
        LowQuality
    }
}
