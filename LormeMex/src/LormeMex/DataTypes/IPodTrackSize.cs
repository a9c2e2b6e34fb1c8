using System;

namespace LormeMex.DataTypes
{
    /// <summary>
    /// 媒体文件的大小
    /// </summary>
    public class IPodTrackSize
    {
        private readonly long _byteCount;

        public IPodTrackSize(long byteCount)
        {
            _byteCount = byteCount;
        }

        /// <summary>
        /// 数据库中的 32 位大小（超过 4G 的部分被截去）
        /// </summary>
        public uint ByteCount
        {
            get { return (uint)_byteCount; }
        }

        /// <summary>
        /// 完整的字节数
        /// </summary>
        public long NewByteCount
        {
            get { return _byteCount; }
        }

        /// <summary>
        /// 便于阅读的大小，如 "3.52 MB"
        /// </summary>
        public string ReviseSize
        {
            get
            {
                string[] units = { "B", "KB", "MB", "GB", "TB" };
                double size = _byteCount;
                int unit = 0;
                while (size >= 1024 && unit < units.Length - 1)
                {
                    size /= 1024;
                    unit++;
                }
                return unit == 0 ? _byteCount + " B" : size.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " " + units[unit];
            }
        }

        /// <summary>
        /// 以 MB 计的大小（两位小数）
        /// </summary>
        public double TrackSizeMB
        {
            get { return Math.Round(_byteCount / 1048576.0, 2); }
        }
    }
}
