namespace LormeMex.Parsers.Information
{
    /// <summary>
    /// 短信附件的种类（按文件扩展名判断）
    /// </summary>
    public enum AttachmentType
    {
        Unkown,
        Recording,
        Video,
        Image,
        File
    }
}
