using System;

namespace LormeMex
{
    /// <summary>
    /// 设备数据库的时间换算
    /// </summary>
    public static class Helpers
    {
        private static readonly DateTime Base2001 = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 2001-01-01 (UTC) 起的秒数转为时间
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp2001(uint timeStamp)
        {
            return Base2001.AddSeconds(timeStamp);
        }
    }
}
