using System.Collections.Generic;

namespace LormeMex.Parsers.Backup.Decryption
{
    /// <summary>
    /// 加密 iTunes 备份的解密：先以备份密码 VerifyPassword，再逐个 DecryptSingleFile
    /// </summary>
    public abstract class AbstractDecription
    {
        /// <summary>
        /// 备份目录（含 Manifest.plist）
        /// </summary>
        protected string backupFileDir;

        /// <summary>
        /// 备份目录中 Manifest.plist 的内容
        /// </summary>
        protected Dictionary<string, object> manifestDic;

        /// <summary>
        /// 验证通过的备份密码，未通过时为空
        /// </summary>
        protected string password;

        public abstract void DecryptSingleFile(MBFileRecord record, string sourePath, string targetPath);

        public abstract bool VerifyPassword(string password);

        protected bool CompareBytes(byte[] first, byte[] second)
        {
            if (first == null || second == null || first.Length != second.Length)
            {
                return false;
            }
            for (int i = 0; i < first.Length; i++)
            {
                if (first[i] != second[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
