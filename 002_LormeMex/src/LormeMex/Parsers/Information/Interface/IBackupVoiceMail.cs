using System.Collections.Generic;
using LormeMex.Parsers.Information.Model;

namespace LormeMex.Parsers.Information.Interface
{
    /// <summary>
    /// 从备份的语音信箱数据库读取语音留言
    /// </summary>
    public interface IBackupVoiceMail
    {
        List<VoiceMail> QueryVoicemail();

        string databasePath { get; set; }
    }
}
