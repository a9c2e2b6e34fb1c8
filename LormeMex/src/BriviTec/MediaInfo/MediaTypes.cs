using System;

namespace BriviTec.MediaInfo
{
    /// <summary>
    /// 已打开文件的媒体种类：含视频流为 Video，只有音频流为 Audio，其余为 Unknown
    /// </summary>
    [Flags]
    public enum MediaTypes
    {
        Unknown = 0,
        Audio = 1,
        Video = 2
    }
}
