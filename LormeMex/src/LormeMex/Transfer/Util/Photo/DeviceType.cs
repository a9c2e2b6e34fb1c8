namespace LormeMex.Transfer.Util.Photo
{
    /// <summary>
    /// 生成同步缩略图时区分的设备种类
    /// </summary>
    public enum DeviceType
    {
        iPad,
        iPhone,
        iPod
    }
}
