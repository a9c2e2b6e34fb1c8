using System.Collections.Generic;
using LormeMex.Parsers.Information.Model;

namespace LormeMex.Parsers.Information.Interface
{
    /// <summary>
    /// 读取设备或其 iTunes 备份中的语音留言（ReadType 0 设备，1 备份）
    /// </summary>
    public interface IVoiceMail
    {
        List<VoiceMail> GetVoicemail(int ReadType);

        string BackupDevicePath { get; set; }

        IPod devicePod { get; set; }
    }
}
