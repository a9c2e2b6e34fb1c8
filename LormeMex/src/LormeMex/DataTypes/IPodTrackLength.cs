using System;

namespace LormeMex.DataTypes
{
    /// <summary>
    /// 媒体的时长（毫秒）
    /// </summary>
    public class IPodTrackLength
    {
        private readonly uint _milliSeconds;

        public IPodTrackLength(uint milliSeconds)
        {
            _milliSeconds = milliSeconds;
        }

        public uint MilliSeconds
        {
            get { return _milliSeconds; }
        }

        /// <summary>
        /// "m:ss"，满一小时为 "h:mm:ss"
        /// </summary>
        public override string ToString()
        {
            TimeSpan span = TimeSpan.FromMilliseconds(_milliSeconds);
            if (span.TotalHours >= 1)
            {
                return string.Format("{0}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds);
            }
            return string.Format("{0}:{1:00}", span.Minutes, span.Seconds);
        }
    }
}
