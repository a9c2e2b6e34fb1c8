using System.Collections.Generic;
using LormeMex.Parsers.Information.Model;

namespace LormeMex.Parsers.Information.Interface
{
    /// <summary>
    /// 从备份的通话记录数据库读取通话，联系人姓名取自 contactDataPath 的通讯录
    /// </summary>
    public interface IBackupCallHistory
    {
        List<CallHistory> QueryCallHistory(string iosVersion);

        string contactDataPath { get; set; }

        string databasePath { get; set; }
    }
}
