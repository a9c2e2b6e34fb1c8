using System;

namespace LormeMex.Parsers.PlayCounts
{
    /// <summary>
    /// 一个媒体的播放统计
    /// </summary>
    public class Entry
    {
        /// <summary>
        /// 媒体的 item_pid（十进制文本）
        /// </summary>
        public string PersistentID { get; set; }

        public DateTime DateLastPlayed { get; set; }

        public int PlayCount { get; set; }

        public int Rating { get; set; }
    }
}
