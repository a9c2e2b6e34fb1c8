namespace LormeMex.Parsers.Recordings
{
    /// <summary>
    /// 一条语音备忘录
    /// </summary>
    public class RecordingEntry
    {
        /// <summary>
        /// 录音的记录号 (Z_PK)，也用作删除时的编号
        /// </summary>
        public long Pid;
        public long Z_PK;
        /// <summary>
        /// 标题：自定义标签，没有时为文件名
        /// </summary>
        public string Name;
        /// <summary>
        /// 设备上的录音文件
        /// </summary>
        public string Path;
        public string Recordingkey;
        /// <summary>
        /// 录音时间，2001-01-01 起的秒数
        /// </summary>
        public long Recorded;
        /// <summary>
        /// 录音时间（本地时间文本）
        /// </summary>
        public string Time;
        /// <summary>
        /// 时长（毫秒）
        /// </summary>
        public long Timelength;
        /// <summary>
        /// 文件大小（字节数文本）
        /// </summary>
        public string Size;
        public long Sizelength;
    }
}
