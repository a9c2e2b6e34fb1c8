/*
 * Tracks per-serial usage counters (import, export, delete, app import, app export) in one of
 * three stores: the registry through OperatingRegister, a binary plist file, or an ini file. Each
 * store keeps an encrypted SoftData list and one record per serial. The list decrypts to a date
 * followed by serial numbers, separated by "$$". Each record is keyed by the DES-encrypted serial
 * and holds every counter as an encrypted decimal string. The public getters check whether a
 * serial is listed, then either read its record or create one with zero counts, and cache the
 * entity in a static pool; the Write*ByKey methods add a count to the current value and store the
 * sum. All state is static, and callers set CustomDESEncode.Key to the hard disk ID before any
 * encryption, so stored values only decrypt on the same disk.
 */
using BriviTec.Plist;
using BriviTec.Tool;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BriviTec.RegisterInfo
{
    /// <summary>
    /// Singleton reached through getInstence. Every field is static, so all callers share the
    /// cache, the file path and the loaded plist section.
    /// </summary>
    public class DeviceRegInfo
    {
        /// <summary>
        /// Created on the first getInstence call and reused afterwards.
        /// </summary>
        private static DeviceRegInfo _instence = null;
        /// <summary>
        /// Cache from the plain serial number to its DeviceRegEntity, filled by all three getters.
        /// The registry, plist and ini getters share this one pool, so an entity cached by one
        /// store's getter is returned by another store's getter for the same key.
        /// </summary>
        private static Dictionary<string, Object> DeviceRegPool = new Dictionary<string, Object>();

        /// <summary>
        /// Fetched once when the type initializes. Supplies IsNeedRegister, the plist and ini
        /// paths, the AppName section name and the default counter values.
        /// </summary>
        private static SoftwareInfo software = SoftwareInfo.getInstence();

        /// <summary>
        /// Path of the plist or ini file. GetDeviceRegDBInfoByKey overwrites it with the plist path
        /// on every call, while the ini methods fill it only when it is empty, so after a plist
        /// call the ini methods keep using the plist path.
        /// </summary>
        private static string RegFilePath = "";

        /// <summary>
        /// Whole parsed plist tree from the last ReGetDBDeviceInfo. Saves always serialize this
        /// root, and edits made through SoftwareRegPool reach the file because that section is a
        /// dictionary inside this tree.
        /// </summary>
        private static Dictionary<string, Object> rootDic = null;
        /// <summary>
        /// This application's section of the plist: rootDic, then the calriVio entry, then the
        /// AppName entry. It holds RegDateTime, the encrypted SoftData and one dictionary per
        /// encrypted serial. It is replaced only by a successful reload, so a failed reload leaves
        /// the previously loaded section in place.
        /// </summary>
        private static Dictionary<string, Object> SoftwareRegPool = new Dictionary<string, Object>();

        private DeviceRegInfo()
        {
        }

        /// <summary>
        /// Plist listing check. It reloads the file, requires a non-empty RegDateTime and a
        /// non-empty decrypted SoftData, requires the first "$$" token to equal RegDateTime, and
        /// then looks for the trimmed key among the trimmed tokens. Example: RegDateTime "T" and
        /// SoftData "T$$A1$$B2" give true for key " B2" and false for "C3"; SoftData "U$$B2" gives
        /// false because its first token is not "T".
        /// </summary>
        private bool CheckDBDeviceExsit(String key)
        {
            bool flag = true;
            // The key must be set before the DesDecrypt of SoftData below, or the stored list
            // would not decrypt to readable text.
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();

            // False when RegFilePath is empty, the file is missing, or the tree lacks the
            // calriVio/AppName section.
            flag = ReGetDBDeviceInfo(key);
            if (!flag)
            {
                return flag;
            }

            if (SoftwareRegPool != null && SoftwareRegPool.Count > 0)
            {
                string RegDateTime = "";
                string SoftDataInfo = "";

                if (SoftwareRegPool.ContainsKey(RegKeyEnum.RegDateTime.ToString()))
                {
                    RegDateTime = (string)SoftwareRegPool[RegKeyEnum.RegDateTime.ToString()];
                }
                if (SoftwareRegPool.ContainsKey(RegKeyEnum.SoftData.ToString()))
                {
                    // SoftData is stored encrypted; RegDateTime is read in clear text.
                    SoftDataInfo = CustomDESEncode.DesDecrypt((string)SoftwareRegPool[RegKeyEnum.SoftData.ToString()]);
                }

                // Both values are checked before returning, so a missing date and a missing list
                // give the same false result.
                if (string.IsNullOrEmpty(RegDateTime))
                {
                    flag = false;
                }
                if (string.IsNullOrEmpty(SoftDataInfo))
                {
                    flag = false;
                }

                if (!flag)
                {
                    return flag;
                }

                // RemoveEmptyEntries drops blanks, so "T$$$$A1" splits into ["T", "A1"] rather
                // than three tokens.
                string[] strs = SoftDataInfo.Split(new string[] { "$$" }, StringSplitOptions.RemoveEmptyEntries);
                if (strs.Count() > 0)
                {
                    if (RegDateTime == strs[0])
                    {
                        // The search also covers the first token, the date itself, which passed
                        // the equality check just above.
                        return strs.Where((string d) => d.Trim() == key.Trim()).ToList().Count > 0;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads one counter for a serial from the plist. It returns -1 when the serial is not
        /// listed, the section or record is missing, the counter is absent, or decrypting or
        /// parsing fails. Because -1 is the error value, a stored -1 cannot be told apart from a
        /// failure.
        /// </summary>
        public int CheckDBUsedTime(string serialnumber, RegKeyEnum regkey)
        {
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            // Records in the section are keyed by the encrypted serial. The key was set on the
            // line above so that this lookup string matches the one used when the record was
            // written.
            string sn = CustomDESEncode.DesEncrypt(serialnumber);


            // This check reloads the plist, so the lookups below see the file's current contents
            // rather than an older copy.
            if (CheckDBDeviceExsit(serialnumber))
            {
                if (SoftwareRegPool != null && SoftwareRegPool.Count > 0)
                {
                    Dictionary<string, object> dic = null;

                    //先判断该序列号(注册名)是否存在
                    if (SoftwareRegPool.ContainsKey(sn))
                    {
                        dic = (Dictionary<string, object>)SoftwareRegPool[sn];
                    }
                    else
                    {
                        return -1;
                    }

                    if (dic != null && dic.Count > 0)
                    {
                        if (dic.ContainsKey(regkey.ToString()))
                        {
                            string str = (string)dic[regkey.ToString()];

                            try
                            {
                                // Convert.ToInt32 throws FormatException on non-numeric text and
                                // OverflowException beyond the int range; both fall into the catch
                                // and give -1.
                                return Convert.ToInt32(CustomDESEncode.DesDecrypt(str));
                            }
                            catch (Exception ex)
                            {
                                return -1;
                            }
                        }
                        else
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Registry listing check. RegDateTime and SoftData are read from the root, the empty
        /// subkey name, of OperatingRegister's storage. The same token rule applies as in the plist
        /// version: the first token must equal RegDateTime and the key must appear among the
        /// trimmed tokens.
        /// </summary>
        private bool CheckDeviceExsit(String key)
        {
            bool flag = true;
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();

            // ReadReg is called twice, once for the null test and once for the value. A missing
            // value becomes "" and the method returns false.
            string RegDateTime = OperatingRegister.ReadReg("", RegKeyEnum.RegDateTime.ToString()) != null ? OperatingRegister.ReadReg("", RegKeyEnum.RegDateTime.ToString()).ToString() : "";
            // Only a non-null SoftData is decrypted; a null read skips DesDecrypt and yields "".
            string SoftDataInfo = OperatingRegister.ReadReg("", RegKeyEnum.SoftData.ToString()) != null ? CustomDESEncode.DesDecrypt(OperatingRegister.ReadReg("", RegKeyEnum.SoftData.ToString()).ToString()) : "";

            if (string.IsNullOrEmpty(RegDateTime))
            {
                flag = false;
            }
            if (string.IsNullOrEmpty(SoftDataInfo))
            {
                flag = false;
            }

            if (!flag)
            {
                return flag;
            }

            string[] strs = SoftDataInfo.Split(new string[] { "$$" }, StringSplitOptions.RemoveEmptyEntries);
            if (strs.Count() > 0)
            {
                if (RegDateTime == strs[0])
                {
                    return strs.Where((string d) => d.Trim() == key.Trim()).ToList().Count > 0;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Ini listing check. The list sits in a section named after AppName. It first requires
        /// that section's AppName entry to equal the program's AppName; on a mismatch it deletes
        /// the whole ini file and returns false. Unlike the other two stores, it does not compare
        /// the first token with RegDateTime, so any token can match the key.
        /// </summary>
        private bool CheckIniDeviceExsit(string key)
        {
            bool flag = true;
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();

            // The section for the shared data is named by the plain AppName. Per-serial records
            // use sections named by the encrypted serial.
            string pKey = software.ProgramBaseInfo.AppName.ToString();

            string AppName = CommonTools.GetIniValue(RegFilePath, pKey, RegKeyEnum.AppName.ToString());

            if (AppName.Equals(software.ProgramBaseInfo.AppName.ToString()))
            {
                // Values are trimmed before use, so stray whitespace in the file does not make the
                // emptiness checks below fail.
                string RegDateTime = CommonTools.GetIniValue(RegFilePath, pKey, RegKeyEnum.RegDateTime.ToString()).Trim();
                string sDataInfoStr = CommonTools.GetIniValue(RegFilePath, pKey, RegKeyEnum.SoftData.ToString()).Trim();
                string SoftDataInfo = "";
                try
                {
                    SoftDataInfo = CustomDESEncode.DesDecrypt(sDataInfoStr);
                }
                catch
                {
                    if (!String.IsNullOrEmpty(sDataInfoStr) && String.IsNullOrEmpty(SoftDataInfo))
                    {
                        return true;
                    }
                }

                if (string.IsNullOrEmpty(RegDateTime))
                {
                    flag = false;
                }
                if (string.IsNullOrEmpty(SoftDataInfo))
                {
                    flag = false;
                }

                if (!flag)
                {
                    return flag;
                }

                // Same "$$" splitting as the registry and plist versions, with empty tokens
                // removed.
                string[] strs = SoftDataInfo.Split(new string[] { "$$" }, StringSplitOptions.RemoveEmptyEntries);
                if (strs.Count() > 0)
                {
                    return strs.Where((string d) => d.Trim() == key.Trim()).ToList().Count > 0;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                flag = false;

                //删除ini文件
                try
                {
                    // Any exception from the delete is ignored; the method returns false either
                    // way.
                    File.Delete(RegFilePath);
                }
                catch (Exception ex)
                {
                }

                return flag;
            }
        }

        /// <summary>
        /// Reads one counter from the ini file. It returns -1 when the file is missing, the serial
        /// is not listed, the value is empty, or decrypting or parsing fails.
        /// </summary>
        public int CheckIniUsedTime(string serialnumber, RegKeyEnum regkey)
        {
            // RegFilePath is filled only when empty, so a path set earlier by the plist getter is
            // kept.
            if (string.IsNullOrEmpty(RegFilePath))
            {
                RegFilePath = software.GetRegIniFilePath();
            }

            if (File.Exists(RegFilePath))
            {
                CustomDESEncode.Key = OperatingRegister.GetHardDiskID();

                // The encrypted serial names the ini section that holds this serial's counters.
                string sn = CustomDESEncode.DesEncrypt(serialnumber);

                // This check can delete the ini file when its AppName entry differs from the
                // program's.
                if (CheckIniDeviceExsit(serialnumber))
                {
                    string valueStr = CommonTools.GetIniValue(RegFilePath, sn, regkey.ToString());
                    if (string.IsNullOrEmpty(valueStr))
                    {
                        return -1;
                    }
                    try
                    {
                        return Convert.ToInt32(CustomDESEncode.DesDecrypt(valueStr));
                    }
                    catch
                    {
                        return -1;
                    }
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Reads one counter from the registry subkey named by the encrypted serial. It returns -1
        /// when the serial is not listed in SoftData or when the value cannot be decrypted and
        /// parsed as an int.
        /// </summary>
        public int CheckUsedTime(string serialnumber, RegKeyEnum regkey)
        {
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            string sn = CustomDESEncode.DesEncrypt(serialnumber);

            if (CheckDeviceExsit(serialnumber))
            {
                // A missing value is replaced by the literal "-1" before decryption. The catch
                // below returns -1 when decrypting or parsing that text fails.
                string type = OperatingRegister.ReadReg(sn, regkey.ToString()) != null ? (string)OperatingRegister.ReadReg(sn, regkey.ToString()) : "-1";

                try
                {
                    return Convert.ToInt32(CustomDESEncode.DesDecrypt(type));
                }
                catch (Exception ex)
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Drops only the cached entity, so the next getter call reads the store again. Stored data
        /// is not touched.
        /// </summary>
        public void DestoryDeviceRegInfoByKey(String key)
        {
            if (DeviceRegPool.ContainsKey(key))
            {
                DeviceRegPool.Remove(key);
            }
        }

        /// <summary>
        /// Plist getter. It returns null when registration is not required, or when a new serial's
        /// record cannot be saved. For a cached serial with updatedata set, it re-reads the five
        /// counters from the file into the cached entity and keeps its SerialNumber. For an
        /// uncached serial, it reads and caches the record if the serial is listed; otherwise it
        /// creates a zero record, saves it, and caches it only when the save succeeds.
        /// </summary>
        public DeviceRegEntity GetDeviceRegDBInfoByKey(String key, bool updatedata)
        {
            if (software.IsNeedRegister)
            {
                // Set on every call, because ReGetDBDeviceInfo and the plist save both depend on
                // this path.
                RegFilePath = software.GetRegPlistFilePath();
                #region 获取登记信息
                if (DeviceRegPool.ContainsKey(key))
                {
                    if (updatedata)
                    {
                        CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
                        DeviceRegEntity dre = null;
                        dre = new DeviceRegEntity();
                        // ReadDBDeviceRegBaseInfo reloads the plist itself, so the counters copied
                        // below reflect the file as it is now.
                        ReadDBDeviceRegBaseInfo(key, ref dre);
                        ((DeviceRegEntity)DeviceRegPool[key]).ImportNum = dre.ImportNum;
                        ((DeviceRegEntity)DeviceRegPool[key]).ExportNum = dre.ExportNum;
                        ((DeviceRegEntity)DeviceRegPool[key]).DeleteNum = dre.DeleteNum;
                        ((DeviceRegEntity)DeviceRegPool[key]).ImportAppNum = dre.ImportAppNum;
                        ((DeviceRegEntity)DeviceRegPool[key]).ExportAppNum = dre.ExportAppNum;
                    }

                    // The same object stays in the pool, so earlier callers holding it also see
                    // the refreshed counters.
                    return (DeviceRegEntity)DeviceRegPool[key];
                }
                else
                {
                    CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
                    DeviceRegEntity dre = null;

                    if (CheckDBDeviceExsit(key))
                    {
                        dre = new DeviceRegEntity();
                        ReadDBDeviceRegBaseInfo(key, ref dre);

                        // dre was just created and cannot be null. The ContainsKey guard avoids
                        // the ArgumentException that Dictionary.Add throws on a duplicate key.
                        if ((dre != null) && (!DeviceRegPool.ContainsKey(key)))
                        {
                            DeviceRegPool.Add(key, dre);
                        }
                        return dre;
                    }
                    else
                    {
                        dre = new DeviceRegEntity();
                        dre.SerialNumber = key;
                        dre.ImportNum = 0;
                        dre.ExportNum = 0;
                        dre.DeleteNum = 0;
                        dre.ImportAppNum = 0;
                        dre.ExportAppNum = 0;

                        // WriteDBDeviceRegBaseInfo appends the serial to SoftData, adds its record
                        // and saves the file. A false result leaves the pool unchanged and the
                        // method returns null.
                        if (WriteDBDeviceRegBaseInfo(ref dre))
                        {
                            DeviceRegPool.Add(key, dre);
                            return dre;
                        }
                        return null;
                    }
                }
                #endregion
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Registry getter with the same shape as the plist getter. The refresh with updatedata
        /// copies four counters (ImportNum, ExportNum, ImportAppNum, ExportAppNum), and for a new
        /// serial the zero entity is returned even when the registry writes fail. Only a successful
        /// write puts the entity in the pool.
        /// </summary>
        public DeviceRegEntity GetDeviceRegInfoByKey(String key, bool updatedata)
        {
            if (software.IsNeedRegister)
            {
                #region 获取登记信息
                if (DeviceRegPool.ContainsKey(key))
                {
                    if (updatedata)
                    {
                        CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
                        DeviceRegEntity dre = null;
                        dre = new DeviceRegEntity();
                        // ReadDeviceRegBaseInfo does not check the SoftData list. It reads
                        // whatever values sit under the encrypted-serial subkey.
                        ReadDeviceRegBaseInfo(key, ref dre);
                        ((DeviceRegEntity)DeviceRegPool[key]).ImportNum = dre.ImportNum;
                        ((DeviceRegEntity)DeviceRegPool[key]).ExportNum = dre.ExportNum;
                        ((DeviceRegEntity)DeviceRegPool[key]).ImportAppNum = dre.ImportAppNum;
                        ((DeviceRegEntity)DeviceRegPool[key]).ExportAppNum = dre.ExportAppNum;
                    }

                    return (DeviceRegEntity)DeviceRegPool[key];
                }
                else
                {
                    CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
                    DeviceRegEntity dre = null;

                    // Only a listed serial is read from the registry; an unlisted one gets a fresh
                    // zero record below.
                    if (CheckDeviceExsit(key))
                    {
                        dre = new DeviceRegEntity();
                        ReadDeviceRegBaseInfo(key, ref dre);

                        if ((dre != null) && (!DeviceRegPool.ContainsKey(key)))
                        {
                            DeviceRegPool.Add(key, dre);
                        }
                        return dre;
                    }
                    else
                    {
                        dre = new DeviceRegEntity();
                        dre.SerialNumber = key;
                        dre.ImportNum = 0;
                        dre.ExportNum = 0;
                        dre.ImportAppNum = 0;
                        dre.ExportAppNum = 0;

                        // On failure nothing is cached, so the next call tries to create the
                        // record again.
                        if (WriteDeviceRegBaseInfo(ref dre))
                        {
                            DeviceRegPool.Add(key, dre);
                        }
                        return dre;
                    }
                }
                #endregion
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Ini getter. It returns null when registration is not required, or when a new serial's
        /// record cannot be written because the ini file does not exist. A listed serial is read
        /// and cached; an unlisted one gets a zero entity that is cached only after
        /// WriteIniDeviceRegBaseInfo succeeds.
        /// </summary>
        public DeviceRegEntity GetDeviceRegIniInfoByKey(String key, bool updatedata)
        {
            if (software.IsNeedRegister)
            {
                // Filled only when empty, unlike the plist getter, which always sets the path.
                if (string.IsNullOrEmpty(RegFilePath))
                {
                    RegFilePath = software.GetRegIniFilePath();
                }


                #region 获取登记信息 从ini文件读取
                if (DeviceRegPool.ContainsKey(key))
                {
                    if (updatedata)
                    {
                        CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
                        DeviceRegEntity dre = null;
                        dre = new DeviceRegEntity();
                        ReadIniDeviceRegBaseInfo(key, ref dre);
                    }

                    return (DeviceRegEntity)DeviceRegPool[key];
                }
                else
                {
                    CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
                    DeviceRegEntity dre = null;

                    // This check may delete the ini file on an AppName mismatch, and then
                    // WriteIniDeviceRegBaseInfo below finds no file and the method returns null.
                    if (CheckIniDeviceExsit(key))
                    {
                        dre = new DeviceRegEntity();
                        ReadIniDeviceRegBaseInfo(key, ref dre);

                        if ((dre != null) && (!DeviceRegPool.ContainsKey(key)))
                        {
                            DeviceRegPool.Add(key, dre);
                        }
                        return dre;
                    }
                    else
                    {
                        dre = new DeviceRegEntity();
                        dre.SerialNumber = key;
                        dre.ImportNum = 0;
                        dre.ExportNum = 0;
                        dre.DeleteNum = 0;
                        dre.ImportAppNum = 0;
                        dre.ExportAppNum = 0;

                        // WriteIniDeviceRegBaseInfo succeeds only when the file at RegFilePath
                        // exists.
                        if (WriteIniDeviceRegBaseInfo(ref dre))
                        {
                            DeviceRegPool.Add(key, dre);
                            return dre;
                        }
                        return null;
                    }
                }
                #endregion
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Creates the single instance on the first call and returns that same instance afterwards.
        /// </summary>
        public static DeviceRegInfo getInstence()
        {
            if (_instence == null)
            {
                _instence = new DeviceRegInfo();
            }
            return _instence;
        }

        /// <summary>
        /// True when the plist getter yields an entity. For a new serial this call also creates and
        /// saves the record.
        /// </summary>
        public bool IsRegDBWritable(String key)
        {
            return GetDeviceRegDBInfoByKey(key, false) != null;
        }

        /// <summary>
        /// GetDeviceRegInfoByKey returns an entity for a new serial even when its registry writes
        /// fail, so this is false only when registration is not required.
        /// </summary>
        public bool IsRegeditWritable(String key)
        {
            return GetDeviceRegInfoByKey(key, false) != null;
        }

        /// <summary>
        /// True when the ini getter yields an entity. It is false when registration is not
        /// required, or when a new serial cannot be written because the ini file is missing.
        /// </summary>
        public bool IsRegeIniWritable(String key)
        {
            return GetDeviceRegIniInfoByKey(key, false) != null;
        }

        /// <summary>
        /// Fills an entity from the serial's plist record. Each counter is decrypted and parsed,
        /// and becomes -1 when absent or unreadable. If the reload fails or no record exists under
        /// the encrypted serial, the fallback block sets SerialNumber to the key and the listed
        /// counters to -1. Callers set CustomDESEncode.Key before calling.
        /// </summary>
        private void ReadDBDeviceRegBaseInfo(string key, ref DeviceRegEntity deviceEntity)
        {
            bool IsSucceed = false;
            // Record lookup key, using the cipher key the caller has set.
            String sDeviceKey = CustomDESEncode.DesEncrypt(key);
            // Reloading here replaces SoftwareRegPool and rootDic, so later writes save this fresh
            // tree.
            if (ReGetDBDeviceInfo(key))
            {
                if (SoftwareRegPool != null && SoftwareRegPool.Count > 0)
                {
                    if (SoftwareRegPool != null && SoftwareRegPool.Count > 0)
                    {
                        Dictionary<string, object> dic = null;

                        if (SoftwareRegPool.ContainsKey(sDeviceKey))
                        {
                            dic = (Dictionary<string, object>)SoftwareRegPool[sDeviceKey];


                            if (dic.ContainsKey(RegKeyEnum.SerialNumber.ToString()))
                            {
                                // The serial is stored in clear text inside its record (see the
                                // write at 952); only the counters are encrypted.
                                deviceEntity.SerialNumber = (string)dic[RegKeyEnum.SerialNumber.ToString()];
                            }
                            else
                            {
                                deviceEntity.SerialNumber = "";
                            }
                            if (dic.ContainsKey(RegKeyEnum.ImportNum.ToString()))
                            {
                                string str = (string)dic[RegKeyEnum.ImportNum.ToString()];

                                try
                                {
                                    // Example: a stored value that decrypts to "7" gives 7, while
                                    // text that is not a number lands in the catch and gives -1.
                                    deviceEntity.ImportNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(str));
                                }
                                catch (Exception ex)
                                {
                                    deviceEntity.ImportNum = -1;
                                }
                            }
                            else
                            {
                                deviceEntity.ImportNum = -1;
                            }
                            if (dic.ContainsKey(RegKeyEnum.ExportNum.ToString()))
                            {
                                string str = (string)dic[RegKeyEnum.ExportNum.ToString()];

                                try
                                {
                                    deviceEntity.ExportNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(str));
                                }
                                catch (Exception ex)
                                {
                                    deviceEntity.ExportNum = -1;
                                }
                            }
                            else
                            {
                                deviceEntity.ExportNum = -1;
                            }
                            if (dic.ContainsKey(RegKeyEnum.DeleteNum.ToString()))
                            {
                                string str = (string)dic[RegKeyEnum.DeleteNum.ToString()];

                                try
                                {
                                    deviceEntity.DeleteNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(str));
                                }
                                catch (Exception ex)
                                {
                                    deviceEntity.DeleteNum = -1;
                                }
                            }
                            else
                            {
                                deviceEntity.DeleteNum = -1;
                            }
                            if (dic.ContainsKey(RegKeyEnum.ImportAppNum.ToString()))
                            {
                                string str = (string)dic[RegKeyEnum.ImportAppNum.ToString()];

                                try
                                {
                                    deviceEntity.ImportAppNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(str));
                                }
                                catch (Exception ex)
                                {
                                    deviceEntity.ImportAppNum = -1;
                                }
                            }
                            else
                            {
                                deviceEntity.ImportAppNum = -1;
                            }
                            if (dic.ContainsKey(RegKeyEnum.ExportAppNum.ToString()))
                            {
                                string str = (string)dic[RegKeyEnum.ExportAppNum.ToString()];

                                try
                                {
                                    deviceEntity.ExportAppNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(str));
                                }
                                catch (Exception ex)
                                {
                                    deviceEntity.ExportAppNum = -1;
                                }
                            }
                            else
                            {
                                deviceEntity.ExportAppNum = -1;
                            }

                            // Set only when the record was found; any earlier exit leaves it false
                            // and triggers the fallback below.
                            IsSucceed = true;
                        }
                    }
                }
            }

            // Reached when the reload failed, the section was empty, or no record exists for this
            // serial.
            if (!IsSucceed)
            {
                deviceEntity.SerialNumber = key;
                deviceEntity.ImportNum = -1;
                deviceEntity.ExportNum = -1;
                deviceEntity.ImportAppNum = -1;
                deviceEntity.ExportAppNum = -1;
            }
        }

        /// <summary>
        /// Fills an entity from the registry subkey named by the encrypted serial. Each value is
        /// first tested with IsRegKeyExist, then read, trimmed, decrypted and parsed. A counter
        /// that is absent or fails becomes -1, and an absent SerialNumber becomes "".
        /// </summary>
        private void ReadDeviceRegBaseInfo(String key, ref DeviceRegEntity deviceEntity)
        {
            String sDeviceKey = CustomDESEncode.DesEncrypt(key);

            if (OperatingRegister.IsRegKeyExist(sDeviceKey, RegKeyEnum.SerialNumber.ToString()))
            {
                // SerialNumber is stored unencrypted, so it is copied without DesDecrypt.
                deviceEntity.SerialNumber = OperatingRegister.ReadReg(sDeviceKey, RegKeyEnum.SerialNumber.ToString()) != null ? OperatingRegister.ReadReg(sDeviceKey, RegKeyEnum.SerialNumber.ToString()).ToString() : "";
            }
            else
            {
                deviceEntity.SerialNumber = "";
            }

            if (OperatingRegister.IsRegKeyExist(sDeviceKey, RegKeyEnum.ImportNum.ToString()))
            {
                // Trimming happens before decryption, so whitespace around the stored cipher text
                // does not break decoding.
                string valueImport = OperatingRegister.ReadReg(sDeviceKey, RegKeyEnum.ImportNum.ToString()) != null ? OperatingRegister.ReadReg(sDeviceKey, RegKeyEnum.ImportNum.ToString()).ToString().Trim() : "";

                try
                {
                    // An empty string from a null read goes to DesDecrypt; any exception from
                    // decrypting or parsing gives -1.
                    deviceEntity.ImportNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(valueImport));
                }
                catch
                {
                    deviceEntity.ImportNum = -1;
                }
            }
            else
            {
                deviceEntity.ImportNum = -1;
            }

            if (OperatingRegister.IsRegKeyExist(sDeviceKey, RegKeyEnum.ExportNum.ToString()))
            {
                string valueExport = OperatingRegister.ReadReg(sDeviceKey, RegKeyEnum.ExportNum.ToString()) != null ? OperatingRegister.ReadReg(sDeviceKey, RegKeyEnum.ExportNum.ToString()).ToString().Trim() : "";

                try
                {
                    deviceEntity.ExportNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(valueExport));
                }
                catch
                {
                    deviceEntity.ExportNum = -1;
                }
            }
            else
            {
                deviceEntity.ExportNum = -1;
            }

            if (OperatingRegister.IsRegKeyExist(sDeviceKey, RegKeyEnum.DeleteNum.ToString()))
            {
                string valueDelete = OperatingRegister.ReadReg(sDeviceKey, RegKeyEnum.DeleteNum.ToString()) != null ? OperatingRegister.ReadReg(sDeviceKey, RegKeyEnum.DeleteNum.ToString()).ToString().Trim() : "";

                try
                {
                    deviceEntity.DeleteNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(valueDelete));
                }
                catch
                {
                    deviceEntity.DeleteNum = -1;
                }
            }
            else
            {
                deviceEntity.DeleteNum = -1;
            }

            if (OperatingRegister.IsRegKeyExist(sDeviceKey, RegKeyEnum.ImportAppNum.ToString()))
            {
                string valueImportApp = OperatingRegister.ReadReg(sDeviceKey, RegKeyEnum.ImportAppNum.ToString()) != null ? OperatingRegister.ReadReg(sDeviceKey, RegKeyEnum.ImportAppNum.ToString()).ToString().Trim() : "";

                try
                {
                    deviceEntity.ImportAppNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(valueImportApp));
                }
                catch
                {
                    deviceEntity.ImportAppNum = -1;
                }
            }
            else
            {
                deviceEntity.ImportAppNum = -1;
            }

            if (OperatingRegister.IsRegKeyExist(sDeviceKey, RegKeyEnum.ExportAppNum.ToString()))
            {
                string valueExportApp = OperatingRegister.ReadReg(sDeviceKey, RegKeyEnum.ExportAppNum.ToString()) != null ? OperatingRegister.ReadReg(sDeviceKey, RegKeyEnum.ExportAppNum.ToString()).ToString().Trim() : "";

                try
                {
                    deviceEntity.ExportAppNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(valueExportApp));
                }
                catch
                {
                    deviceEntity.ExportAppNum = -1;
                }
            }
            else
            {
                deviceEntity.ExportAppNum = -1;
            }
        }

        /// <summary>
        /// Fills an entity from the ini section named by the encrypted serial. Unlike the registry
        /// and plist readers, an empty or unreadable counter falls back to the matching
        /// ProgramBaseInfo default instead of -1, and an empty SerialNumber falls back to the key.
        /// If the serial is not listed, every field gets the key or the defaults.
        /// </summary>
        private void ReadIniDeviceRegBaseInfo(string key, ref DeviceRegEntity deviceEntity)
        {
            string sDeviceKey = "";
            sDeviceKey = CustomDESEncode.DesEncrypt(key);

            string ValueStr = "";
            // The listing check can delete the ini file on an AppName mismatch, which leads to the
            // default values in the else branch.
            if (CheckIniDeviceExsit(key))
            {
                //序列号
                deviceEntity.SerialNumber = CommonTools.GetIniValue(RegFilePath, sDeviceKey, RegKeyEnum.SerialNumber.ToString()).Trim();
                if (string.IsNullOrEmpty(deviceEntity.SerialNumber))
                {
                    deviceEntity.SerialNumber = key;
                }

                //总的导入次数
                ValueStr = CommonTools.GetIniValue(RegFilePath, sDeviceKey, RegKeyEnum.ImportNum.ToString());
                if (!string.IsNullOrEmpty(ValueStr))
                {
                    try
                    {
                        deviceEntity.ImportNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(ValueStr));
                    }
                    catch
                    {
                        // Example: if the stored text fails to decrypt or parse, ImportNum takes
                        // ProgramBaseInfo.ImportNum, whatever that default is set to.
                        deviceEntity.ImportNum = software.ProgramBaseInfo.ImportNum;
                    }

                }
                else
                {
                    deviceEntity.ImportNum = software.ProgramBaseInfo.ImportNum;
                }

                //总的导出次数
                ValueStr = CommonTools.GetIniValue(RegFilePath, sDeviceKey, RegKeyEnum.ExportNum.ToString());
                if (!string.IsNullOrEmpty(ValueStr))
                {
                    try
                    {
                        deviceEntity.ExportNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(ValueStr));
                    }
                    catch
                    {
                        deviceEntity.ExportNum = software.ProgramBaseInfo.ExportNum;
                    }
                }
                else
                {
                    deviceEntity.ExportNum = software.ProgramBaseInfo.ExportNum;
                }

                //总的删除次数
                ValueStr = CommonTools.GetIniValue(RegFilePath, sDeviceKey, RegKeyEnum.DeleteNum.ToString());
                if (!string.IsNullOrEmpty(ValueStr))
                {
                    try
                    {
                        deviceEntity.DeleteNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(ValueStr));
                    }
                    catch
                    {
                        deviceEntity.DeleteNum = software.ProgramBaseInfo.DeleteNum;
                    }
                }
                else
                {
                    deviceEntity.DeleteNum = software.ProgramBaseInfo.DeleteNum;
                }

                //APP导入次数
                ValueStr = CommonTools.GetIniValue(RegFilePath, sDeviceKey, RegKeyEnum.ImportAppNum.ToString());
                if (!string.IsNullOrEmpty(ValueStr))
                {
                    try
                    {
                        deviceEntity.ImportAppNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(ValueStr));
                    }
                    catch
                    {
                        deviceEntity.ImportAppNum = software.ProgramBaseInfo.ImportAppNum;
                    }
                }
                else
                {
                    deviceEntity.ImportAppNum = software.ProgramBaseInfo.ImportAppNum;
                }

                //APP导出次数
                ValueStr = CommonTools.GetIniValue(RegFilePath, sDeviceKey, RegKeyEnum.ExportAppNum.ToString());
                if (!string.IsNullOrEmpty(ValueStr))
                {
                    try
                    {
                        deviceEntity.ExportAppNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(ValueStr));
                    }
                    catch
                    {
                        deviceEntity.ExportAppNum = software.ProgramBaseInfo.ExportAppNum;
                    }
                }
                else
                {
                    deviceEntity.ExportAppNum = software.ProgramBaseInfo.ExportAppNum;
                }
            }
            else
            {
                // The same defaults apply when the serial is not listed in the AppName section.
                deviceEntity.SerialNumber = key;
                deviceEntity.ImportNum = software.ProgramBaseInfo.ImportNum;
                deviceEntity.ExportNum = software.ProgramBaseInfo.ExportNum;
                deviceEntity.DeleteNum = software.ProgramBaseInfo.DeleteNum;
                deviceEntity.ImportAppNum = software.ProgramBaseInfo.ImportAppNum;
                deviceEntity.ExportAppNum = software.ProgramBaseInfo.ExportAppNum;
            }
        }

        /// <summary>
        /// Reloads the plist at RegFilePath into rootDic and points SoftwareRegPool at the
        /// calriVio/AppName section inside it. It returns true only when that section exists.
        /// rootDic is replaced whenever the file exists, even if the section is then missing;
        /// SoftwareRegPool is replaced only on success.
        /// </summary>
        private bool ReGetDBDeviceInfo(string key)
        {
            bool flag = false;
            if (!string.IsNullOrEmpty(RegFilePath))
            {
                if (File.Exists(RegFilePath))
                {
                    // The root is cast to a dictionary, so the file's top-level object must be a
                    // dictionary or the cast throws.
                    rootDic = (Dictionary<string, object>)PListReadWrite.readPlist(RegFilePath);

                    if (rootDic != null && rootDic.Count > 0)
                    {
                        if (rootDic.ContainsKey(RegKeyEnum.calriVio.ToString()))
                        {
                            Dictionary<string, object> dic = (Dictionary<string, object>)rootDic[RegKeyEnum.calriVio.ToString()];

                            if (dic != null && dic.Count > 0)
                            {
                                if (dic.ContainsKey(software.ProgramBaseInfo.AppName.ToString()))
                                {
                                    // Assigned by reference, not copied, so edits to
                                    // SoftwareRegPool change rootDic and are saved by
                                    // writeBinary(rootDic, ...).
                                    SoftwareRegPool = (Dictionary<string, object>)dic[software.ProgramBaseInfo.AppName.ToString()];
                                    flag = true;
                                }
                            }
                        }
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Adds a new serial to the plist. It appends the serial to SoftData, adds a record with
        /// the clear serial and the entity's encrypted counters, and saves the whole tree. The app
        /// section must already exist and hold at least one entry; this method never creates the
        /// file or the section. Example: SoftData "T$$A1" plus serial "B2" becomes "T$$A1$$B2",
        /// re-encrypted. It returns true only when the save does not throw.
        /// </summary>
        private bool WriteDBDeviceRegBaseInfo(ref DeviceRegEntity deviceEntity)
        {
            bool flag = false;
            String sDeviceKey = CustomDESEncode.DesEncrypt(deviceEntity.SerialNumber);

            if (ReGetDBDeviceInfo(deviceEntity.SerialNumber))
            {
                if (SoftwareRegPool != null && SoftwareRegPool.Count > 0)
                {
                    string SNs = "";
                    if (SoftwareRegPool.ContainsKey(RegKeyEnum.SoftData.ToString()))
                    {
                        SNs = CustomDESEncode.DesDecrypt((string)SoftwareRegPool[RegKeyEnum.SoftData.ToString()]);

                        // An empty list is started with the current time text. RegDateTime gets
                        // the same text when it is absent, so the first-token check in
                        // CheckDBDeviceExsit can match it.
                        if (string.IsNullOrEmpty(SNs))
                        {
                            // DateTime.ToString() uses the current culture's format; the
                            // comparison works because the same string is stored in both places.
                            SNs = DateTime.Now.ToString();

                            if (!SoftwareRegPool.ContainsKey(RegKeyEnum.RegDateTime.ToString()))
                            {
                                SoftwareRegPool.Add(RegKeyEnum.RegDateTime.ToString(), SNs);
                            }
                        }
                    }
                    else
                    {
                        SNs = DateTime.Now.ToString();
                        // Placeholder entry so that the assignment at 950 targets an existing key;
                        // its value is overwritten right after.
                        SoftwareRegPool.Add(RegKeyEnum.SoftData.ToString(), "");
                    }

                    // Example: SNs "T" and serial "A1" give "T$$A1". On later calls the serial is
                    // appended after the existing tokens.
                    SNs = SNs + "$$" + deviceEntity.SerialNumber;
                    SoftwareRegPool[RegKeyEnum.SoftData.ToString()] = CustomDESEncode.DesEncrypt(SNs);
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    dic.Add(RegKeyEnum.SerialNumber.ToString(), deviceEntity.SerialNumber);
                    dic.Add(RegKeyEnum.ImportNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.ImportNum.ToString()));
                    dic.Add(RegKeyEnum.ExportNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.ExportNum.ToString()));
                    dic.Add(RegKeyEnum.DeleteNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.DeleteNum.ToString()));
                    dic.Add(RegKeyEnum.ImportAppNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.ImportAppNum.ToString()));
                    dic.Add(RegKeyEnum.ExportAppNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.ExportAppNum.ToString()));

                    // Dictionary.Add throws ArgumentException when a record under this encrypted
                    // serial already exists in the section.
                    SoftwareRegPool.Add(sDeviceKey, dic);

                    try
                    {
                        // Serializes the whole root tree as a binary plist, not just this section.
                        PListReadWrite.writeBinary(rootDic, RegFilePath);

                        flag = true;
                    }
                    catch
                    {
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Adds count to a serial's ExportAppNum in the plist. The plist getter with updatedata
        /// true reloads the file and refreshes the entity, then the sum is encrypted into the
        /// record and the whole tree is saved. Example: a stored 3 with count 2 writes "5"; an
        /// unreadable stored value reads as -1, so count 2 writes 1. It returns false when the
        /// section or record is empty or the save throws.
        /// </summary>
        public bool WriteDBExportAppNumByKey(string key, int count)
        {
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();

            string sKey = CustomDESEncode.DesEncrypt(key);

            // For a new serial this call first creates and saves the record with zero counts, so
            // the lookup below finds it.
            DeviceRegEntity dre = GetDeviceRegDBInfoByKey(key, true);
            int num = 0;

            if (dre != null)
            {
                // num stays 0 when no entity was returned.
                num = dre.ExportAppNum + count;
            }

            if (SoftwareRegPool != null && SoftwareRegPool.Count > 0)
            {
                Dictionary<string, object> dic = null;
                dic = (Dictionary<string, object>)SoftwareRegPool[sKey];
                if (dic != null && dic.Count > 0)
                {
                    if (dic.ContainsKey(RegKeyEnum.ExportAppNum.ToString()))
                    {
                        dic[RegKeyEnum.ExportAppNum.ToString()] = CustomDESEncode.DesEncrypt(num.ToString());
                    }
                    else
                    {
                        dic.Add(RegKeyEnum.ExportAppNum.ToString(), CustomDESEncode.DesEncrypt(num.ToString()));
                    }

                    try
                    {
                        PListReadWrite.writeBinary(rootDic, RegFilePath);

                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same steps as WriteDBExportAppNumByKey, applied to ExportNum: refresh through the plist
        /// getter, add count, encrypt the sum into the record, save the whole tree.
        /// </summary>
        public bool WriteDBExportNumByKey(string key, int count)
        {
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();

            string sKey = CustomDESEncode.DesEncrypt(key);

            DeviceRegEntity dre = GetDeviceRegDBInfoByKey(key, true);
            int num = 0;

            if (dre != null)
            {
                // Example: a stored ExportNum of 10 with count 1 gives 11.
                num = dre.ExportNum + count;
            }

            if (SoftwareRegPool != null && SoftwareRegPool.Count > 0)
            {
                Dictionary<string, object> dic = null;
                dic = (Dictionary<string, object>)SoftwareRegPool[sKey];
                if (dic != null && dic.Count > 0)
                {
                    if (dic.ContainsKey(RegKeyEnum.ExportNum.ToString()))
                    {
                        dic[RegKeyEnum.ExportNum.ToString()] = CustomDESEncode.DesEncrypt(num.ToString());
                    }
                    else
                    {
                        dic.Add(RegKeyEnum.ExportNum.ToString(), CustomDESEncode.DesEncrypt(num.ToString()));
                    }

                    try
                    {
                        PListReadWrite.writeBinary(rootDic, RegFilePath);

                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same steps as WriteDBExportAppNumByKey, applied to ImportAppNum.
        /// </summary>
        public bool WriteDBImportAppNumByKey(string key, int count)
        {
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();

            string sKey = CustomDESEncode.DesEncrypt(key);

            DeviceRegEntity dre = GetDeviceRegDBInfoByKey(key, true);
            int num = 0;

            if (dre != null)
            {
                num = dre.ImportAppNum + count;
            }

            if (SoftwareRegPool != null && SoftwareRegPool.Count > 0)
            {
                Dictionary<string, object> dic = null;
                dic = (Dictionary<string, object>)SoftwareRegPool[sKey];
                if (dic != null && dic.Count > 0)
                {
                    if (dic.ContainsKey(RegKeyEnum.ImportAppNum.ToString()))
                    {
                        dic[RegKeyEnum.ImportAppNum.ToString()] = CustomDESEncode.DesEncrypt(num.ToString());
                    }
                    else
                    {
                        dic.Add(RegKeyEnum.ImportAppNum.ToString(), CustomDESEncode.DesEncrypt(num.ToString()));
                    }

                    try
                    {
                        PListReadWrite.writeBinary(rootDic, RegFilePath);

                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same steps as WriteDBExportAppNumByKey, applied to ImportNum.
        /// </summary>
        public bool WriteDBImportNumByKey(string key, int count)
        {
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();

            string sKey = CustomDESEncode.DesEncrypt(key);

            DeviceRegEntity dre = GetDeviceRegDBInfoByKey(key, true);
            int num = 0;

            if (dre != null)
            {
                num = dre.ImportNum + count;
            }
            if (SoftwareRegPool != null && SoftwareRegPool.Count > 0)
            {
                Dictionary<string, object> dic = null;
                dic = (Dictionary<string, object>)SoftwareRegPool[sKey];
                if (dic != null && dic.Count > 0)
                {
                    if (dic.ContainsKey(RegKeyEnum.ImportNum.ToString()))
                    {
                        dic[RegKeyEnum.ImportNum.ToString()] = CustomDESEncode.DesEncrypt(num.ToString());
                    }
                    else
                    {
                        dic.Add(RegKeyEnum.ImportNum.ToString(), CustomDESEncode.DesEncrypt(num.ToString()));
                    }

                    try
                    {
                        // Saves rootDic, which holds the edited record through the shared
                        // reference in SoftwareRegPool.
                        PListReadWrite.writeBinary(rootDic, RegFilePath);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Adds a new serial to the registry. It reads and decrypts SoftData from the root, starts
        /// the list with the current time when it is empty, appends the serial, writes the
        /// encrypted list back, then writes the clear serial and each encrypted counter under the
        /// subkey named by the encrypted serial. It returns false at the first field write that
        /// fails.
        /// </summary>
        private bool WriteDeviceRegBaseInfo(ref DeviceRegEntity deviceEntity)
        {
            string sKey = CustomDESEncode.DesEncrypt(deviceEntity.SerialNumber);
            string SerialNumbers = OperatingRegister.ReadReg("", RegKeyEnum.SoftData.ToString()) != null ? CustomDESEncode.DesDecrypt(OperatingRegister.ReadReg("", RegKeyEnum.SoftData.ToString()).ToString()) : "";
            // RegDateTime is written only when no such value exists, so an existing date is kept.
            if (string.IsNullOrEmpty(SerialNumbers))
            {
                SerialNumbers = DateTime.Now.ToString();
                if (!OperatingRegister.IsRegKeyExist("", RegKeyEnum.RegDateTime.ToString()))
                {
                    OperatingRegister.WriteReg("", RegKeyEnum.RegDateTime.ToString(), SerialNumbers);
                }
            }

            // Example: a stored list "T$$A1" and serial "B2" give "T$$A1$$B2".
            SerialNumbers = SerialNumbers + "$$" + deviceEntity.SerialNumber;


            // The field writes run only after the updated list has been written.
            if (OperatingRegister.WriteReg("", RegKeyEnum.SoftData.ToString(), CustomDESEncode.DesEncrypt(SerialNumbers)))
            {
                // The serial is stored in clear text, matching ReadDeviceRegBaseInfo, which reads
                // it without decryption.
                if (!OperatingRegister.WriteReg(sKey, RegKeyEnum.SerialNumber.ToString(), deviceEntity.SerialNumber))
                {
                    return false;
                }
                if (!OperatingRegister.WriteReg(sKey, RegKeyEnum.ImportNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.ImportNum.ToString())))
                {
                    return false;
                }
                if (!OperatingRegister.WriteReg(sKey, RegKeyEnum.ExportNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.ExportNum.ToString())))
                {
                    return false;
                }
                if (!OperatingRegister.WriteReg(sKey, RegKeyEnum.DeleteNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.DeleteNum.ToString())))
                {
                    return false;
                }
                if (!OperatingRegister.WriteReg(sKey, RegKeyEnum.ImportAppNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.ImportAppNum.ToString())))
                {
                    return false;
                }
                if (!OperatingRegister.WriteReg(sKey, RegKeyEnum.ExportAppNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.ExportAppNum.ToString())))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds count to a serial's ExportAppNum in the registry. GetDeviceRegInfoByKey with
        /// updatedata true re-reads the counters into the cached entity, or creates a zero record
        /// for a new serial. The sum is encrypted and written, and the result of WriteReg is
        /// returned. The cached entity is not changed here; the next refresh reads the new value.
        /// Example: stored 4 and count 3 write 7.
        /// </summary>
        public bool WriteExportAppNumByKey(string key, int count)
        {
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            string sKey = CustomDESEncode.DesEncrypt(key);
            DeviceRegEntity dre = GetDeviceRegInfoByKey(key, true);
            int num = 0;
            if (dre != null)
            {
                num = dre.ExportAppNum + count;
                return OperatingRegister.WriteReg(sKey, RegKeyEnum.ExportAppNum.ToString(), CustomDESEncode.DesEncrypt(num.ToString()));
            }
            // Reached only when the getter returns null, which happens when registration is not
            // required.
            return false;
        }


        /// <summary>
        /// Same steps as WriteExportAppNumByKey, applied to ExportNum in the registry.
        /// </summary>
        public bool WriteExportNumByKey(string key, int count)
        {
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            string sKey = CustomDESEncode.DesEncrypt(key);
            DeviceRegEntity dre = GetDeviceRegInfoByKey(key, true);
            int num = 0;
            if (dre != null)
            {
                num = dre.ExportNum + count;
                return OperatingRegister.WriteReg(sKey, RegKeyEnum.ExportNum.ToString(), CustomDESEncode.DesEncrypt(num.ToString()));
            }
            return false;
        }

        /// <summary>
        /// Same steps as WriteExportAppNumByKey, applied to ImportAppNum in the registry.
        /// </summary>
        public bool WriteImportAppNumByKey(string key, int count)
        {
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            string sKey = CustomDESEncode.DesEncrypt(key);
            DeviceRegEntity dre = GetDeviceRegInfoByKey(key, true);
            int num = 0;
            if (dre != null)
            {
                num = dre.ImportAppNum + count;
                return OperatingRegister.WriteReg(sKey, RegKeyEnum.ImportAppNum.ToString(), CustomDESEncode.DesEncrypt(num.ToString()));
            }
            return false;
        }

        /// <summary>
        /// Same steps as WriteExportAppNumByKey, applied to ImportNum in the registry.
        /// </summary>
        public bool WriteImportNumByKey(string key, int count)
        {
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            string sKey = CustomDESEncode.DesEncrypt(key);
            DeviceRegEntity dre = GetDeviceRegInfoByKey(key, true);
            int num = 0;
            if (dre != null)
            {
                // An unreadable stored value reads as -1, so count 1 gives 0.
                num = dre.ImportNum + count;
                return OperatingRegister.WriteReg(sKey, RegKeyEnum.ImportNum.ToString(), CustomDESEncode.DesEncrypt(num.ToString()));
            }
            return false;
        }

        /// <summary>
        /// Returns true when the file at RegFilePath exists and false otherwise. On the way it
        /// builds the serial list from the AppName section. The date defaults to the current time
        /// formatted "yyyy-MM-dd hh:mm:ss", where hh is the 12-hour clock. A list that is empty or
        /// does not start with that date is reset to the date alone, and then the serial is
        /// appended.
        /// </summary>
        private bool WriteIniDeviceRegBaseInfo(ref DeviceRegEntity deviceEntity)
        {
            if (File.Exists(RegFilePath))
            {
                string sKey = CustomDESEncode.DesEncrypt(deviceEntity.SerialNumber);

                string pKey = software.ProgramBaseInfo.AppName.ToString();

                string RegDateTime = CommonTools.GetIniValue(RegFilePath, pKey, RegKeyEnum.RegDateTime.ToString());
                // GetIniValue's result goes straight to DesDecrypt, including when the SoftData
                // entry is empty.
                string SerialNumbers = CustomDESEncode.DesDecrypt(CommonTools.GetIniValue(RegFilePath, pKey, RegKeyEnum.SoftData.ToString()));
                if (string.IsNullOrEmpty(RegDateTime))
                {
                    RegDateTime = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss");
                }

                // Example: date "D" with list "D$$A1" becomes "D$$A1$$B2" for serial "B2", while
                // list "E$$A1" is reset and becomes "D$$B2".
                if (string.IsNullOrEmpty(SerialNumbers) || !SerialNumbers.StartsWith(RegDateTime))
                {
                    SerialNumbers = RegDateTime;
                }

                SerialNumbers = SerialNumbers + "$$" + deviceEntity.SerialNumber;

                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
