namespace LormeMex.Applications
{
    /// <summary>
    /// 要安装的应用：名称与电脑上 .ipa 的路径
    /// </summary>
    public class AppModel
    {
        public string AppName { get; set; }
        public string LocationPath { get; set; }
    }
}
