namespace LormeMex.Entity
{
    /// <summary>
    /// 设备上的一个文件或文件夹
    /// </summary>
    public class FileInfoEntity
    {
        public string FilePath;
        public string FileName;
        /// <summary>
        /// 大小（字节）
        /// </summary>
        public long FileSize;
        /// <summary>
        /// 修改时间：1970 年起的纳秒数
        /// </summary>
        public string LastEditedTime;
        /// <summary>
        /// 文件的字节数
        /// </summary>
        public long bytecount;
    }
}
