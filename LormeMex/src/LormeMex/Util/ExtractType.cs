namespace LormeMex.Util
{
    /// <summary>
    /// ExtractDeviceDBFiles 从设备取出的数据库
    /// </summary>
    public enum ExtractType
    {
        MediaLibrary,
        PhotoData,
        Books,
        iTunesCDB
    }
}
