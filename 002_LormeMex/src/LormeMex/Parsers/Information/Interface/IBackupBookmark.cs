using System.Collections.Generic;
using LormeMex.Parsers.Information.Model;

namespace LormeMex.Parsers.Information.Interface
{
    /// <summary>
    /// 从备份的 Safari 书签数据库读取书签
    /// </summary>
    public interface IBackupBookmark
    {
        List<Bookmark> QueryBookmarks();

        string databasePath { get; set; }
    }
}
