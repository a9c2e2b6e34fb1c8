using System;
using System.Text;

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

        #region 照片
        private static readonly DateTime Base1904 = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 时间转为 1904-01-01 (UTC) 起的秒数，再加上设备与 UTC 的时差（秒，负的时差按 uint 回绕相加）
        /// </summary>
        public static uint GetTimeStampFromDate(DateTime date, uint timeZoneOffset)
        {
            return unchecked((uint)(date.ToUniversalTime() - Base1904).TotalSeconds + timeZoneOffset);
        }
        #endregion

        #region 导入
        /// <summary>
        /// 标签文本：空为 ""；UTF-8 的字节被当作 Latin-1 读出的文本（如 "Ã©"）还原为原文，去掉结尾的 \0
        /// </summary>
        public static string CheckEncode(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            bool wide = false;
            foreach (char c in text)
            {
                if (c > 0xFF)
                {
                    return text.TrimEnd('\0');
                }
                wide |= c >= 0x80;
            }
            if (wide)
            {
                try
                {
                    text = new UTF8Encoding(false, true).GetString(Encoding.GetEncoding(28591).GetBytes(text));
                }
                catch (DecoderFallbackException)
                {
                }
            }
            return text.TrimEnd('\0');
        }
        #endregion
    }
}
