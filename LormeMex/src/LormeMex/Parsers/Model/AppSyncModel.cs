namespace LormeMex.Parsers.Model
{
    /// <summary>
    /// 要同步安装到设备的一个应用
    /// </summary>
    public class AppSyncModel
    {
        /// <summary>
        /// 应用标识（bundle identifier）
        /// </summary>
        public string Identifier { get; set; }

        public string AppName { get; set; }

        public string AppVersion { get; set; }

        /// <summary>
        /// 电脑上存放应用文件的文件夹，其中的文件拷贝到设备
        /// </summary>
        public string AppCachePath { get; set; }
    }
}
