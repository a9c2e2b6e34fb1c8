namespace LormeMex.Parsers.Photo
{
    /// <summary>
    /// iOS 4/5 照片数据库读出的一张照片
    /// </summary>
    public class Photo
    {
        /// <summary>
        /// 类型（0 照片，1 视频）
        /// </summary>
        public int Type { get; private set; }

        public int Orientation { get; private set; }

        public string Title { get; set; }

        /// <summary>
        /// 拍摄时间，2001-01-01 起的秒数
        /// </summary>
        public double CaptureTime { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int ThumbnailIndex { get; set; }

        /// <summary>
        /// 设备上的文件夹（相对媒体分区，如 DCIM/100APPLE）
        /// </summary>
        public string Directory { get; set; }

        public string Filename { get; set; }

        public double Duration { get; set; }

        public float RecordModDate { get; set; }

        public long FileSize { get; set; }

        /// <summary>
        /// 是否读自 iOS 5 起的 Core Data 数据库（Z 开头的表）
        /// </summary>
        public bool IsZDB { get; set; }

        public void setType(int type)
        {
            Type = type;
        }

        public void setOrientation(int orientation)
        {
            Orientation = orientation;
        }
    }
}
