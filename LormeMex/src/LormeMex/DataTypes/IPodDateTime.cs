using System;

namespace LormeMex.DataTypes
{
    /// <summary>
    /// 设备媒体库中的时间：以 2001-01-01 (UTC) 起的秒数保存
    /// </summary>
    public class IPodDateTime
    {
        private static readonly DateTime Base2001 = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly DateTime _dateTime;

        public IPodDateTime(DateTime dateTime)
        {
            _dateTime = dateTime;
        }

        /// <summary>
        /// 由 2001-01-01 起的秒数得到时间
        /// </summary>
        public static IPodDateTime FromTimeStamp2001(double seconds)
        {
            return new IPodDateTime(Base2001.AddSeconds(seconds));
        }

        public DateTime DateTime
        {
            get { return _dateTime; }
        }

        /// <summary>
        /// 2001-01-01 (UTC) 起的秒数；更早的时间为 0
        /// </summary>
        public uint TimeStamp
        {
            get
            {
                double seconds = (_dateTime.ToUniversalTime() - Base2001).TotalSeconds;
                return seconds <= 0 ? 0 : (uint)Math.Min(seconds, uint.MaxValue);
            }
        }
    }
}
