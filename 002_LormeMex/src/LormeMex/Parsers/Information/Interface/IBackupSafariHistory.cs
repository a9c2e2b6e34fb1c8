using System.Collections.Generic;
using LormeMex.Parsers.Information.Model;

namespace LormeMex.Parsers.Information.Interface
{
    /// <summary>
    /// 从备份读取 Safari 浏览记录（数据库或 History.plist）
    /// </summary>
    public interface IBackupSafariHistory
    {
        List<SafariHistory> QuerySafariHistory(bool fromDatabase);

        string databasePath { get; set; }
    }
}
