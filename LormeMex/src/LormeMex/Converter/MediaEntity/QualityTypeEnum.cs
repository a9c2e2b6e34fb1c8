namespace LormeMex.Converter.MediaEntity
{
    /// <summary>
    /// 转换质量；配置文件中按名称保存
    /// </summary>
    public enum QualityTypeEnum
    {
        HighQuality,
        LowQuality
    }
}
