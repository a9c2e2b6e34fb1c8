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

    /// <summary>
    /// 列目录时要列出的项目
    /// </summary>
    public enum DirectoryItems
    {
        All,
        Files,
        Folders
    }

    /// <summary>
    /// 设备文件的打开方式：Read 只读，WriteNew 新建(覆盖)，WriteCreate 读写(覆盖)
    /// </summary>
    public enum OpenMode
    {
        Read = 1,
        WriteNew = 3,
        WriteCreate = 4
    }

    /// <summary>
    /// 应用归档类型：应用与数据、仅应用、仅数据、iTunes 方式(仅应用)
    /// </summary>
    public enum ArchiveTypeEnum
    {
        All,
        ApplicationOnly,
        DocumentsOnly,
        FromiTunes
    }
}
