namespace IPhoneConnector
{
    /// <summary>
    /// 文件系统访问方式：Standard 为媒体分区(afc)，RootIfAvailable 为越狱后的根目录(afc2)
    /// </summary>
    public enum FileSystemAccess
    {
        Standard,
        RootIfAvailable
    }

    /// <summary>
    /// 连接方式
    /// </summary>
    public enum ConnetTypeEnum
    {
        UsbConnect,
        WifiConnect
    }

    /// <summary>
    /// 设备上的项目类型
    /// </summary>
    public enum FileType
    {
        File,
        Folder
    }
}
