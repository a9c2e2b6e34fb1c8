namespace LormeMex.Parsers.Information
{
    /// <summary>
    /// 附件的一个文件：拷贝到电脑上的路径、大小、是否图片或预览图、录音的时长
    /// </summary>
    public class AttachDetailModel
    {
        public string FileName { get; set; }

        public string AttachFilePath { get; set; }

        /// <summary>
        /// 在备份文件夹中的文件名
        /// </summary>
        public string BackFileName { get; set; }

        public bool IsImageFile { get; set; }

        public bool IsPerviewImage { get; set; }

        public long FileSize { get; set; }

        /// <summary>
        /// 录音的时长（毫秒）
        /// </summary>
        public uint Duration { get; set; }
    }
}
