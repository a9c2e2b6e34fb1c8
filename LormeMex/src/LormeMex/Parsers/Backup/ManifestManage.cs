using System.Collections.Generic;
using GarbeVex;

namespace LormeMex.Parsers.Backup
{
    /// <summary>
    /// 设备的 iTunes 备份清单（Manifest.mbdb）中文件记录的查找
    /// </summary>
    public class ManifestManage
    {
        private readonly List<MBFileRecord> _records;

        public ManifestManage(IPod ipod, string backupDir, string manifestMbdbPath)
        {
            _records = mbdb.ReadMBDB(manifestMbdbPath);
        }

        /// <summary>
        /// 域为 domain、路径含 pathPart 的记录；清单读不出时为 null
        /// </summary>
        public List<MBFileRecord> GetBackupFiles(string pathPart, string domain)
        {
            if (_records == null)
            {
                return null;
            }
            return _records.FindAll(r => r.Domain == domain && r.Path != null && r.Path.Contains(pathPart));
        }

        /// <summary>
        /// 短信数据库 HomeDomain Library/SMS/sms.db 的记录；没有时为 key 为空的记录
        /// </summary>
        public MBFileRecord GetSMSDataBasePath()
        {
            return GetHomeFile("Library/SMS/sms.db");
        }

        /// <summary>
        /// 通讯录文件夹中数据库 dbFileName（如 AddressBook.sqlitedb）的记录；没有时为 key 为空的记录
        /// </summary>
        public MBFileRecord GetContactDataBaseFile(string dbFileName)
        {
            return GetHomeFile("Library/AddressBook/" + dbFileName);
        }

        private MBFileRecord GetHomeFile(string path)
        {
            MBFileRecord record = _records == null ? null : _records.Find(r => r.Domain == "HomeDomain" && r.Path == path);
            return record ?? new MBFileRecord();
        }
    }
}
