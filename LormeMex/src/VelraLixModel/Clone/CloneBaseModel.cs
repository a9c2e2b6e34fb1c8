using System.Collections.Generic;
using GarbeVex;

namespace VelraLixModel.Clone
{
    /// <summary>
    /// 克隆参数：源、目标备份目录与系统版本，以及选中的数据库
    /// </summary>
    public class CloneBaseModel
    {
        /// <summary>
        /// 源与目标设备都是 iPhone（才克隆通话记录）
        /// </summary>
        public bool IsBothIphone { get; set; }

        public List<BackupDataBaseEnum> SelectedBackupDBs { get; set; }

        public string SourceIOSVersion { get; set; }

        public string TargetIOSVersion { get; set; }

        public string SourceBackupPath { get; set; }

        public string TargetBackupPath { get; set; }
    }
}
