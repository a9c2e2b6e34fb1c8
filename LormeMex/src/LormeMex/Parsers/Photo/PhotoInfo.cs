namespace LormeMex.Parsers.Photo
{
    /// <summary>
    /// 设备照片数据库中的一张照片 (ZGENERICASSET)
    /// </summary>
    public class PhotoInfo
    {
        /// <summary>
        /// Z_PK
        /// </summary>
        public int PhotoKeys { get; set; }

        public string PhotoUUID { get; set; }

        /// <summary>
        /// ZMODIFICATIONDATE，2001-01-01 起的秒数
        /// </summary>
        public decimal ModificationDate { get; set; }

        /// <summary>
        /// ZDATECREATED，2001-01-01 起的秒数
        /// </summary>
        public decimal ExposureDate { get; set; }

        /// <summary>
        /// 原始文件名 (ZORIGINALFILENAME)
        /// </summary>
        public string FileName { get; set; }
    }
}
