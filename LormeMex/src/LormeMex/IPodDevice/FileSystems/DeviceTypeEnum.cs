namespace LormeMex.IPodDevice.FileSystems
{
    /// <summary>
    /// 设备类型（lockdown DeviceClass）
    /// </summary>
    public enum DeviceTypeEnum
    {
        unknown,
        iPhone,
        iPad,
        iPodTouch
    }
}
