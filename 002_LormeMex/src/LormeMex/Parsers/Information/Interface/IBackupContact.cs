using System.Collections.Generic;

namespace LormeMex.Parsers.Information.Interface
{
    /// <summary>
    /// 从备份的通讯录数据库读取联系人，头像取自 ImageDataPath
    /// </summary>
    public interface IBackupContact
    {
        List<ContactEntity> QueryContacts();

        string databasePath { get; set; }

        string ImageDataPath { get; set; }
    }
}
