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
    }
}
