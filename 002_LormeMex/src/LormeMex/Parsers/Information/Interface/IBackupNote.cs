using System.Collections.Generic;
using LormeMex.Parsers.Information.Model;

namespace LormeMex.Parsers.Information.Interface
{
    /// <summary>
    /// 从备份的备忘录数据库读取备忘录
    /// </summary>
    public interface IBackupNote
    {
        List<Note> QueryNotes();

        string databasePath { get; set; }
    }
}
