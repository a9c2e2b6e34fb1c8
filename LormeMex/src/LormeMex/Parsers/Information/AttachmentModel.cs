using System.Collections.Generic;

namespace LormeMex.Parsers.Information
{
    /// <summary>
    /// 短信的一个附件（attachment / madrid_attachment 表的一行）及其在电脑上的文件
    /// </summary>
    public class AttachmentModel
    {
        /// <summary>
        /// 所属短信的行号
        /// </summary>
        public int MsgID { get; set; }

        public int RowID { get; set; }

        public string AttGUID { get; set; }

        public long CreateDate { get; set; }

        public long StartDate { get; set; }

        /// <summary>
        /// 设备上的文件路径（~/Library/SMS/Attachments/...）
        /// </summary>
        public string FileName { get; set; }

        public string UtiName { get; set; }

        public string MimeType { get; set; }

        public int TransferState { get; set; }

        public bool IsOutgoing { get; set; }

        /// <summary>
        /// 附件取自 iTunes 备份
        /// </summary>
        public bool IsFromBackup { get; set; }

        /// <summary>
        /// 文件或录音（非图片、视频）
        /// </summary>
        public bool IsFile { get; set; }

        public AttachmentType AttachmentType { get; set; }

        /// <summary>
        /// 附件的各个文件（原文件与预览图）
        /// </summary>
        public List<AttachDetailModel> AttachDetailList { get; set; }
    }
}
