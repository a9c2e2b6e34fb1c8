/*
 * Keeps per-application values in the registry and supplies a disk serial number used as an
 * encryption key. Every registry method builds a Register for regRoot plus the given subkey in the
 * current-user hive and forwards one call to it. Reads and value deletes check existence first, so
 * a missing value gives null or true without reaching the read or delete. GetHardDiskID reads the
 * first physical-media serial number through WMI and falls back to a fixed string when that fails.
 */
using BriviTec.Entity;
using BriviTec.KeygenKey;
using BriviTec.SysLog;
using BriviTec.Tool;
using System;
using System.Management;
using System.Security.Cryptography;
using Register = BriviTec.Tool.Register;

namespace BriviTec.RegisterInfo
{
    public class OperatingRegister
    {
        /// <summary>
        /// Built once, before the class is first used, from the calriVio enum name and the current
        /// SoftwareInfo AppName, so a subkey of "" addresses the application's own key.
        /// </summary>
        private static readonly string regRoot = "Software\\" + RegKeyEnum.calriVio.ToString() + "\\" +
                                SoftwareInfo.getInstence().ProgramBaseInfo.AppName.ToString() + "\\";

        /// <summary>
        /// Returns true when the value is absent, so deleting a missing value counts as success;
        /// false comes only from a failed delete.
        /// </summary>
        public static bool DeleteRegKey(string subkey, string key)
        {
            if (IsRegKeyExist(subkey, key))
            {
                if (!new Register(regRoot + subkey, RegDomain.CurrentUser).DeleteRegeditKey(key))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool DeleteRegSubkey(string subkey)
        {
            // Short-circuits: a subkey that does not exist returns false without attempting the
            // delete.
            return IsSubKeyExist(subkey) &&
                   new Register(regRoot + subkey, RegDomain.CurrentUser).DeleteSubKey(regRoot + subkey);
        }

        public static bool DeleteRegSubkeyEx(string subkey)
        {
            return IsSubKeyExist(subkey) &&
                   new Register(regRoot + subkey, RegDomain.CurrentUser).DeleteSubKeyEx(regRoot + subkey);
        }

        /// <summary>
        /// Get serial number of harddisk of this computer.
        /// </summary>
        /// <returns></returns>
        public static string GetHardDiskID()
        {
            try
            {
                ManagementObjectSearcher sr = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
                string HardDiskId = null;
                // Only the first media object is read. A null SerialNumber makes ToString throw,
                // and the catch turns that into the fallback.
                foreach (ManagementObject mo in sr.Get())
                {
                    HardDiskId = mo["SerialNumber"].ToString().Trim();
                    break;
                }
                // Serials shorter than eight characters are rejected; for example "AB12" (4
                // characters) yields the fallback string instead.
                if (String.IsNullOrEmpty(HardDiskId) || HardDiskId.Length < 8) return "CalrivioSumBio";
                return HardDiskId;
            }
            catch (Exception)
            {
                return "CalrivioSumBio";
            }

        }

        public static bool IsRegKeyExist(string subkey, string key)
        {
            return new Register(regRoot + subkey, RegDomain.CurrentUser).IsRegeditKeyExist(key);
        }

        /// <summary>
        /// Check reg key exist
        /// </summary>
        /// <param name="subkey"></param>
        /// <returns></returns>
        public static bool IsSubKeyExist(string subkey)
        {
            return new Register(regRoot + subkey, RegDomain.CurrentUser).IsSubKeyExist();
        }

        /// <summary>
        /// Read Reg Key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static object ReadReg(string subkey, string key)
        {
            object kValue = null;
            if (IsRegKeyExist(subkey, key))
            {
                // Only reached when the value exists, so the method returns null for a missing
                // value.
                kValue = new Register(regRoot + subkey, RegDomain.CurrentUser).ReadRegeditKey(key);
            }
            return kValue;
        }

        public static bool WriteReg(string subkey, string key, string value)
        {
            return new Register(regRoot + subkey, RegDomain.CurrentUser).WriteRegeditKey(key, value);
        }

    }
}
