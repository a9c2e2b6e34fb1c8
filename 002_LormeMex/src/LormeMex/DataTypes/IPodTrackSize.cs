using System;
using System.Globalization;

namespace LormeMex.DataTypes
{
    /// <summary>
    /// 文件大小：字节数、MB 数与显示文字
    /// </summary>
    public class IPodTrackSize
    {
        public IPodTrackSize(long byteCount)
        {
            NewByteCount = byteCount;
            TrackSizeMB = Math.Round(byteCount / 1048576.0, 2);
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = byteCount;
            int unit = 0;
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            ReviseSize = size.ToString(unit == 0 ? "0" : "0.00", CultureInfo.InvariantCulture) + " " + units[unit];
        }

        public long NewByteCount { get; private set; }

        /// <summary>
        /// 显示用的大小，如 "1.50 MB"
        /// </summary>
        public string ReviseSize { get; private set; }

        public double TrackSizeMB { get; private set; }
    }
}
