namespace LormeMex.Parsers.Recordings
{
    /// <summary>
    /// 设备上的一条录音
    /// </summary>
    public class RecordingEntry
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public long Pid { get; set; }
        public long Recorded { get; set; }
        public string Recordingkey { get; set; }
        public string Size { get; set; }
        public long Sizelength { get; set; }
        public string Time { get; set; }
        public long Timelength { get; set; }
        public long Z_PK { get; set; }
    }
}
