namespace GarbeVex
{
    /// <summary>
    /// 相册还原的目标设备类型；其整数值即 DBCloneTool 比较版本所得：
    /// 0 源版本较低，1 版本相同，2 源版本较高
    /// </summary>
    public enum OturnDeviceEnum
    {
        DeviceRestoreToMoreThanFourFourDevice,
        DeviceRestoreToMoreThanIOS7_3Device,
        DeviceRestoreToLessThanFourFourDevice
    }
}
