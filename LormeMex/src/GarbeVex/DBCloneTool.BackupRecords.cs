/*
 * Copies account rows between SQLite databases, links call-history rows to contacts, and brings a
 * backup folder's camera roll, device name and several settings files into line with another
 * backup, keeping its Manifest.mbdb manifest in step. The backup methods share one pattern: read
 * the manifest records with mbdb.ReadMBDB, change or copy files stored in the folder under each
 * record's key, recompute each changed record's DataHash with mbdb.UpdateMBDBContentFileInfo, then
 * write the list back through WriteNewBackupItemMbdbFiles. That write has to come last, because
 * records changed in memory reach the manifest on disk only there. The SQL methods work on
 * commands whose connections the caller has already opened.
 */
using BriviTec;
using BriviTec.Plist;
using BriviTec.SysLog;
using BriviTec.Tool;
using Mono.Data.Sqlite;
using LormeMex.Parsers.Backup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace GarbeVex
{
    public partial class DBCloneTool
    {
        /// <summary>
        /// 克隆结果事件：推送单个数据类型克隆结果
        /// </summary>
        public delegate void CloneDataResultHandler(BackupDataBaseEnum cloneEnum, bool isSuccess);
        /// <summary>
        /// 消息通知:推送单个数据类型克隆过程消息通知
        /// </summary>
        public delegate void MessageNotificationHandler(BackupDataBaseEnum cloneEnum);

        public string sourceDeviceName = "";
        public string targetDeviceName = "";

        /// <summary>
        /// Empties the target ZACCOUNT table and refills it from every source row, picking the
        /// column list by iOS version. One parameterised insert command is reused, and its
        /// parameters are rebuilt for each row that the reader returns.
        /// </summary>
        private void TrnasferAccounts3ZACCOUNTTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            string selectSql6 = @"SELECT Z_PK, Z_ENT, Z_OPT, ZACTIVE, ZAUTHENTICATED, ZSUPPORTSAUTHENTICATION, ZACCOUNTTYPE, ZPARENTACCOUNT, ZDATE, ZACCOUNTDESCRIPTION, ZIDENTIFIER, ZOWNINGBUNDLEID, ZUSERNAME, ZDATACLASSPROPERTIES FROM ZACCOUNT;";
            string insertSql6 = @"insert into ZACCOUNT(Z_PK, Z_ENT, Z_OPT, ZACTIVE, ZAUTHENTICATED, ZSUPPORTSAUTHENTICATION, ZACCOUNTTYPE, ZPARENTACCOUNT, ZDATE, ZACCOUNTDESCRIPTION, ZIDENTIFIER, ZOWNINGBUNDLEID, ZUSERNAME, ZDATACLASSPROPERTIES)
                                    values(@Z_PK, @Z_ENT, @Z_OPT, @ZACTIVE, @ZAUTHENTICATED, @ZSUPPORTSAUTHENTICATION, @ZACCOUNTTYPE, @ZPARENTACCOUNT, @ZDATE, @ZACCOUNTDESCRIPTION, @ZIDENTIFIER, @ZOWNINGBUNDLEID, @ZUSERNAME, @ZDATACLASSPROPERTIES)";

            
            string selectSql7 = @"SELECT Z_PK, Z_ENT, Z_OPT, ZACTIVE, ZAUTHENTICATED, ZSUPPORTSAUTHENTICATION, ZVISIBLE, ZACCOUNTTYPE, ZPARENTACCOUNT,ZDATE,ZLASTCREDENTIALRENEWALREJECTIONDATE, ZACCOUNTDESCRIPTION, ZAUTHENTICATIONTYPE, ZCREDENTIALTYPE, ZIDENTIFIER, ZOWNINGBUNDLEID, ZUSERNAME, ZDATACLASSPROPERTIES FROM ZACCOUNT;";
            string insertSql7 = @"Insert into ZACCOUNT(Z_PK, Z_ENT,Z_OPT,ZACTIVE, ZAUTHENTICATED, ZSUPPORTSAUTHENTICATION, ZVISIBLE, ZACCOUNTTYPE, ZPARENTACCOUNT,ZDATE,ZLASTCREDENTIALRENEWALREJECTIONDATE, ZACCOUNTDESCRIPTION, ZAUTHENTICATIONTYPE, ZCREDENTIALTYPE, ZIDENTIFIER, ZOWNINGBUNDLEID, ZUSERNAME, ZDATACLASSPROPERTIES)
                                    values(@Z_PK, @Z_ENT ,@Z_OPT,@ZACTIVE, @ZAUTHENTICATED, @ZSUPPORTSAUTHENTICATION, @ZVISIBLE, @ZACCOUNTTYPE, @ZPARENTACCOUNT, @ZDATE,@ZLASTCREDENTIALRENEWALREJECTIONDATE,@ZACCOUNTDESCRIPTION, @ZAUTHENTICATIONTYPE, @ZCREDENTIALTYPE, @ZIDENTIFIER, @ZOWNINGBUNDLEID, @ZUSERNAME, @ZDATACLASSPROPERTIES)";
            
            // Clearing first means the target ends up with exactly the source's rows rather than a
            // mix of old and copied accounts.
            ClearTable(targetCmd, "ZACCOUNT");

            // Only these three version values set the command text. The iOS 7 and iOS 8 values
            // share the longer column list, which adds ZVISIBLE, the rejection date and the
            // authentication and credential types.
            if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
            {
                sourceCmd.CommandText = selectSql7;
                targetCmd.CommandText = insertSql7;
            }
            if (minIosVersion == MIN_IOS6_VERSION)
            {
                sourceCmd.CommandText = selectSql6;
                targetCmd.CommandText = insertSql6;
            }
            
            
#region "  组装数据 "

            using (var reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // The same command is reused for each row, so last row's parameters are
                    // dropped before the new ones are bound.
                    targetCmd.Parameters.Clear();
                    targetCmd.Parameters.AddWithValue("@Z_PK", reader["Z_PK"]);
                    targetCmd.Parameters.AddWithValue("@Z_ENT", reader["Z_ENT"]);
                    targetCmd.Parameters.AddWithValue("@Z_OPT", reader["Z_OPT"]);
                    targetCmd.Parameters.AddWithValue("@ZACTIVE", reader["ZACTIVE"]);
                    targetCmd.Parameters.AddWithValue("@ZAUTHENTICATED", reader["ZAUTHENTICATED"]);
                    targetCmd.Parameters.AddWithValue("@ZSUPPORTSAUTHENTICATION", reader["ZSUPPORTSAUTHENTICATION"]);
                    targetCmd.Parameters.AddWithValue("@ZACCOUNTTYPE", reader["ZACCOUNTTYPE"]);
                    targetCmd.Parameters.AddWithValue("@ZPARENTACCOUNT", reader["ZPARENTACCOUNT"]);

                    // A date that can't be read as a double stays 0, and any value that isn't
                    // positive is stored as NULL instead of being copied.
                    var date = 0D;
                    try
                    {
                        // The ordinal follows the column order of the chosen SELECT: ZDATE is
                        // column 8 in the iOS 6 list and column 9 in the longer list, because
                        // ZVISIBLE comes before it there.
                        date = minIosVersion == MIN_IOS6_VERSION ? reader.GetDouble(8) : reader.GetDouble(9);
                    }
                    catch
                    {

                    }
                    // For example, a source ZDATE of 0 or a NULL (whose GetDouble throws and is
                    // swallowed) both end up as NULL in the target.
                    if (date > 0)
                    {
                        targetCmd.Parameters.AddWithValue("@ZDATE", date);
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@ZDATE", DBNull.Value);
                    }

                    if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
                    {
                        double doubleDate2 = 0.0D;

                        try
                        {
                            // Column 10 of the longer SELECT is
                            // ZLASTCREDENTIALRENEWALREJECTIONDATE, and it gets the same
                            // positive-or-NULL rule as ZDATE.
                            doubleDate2 = reader.GetDouble(10);   //add by for dev with below version 8.3
                        }
                        catch
                        {

                        }

                        if (doubleDate2 > 0)
                        {
                            targetCmd.Parameters.AddWithValue("@ZLASTCREDENTIALRENEWALREJECTIONDATE", doubleDate2);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZLASTCREDENTIALRENEWALREJECTIONDATE", DBNull.Value);
                        }
                        
                        targetCmd.Parameters.AddWithValue("@ZVISIBLE", reader["ZVISIBLE"]);
                        double doubleDate = 0.0D;

                        try
                        {
                            doubleDate = reader.GetDouble(10);
                        }
                        catch
                        {

                        }

                        if (doubleDate > 0)
                        {
                            targetCmd.Parameters.AddWithValue("@ZLASTCREDENTIALRENEWALREJECTIONDATE", doubleDate);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZLASTCREDENTIALRENEWALREJECTIONDATE", DBNull.Value);
                        }
                        targetCmd.Parameters.AddWithValue("@ZAUTHENTICATIONTYPE", reader["ZAUTHENTICATIONTYPE"]);
       
                        targetCmd.Parameters.AddWithValue("@ZCREDENTIALTYPE", reader["ZCREDENTIALTYPE"]);
                    }

                    // These five columns exist in both column lists, so they are bound for every
                    // version.
                    targetCmd.Parameters.AddWithValue("@ZACCOUNTDESCRIPTION", reader["ZACCOUNTDESCRIPTION"]);
                    targetCmd.Parameters.AddWithValue("@ZIDENTIFIER", reader["ZIDENTIFIER"]);
                    targetCmd.Parameters.AddWithValue("@ZOWNINGBUNDLEID", reader["ZOWNINGBUNDLEID"]);
                    targetCmd.Parameters.AddWithValue("@ZUSERNAME", reader["ZUSERNAME"]);
                    targetCmd.Parameters.AddWithValue("@ZDATACLASSPROPERTIES", reader["ZDATACLASSPROPERTIES"]);
                    
                    // One insert runs per source row inside the reader loop, so an exception here
                    // stops the copy partway through, and rows already inserted stay in the
                    // target.
                    targetCmd.ExecuteNonQuery();
                }
            }
#endregion
        }


        /// <summary>
        /// 更新Clone的Record到备份数据中
        /// </summary>
        /// <param name="targetBackupItemFolder"></param>
        /// <param name="allDirtyMBFiles"></param>
        private void UpdateAddedBackupFileRecord(string targetBackupItemFolder, List<MBFileRecord> allDirtyMBFiles)
        {
            // A null or empty list leaves the manifest records alone.
            if (allDirtyMBFiles != null && allDirtyMBFiles.Count > 0)
            {
                foreach (var item in allDirtyMBFiles)
                {
                    // Each record's file sits in the folder under its key. Its content info is
                    // recomputed and the returned hash is stored on the record, so a later
                    // manifest write picks it up.
                    var newhash = mbdb.UpdateMBDBContentFileInfo(Path.Combine(targetBackupItemFolder, item.key), item);
                    item.DataHash = newhash;
                }

            }
        }


        //克隆/还原 通话记录：关联联系人
        private void UpdateCallHistoryContact(SqliteCommand targetCmd)
        {
            //target.update 关联联系人名称及id
            var connectionString = targetCmd.Connection.ConnectionString.Replace(OLD_CALLHISTORY_DB_NAME, CONTACT_DB_NAME);
            // All updates to the call table run in one transaction on the target connection, so a
            // failure anywhere rolls back every contact id set so far.
            using (var tran = targetCmd.Connection.BeginTransaction())
            {
                try
                {
                    // The contacts database is found by replacing the call-history database name
                    // inside the target's connection string, so it must sit beside the
                    // call-history file with that name.
                    using (SqliteConnection contactConn = new SqliteConnection(connectionString))
                    {
                        contactConn.Open();
                        using (SqliteCommand contactCmd = new SqliteCommand(contactConn))
                        {

                            // Updates are gathered by rowid and applied only after the reader
                            // closes, because the same targetCmd both reads the calls and runs the
                            // updates.
                            Dictionary<int, int> updates = new Dictionary<int, int>();

                            targetCmd.CommandText = "select rowid,address from call";
                            using (SqliteDataReader reader = targetCmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Only the last four characters of an address are matched, and
                                    // an address of four characters or fewer gives an empty tail
                                    // and is skipped. For example, "13812345678" gives "5678",
                                    // which is searched as "%5678" and matches any ABMultiValue
                                    // value ending in those digits.
                                    var address = reader["address"] != DBNull.Value ? reader["address"].ToString() : "";
                                    var tail = address.Length > 4 ? address.Substring(address.Length - 4, 4) : "";
                                    if (!string.IsNullOrEmpty(tail))
                                    {
                                        //public.sqlite3:TABLE ABMultiValue
                                        contactCmd.CommandText = "select record_id from ABMultiValue where value like @tail;";
                                        contactCmd.Parameters.Clear();
                                        contactCmd.Parameters.AddWithValue("@tail", "%" + tail);
                                        using (SqliteDataReader contactReader = contactCmd.ExecuteReader())
                                        {
                                            // Only the first matching contact is used. If several
                                            // contacts share those four digits, which one is
                                            // picked depends on the order SQLite returns the rows
                                            // in.
                                            if (contactReader.Read())
                                            {
                                                var contact_id = contactReader["record_id"];
                                                // Rowids from the call table are unique, so each Add
                                                // gets a new key.
                                                updates.Add(Convert.ToInt32(reader["rowid"]), Convert.ToInt32(contact_id));
                                            }
                                        }
                                    }
                                }
                            }
                            if (updates.Count > 0)
                            {
                                foreach (var item in updates)
                                {
                                    targetCmd.CommandText = "update call set id=@id where rowid=@rowid";
                                    targetCmd.Parameters.Clear();
                                    targetCmd.Parameters.AddWithValue("@rowid", item.Key);
                                    targetCmd.Parameters.AddWithValue("@id", item.Value);
                                    targetCmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    // Committing after the contact connection has closed keeps the contacts
                    // database read-only for this whole operation.
                    tran.Commit();
                }
                catch (Exception)
                {
                    // The error is logged and not rethrown, so callers can't tell a failed contact
                    // link from a successful one.
                    LogMessager.WriteInfo("---Error---:Clone update callHistory error:update call contact id error");
                    tran.Rollback();
                }
            }
        }


        /// <summary>
        /// (CameraRoll)克隆/还原 相册
        /// </summary>
        /// <param name="sourceBackupPath"></param>
        /// <param name="targetBackupPath"></param>
        /// <param name="toDeviceType"></param>
        /// <param name="isSelect"></param>
        public void UpdateCameraRollBackupData(string sourceBackupPath, string targetBackupPath, int toDeviceType, bool isSelect)
        {
            // The update runs only for these device-type cases: when selecting, a target newer
            // than either threshold; when restoring, a target below the lower threshold. Every
            // other combination returns without touching the files.
            bool isUpdate = false;
            if (isSelect) //CATALOG_FOR_BACKUP
            {
                if (toDeviceType == (int)OturnDeviceEnum.DeviceRestoreToMoreThanFourFourDevice
                    || toDeviceType == (int)OturnDeviceEnum.DeviceRestoreToMoreThanIOS7_3Device)
                {
                    isUpdate = true;
                }
            }
            else
            {
                if (toDeviceType == (int)OturnDeviceEnum.DeviceRestoreToLessThanFourFourDevice)   //RESTORE_TO_OLDVERSION_FROM_BACKUP
                {
                    isUpdate = true;
                }
            }

            if (isUpdate)
            {

                List<MBFileRecord> sourceMBRecords = null, targetMbFileRecords = null;

                var targetMBPath = Path.Combine(targetBackupPath, "Manifest.mbdb");
                // Both manifests must exist, otherwise the method logs and returns before changing
                // any file.
                if (!File.Exists(targetMBPath))
                {
                    LogMessager.WriteInfo("get target backup manifest file failed. not find manifest!");
                    return;
                }

                var sourceMBPath = Path.Combine(sourceBackupPath, "Manifest.mbdb");
                if (!File.Exists(sourceMBPath))
                {
                    LogMessager.WriteInfo("get source backup manifest file failed. not find manifest!");
                    return;
                }

                var targetMBRecords = mbdb.ReadMBDB(targetMBPath);
                if (targetMBRecords != null && targetMBRecords.Count > 0)
                {
                    // Only target camera-roll records with a non-empty path are taken, so the
                    // target's domain entry is left out and never duplicated.
                    targetMbFileRecords = targetMBRecords.FindAll(t => t.Domain == "CameraRollDomain" && !string.IsNullOrEmpty(t.Path));
                }

                var allMbFileRecords = mbdb.ReadMBDB(sourceMBPath);
                if (allMbFileRecords != null && allMbFileRecords.Count > 0)
                {
                    // Unlike the target list, this one keeps every source camera-roll record,
                    // including empty-path ones, so one of them can serve as the insertion anchor
                    // below.
                    sourceMBRecords = allMbFileRecords.FindAll(t => t.Domain == "CameraRollDomain");
                }

                MBFileRecord sdServiceInstallInfo = null;
                //清除原备份中相册目录记录/*CameraRollDomain*/
                for (int i = 0; i < sourceMBRecords.Count; i++)
                {
                    // Records with an empty path are kept as the anchor (the last one seen wins).
                    // Every other source camera-roll record has its file deleted and is dropped
                    // from the full record list.
                    var mbrecord = sourceMBRecords[i];
                    if (string.IsNullOrEmpty(mbrecord.Path))
                    {
                        sdServiceInstallInfo = mbrecord;
                    }
                    else
                    {
                        var file = Path.Combine(sourceBackupPath, mbrecord.key);
                        if (File.Exists(file))
                        {
                            File.Delete(file);
                        }
                        // Records are removed from allMbFileRecords, not from sourceMBRecords, so
                        // this indexed loop still visits every record.
                        allMbFileRecords.Remove(mbrecord);
                    }
                }
                //目标还原记录相册目录放至还原备份dx
                if (targetMbFileRecords != null && targetMbFileRecords.Count > 0)
                {
                    // The target's camera roll records are sorted by path and placed right after
                    // the anchor, when the anchor is found.
                    var updateDats = targetMbFileRecords.OrderBy(t => t.Path);
                    // If no anchor was found, the index is -1 and no target records are inserted,
                    // but their files are still copied below.
                    var index = allMbFileRecords.IndexOf(sdServiceInstallInfo);
                    if (index >= 0)
                    { 
                      allMbFileRecords.InsertRange(index + 1, updateDats);
                    }
                   
                    // Each target camera-roll file is copied into the source folder under the same
                    // key. An existing file is deleted first, because File.Copy without overwrite
                    // throws when the destination exists.
                    foreach (var mbrecord in targetMbFileRecords)
                    {
                        var targetF = Path.Combine(targetBackupPath, mbrecord.key);
                        if (File.Exists(targetF))
                        {
                            var sourceF = Path.Combine(sourceBackupPath, mbrecord.key);
                            if (File.Exists(sourceF))
                            {
                                File.Delete(sourceF);
                            }
                            File.Copy(targetF, sourceF);
                        }
                    }
                }
                // The updated record list is written as the manifest of the source backup folder,
                // the one being changed.
                WriteNewBackupItemMbdbFiles(allMbFileRecords, sourceBackupPath);
            }
        }

        /// <summary>
        /// Makes the backup at restoreBackupPath carry updateDeviceName and copies a fixed set of
        /// settings files from the backup at targetBackupPath, rehashing each replaced file and
        /// finally rewriting the restore backup's manifest.
        /// </summary>
        private void UpdateDeviceSystemRecord(string restoreBackupPath, string targetBackupPath, string updateDeviceName)
        {

            var targetMBPath = Path.Combine(targetBackupPath, "Manifest.mbdb");
            if (!File.Exists(targetMBPath))
            {
                LogMessager.WriteInfo("get target backup manifest file failed. not find manifest!");
                return;
            }

            var sourceMBPath = Path.Combine(restoreBackupPath, "Manifest.mbdb");
            if (!File.Exists(sourceMBPath))
            {
                LogMessager.WriteInfo("get source backup manifest file failed. not find manifest!");
                return;
            }

            var targetMBRecords = mbdb.ReadMBDB(targetMBPath);
            var sourceMBRecords = mbdb.ReadMBDB(sourceMBPath);
            // Both manifests must read as non-empty lists, otherwise nothing is changed.
            if (targetMBRecords == null || targetMBRecords.Count == 0)
            {
                LogMessager.WriteInfo("read target manifest file failed!");
                return;
            }
            if (sourceMBRecords == null || sourceMBRecords.Count == 0)
            {
                LogMessager.WriteInfo("read source manifest file failed!");
                return;
            }


            // The device name is changed only when the plist exists, reads as a dictionary and
            // already has UserAssignedDeviceName. Otherwise it stays as it was.
            var deviceNameItem = sourceMBRecords.Find(t => t.Domain == "SystemPreferencesDomain" && t.Path.EndsWith("com.apple.mobilegestalt.plist"));
            if (deviceNameItem != null)
            {
                var f = Path.Combine(restoreBackupPath, deviceNameItem.key);
                if (File.Exists(f))
                {
                    var plistObj = PListReadWrite.readPlist(f);
                    if (plistObj != null && plistObj is Dictionary<string, object>)
                    {
                        var dict = plistObj as Dictionary<string, object>;
                        if (dict.ContainsKey("UserAssignedDeviceName"))
                        {
                            dict["UserAssignedDeviceName"] = updateDeviceName;
                            // The old file is deleted before the binary plist is written to the
                            // same path. The hash is refreshed only if the new file is really
                            // there afterwards.
                            File.Delete(f);
                            PListReadWrite.writeBinary(dict, f);
                            if (File.Exists(f))
                            {
                                var newhash = mbdb.UpdateMBDBContentFileInfo(f, deviceNameItem);
                                deviceNameItem.DataHash = newhash;
                            }
                        }
                    }
                }
            }

            string[] SystemPreferencesDomainplist = new string[] {
                "preferences.plist",
                "OSThermalStatus.plist",
                "com.apple.wifi.plist",
                "com.apple.accounts.exists.plist",
                "com.apple.captive.probe.plist"};
            foreach (var item in SystemPreferencesDomainplist)
            {
                // SystemPreferencesDomain files are matched by path suffix, and Find takes the
                // first match in manifest order. A file is copied only when both backups list it
                // and the target file exists on disk.
                var targetPFile = targetMBRecords.Find(t => t.Domain == "SystemPreferencesDomain" && t.Path.EndsWith(item));
                var sourceMBFile = sourceMBRecords.Find(t => t.Domain == "SystemPreferencesDomain" && t.Path.EndsWith(item));
                if (sourceMBFile != null && targetPFile != null)
                {
                    var sourcePF = Path.Combine(restoreBackupPath, sourceMBFile.key);
                    var targetF = Path.Combine(targetBackupPath, targetPFile.key);
                    if (File.Exists(targetF))
                    {
                        if (File.Exists(sourcePF))
                        {
                            File.Delete(sourcePF);
                        }
                        // The source file is replaced by a copy of the target file. CopyTo without
                        // overwrite needs the delete just before it.
                        new System.IO.FileInfo(targetF).CopyTo(sourcePF);
                        if (File.Exists(sourcePF))
                        {
                            var newhash = mbdb.UpdateMBDBContentFileInfo(sourcePF, sourceMBFile);
                            sourceMBFile.DataHash = newhash;
                        }
                    }
                }
            }


            // These HomeDomain names are matched with Contains, so "IconState.plist" also matches
            // a "DesiredIconState.plist" path, and which one is found depends on which comes first
            // in the manifest.
            string[] HomeDomainplist = {
                "OriginalLockBackground.cpbitmap",
                "LockoutStateJournal.plist",
                "LockBackgroundThumbnail.jpg",
                "LockBackground.cpbitmap",
                "IconState.plist"};
            foreach (var item in HomeDomainplist)
            {
                //IconState.plist DesiredIconState.plist
                var targetF = targetMBRecords.Find(t => t.Domain == "HomeDomain" && t.Path.Contains(item));
                var sourceF = sourceMBRecords.Find(t => t.Domain == "HomeDomain" && t.Path.Contains(item));
                if (sourceF != null && targetF != null)
                {
                    var sourcePF = Path.Combine(restoreBackupPath, sourceF.key);
                    var targetPF = Path.Combine(targetBackupPath, targetF.key);
                    if (File.Exists(targetPF))
                    {
                        if (File.Exists(sourcePF))
                        {
                            File.Delete(sourcePF);
                        }
                        new System.IO.FileInfo(targetPF).CopyTo(sourcePF);
                        if (File.Exists(sourcePF))
                        {
                            var newhash = mbdb.UpdateMBDBContentFileInfo(sourcePF, sourceF);
                            sourceF.DataHash = newhash;
                        }
                    }
                }
            }

            // DesiredIconState.plist gets its own handling: when only the restore backup has it,
            // it is rebuilt from the target's IconState.plist; when both have it, the target's
            // file is copied over.
            var irFileItem = targetMBRecords.Find(t => t.Domain == "HomeDomain" && t.Path.Contains("DesiredIconState.plist"));
            if (irFileItem == null)
            {
                var soIrItem = sourceMBRecords.Find(t => t.Domain == "HomeDomain" && t.Path.Contains("DesiredIconState.plist"));
                if (soIrItem != null)
                {
                    // The target has no DesiredIconState.plist in this branch, so this Contains
                    // search can only find a path holding IconState.plist itself.
                    var soItem = targetMBRecords.Find(t => t.Domain == "HomeDomain" && t.Path.Contains("IconState.plist"));
                    // With no IconState record, pF is null and File.Exists returns false, so the
                    // branch is skipped.
                    var pF = soItem != null ? Path.Combine(targetBackupPath, soItem.key) : null;//IconState.plist
                    if (File.Exists(pF))
                    {
                        var obj = PListReadWrite.readPlist(pF);
                        var dF = Path.Combine(restoreBackupPath, soIrItem.key);
                        if (File.Exists(dF))
                        {
                            try
                            {
                                // The plist is written as binary into a temp file named by the
                                // record key first, and the restore backup's file is replaced only
                                // when that write produced a file.
                                var tF = Path.Combine(CommonTools.GetAppDataTempPath(), soIrItem.key);
                                if (File.Exists(tF))
                                {
                                    File.Delete(tF);
                                }
                                PListReadWrite.writeBinary(obj, tF);
                                if (File.Exists(tF))
                                {
                                    File.Delete(dF);
                                    new System.IO.FileInfo(tF).CopyTo(dF);
                                    var newhash = mbdb.UpdateMBDBContentFileInfo(dF, soIrItem);
                                    soIrItem.DataHash = newhash;
                                }
                            }
                            catch (Exception e)
                            {
                                // Only failures during the temp write and the copy are caught
                                // here. They are logged, and the old DesiredIconState.plist may
                                // already have been deleted by then.
                                LogMessager.WriteInfo("Update DesiredIconState.plist Exception. Error Message:" + e.Message);
                            }
                        }
                    }
                }

            }
            else
            {
                var soIrItem = sourceMBRecords.Find(t => t.Domain == "HomeDomain" && t.Path.Contains("DesiredIconState.plist"));
                if (soIrItem != null)
                {
                    var dF = Path.Combine(restoreBackupPath, soIrItem.key);
                    // Both backups list DesiredIconState.plist here, so the target's file is
                    // copied over the restore backup's file unchanged.
                    var tF = Path.Combine(targetBackupPath, irFileItem.key);
                    if (File.Exists(tF))
                    {
                        if (File.Exists(dF))
                        {
                            File.Delete(dF);
                        }
                        new System.IO.FileInfo(tF).CopyTo(dF);
                        if (File.Exists(dF))
                        {
                            var newhash = mbdb.UpdateMBDBContentFileInfo(dF, soIrItem);
                            soIrItem.DataHash = newhash;
                        }
                    }
                }
            }

            // Same copy-and-rehash rule as the first HomeDomain list, including the Contains
            // matching and the first-match choice.
            string[] HomeDomainplist2 = {
                "UserSettings.plist",
                "LockdownParameters.plist",
                "EffectiveUserSettings.plist",
                "AppAccessibilityParameters.plist"};
            foreach (var item in HomeDomainplist2)
            {
                var targetF = targetMBRecords.Find(t => t.Domain == "HomeDomain" && t.Path.Contains(item));
                var sourceF = sourceMBRecords.Find(t => t.Domain == "HomeDomain" && t.Path.Contains(item));
                if (sourceF != null && targetF != null)
                {
                    var sourcePF = Path.Combine(restoreBackupPath, sourceF.key);
                    var targetPF = Path.Combine(targetBackupPath, targetF.key);
                    if (File.Exists(targetPF))
                    {
                        if (File.Exists(sourcePF))
                        {
                            File.Delete(sourcePF);
                        }
                        new System.IO.FileInfo(targetPF).CopyTo(sourcePF);
                        if (File.Exists(sourcePF))
                        {
                            var newhash = mbdb.UpdateMBDBContentFileInfo(sourcePF, sourceF);
                            sourceF.DataHash = newhash;
                        }
                    }
                }
            }

            // Every hash refreshed above lives only on these in-memory records until this write
            // saves them to the restore backup's manifest.
            WriteNewBackupItemMbdbFiles(sourceMBRecords, restoreBackupPath);
        }


        /// <summary>
        /// Rehashes the one file stored under dbKey in the backup folder and rewrites the manifest.
        /// A key with no record is skipped, but the manifest is still written again.
        /// </summary>
        private void UpdateTargetBackupItemMBDBFile(string targetBackupPath, string dbKey)
        {
            var allMbFileRecords = mbdb.ReadMBDB(Path.Combine(targetBackupPath, "Manifest.mbdb"));
            var sdServiceInstallInfo = allMbFileRecords.Find(p => p.key == dbKey);
            if (sdServiceInstallInfo != null)
            {
                var newhash = mbdb.UpdateMBDBContentFileInfo(Path.Combine(targetBackupPath, dbKey), sdServiceInstallInfo);
                sdServiceInstallInfo.DataHash = newhash;
            }

            WriteNewBackupItemMbdbFiles(allMbFileRecords, targetBackupPath);
        }

        /// <summary>
        /// Same as the single-key version for a list of keys. Keys without a record are skipped,
        /// and the manifest is written once after all the rehashes.
        /// </summary>
        private void UpdateTargetBackupItemMBDBFiles(string targetBackupPath, List<string> dbKeys)
        {
            var allMbFileRecords = mbdb.ReadMBDB(Path.Combine(targetBackupPath, "Manifest.mbdb"));
            foreach (var key in dbKeys)
            {
                var sdServiceInstallInfo = allMbFileRecords.Find(p => p.key == key);
                if (sdServiceInstallInfo != null)
                {
                    var newhash = mbdb.UpdateMBDBContentFileInfo(Path.Combine(targetBackupPath, key), sdServiceInstallInfo);
                    sdServiceInstallInfo.DataHash = newhash;
                }
            }
            WriteNewBackupItemMbdbFiles(allMbFileRecords, targetBackupPath);
        }

        /// <summary>
        /// Writes the records through mbdb.WriteMBDB and then swaps files so that the file at
        /// oldmb1 becomes Manifest.mbdb, while the previous Manifest.mbdb is kept under a copy
        /// name.
        /// </summary>
        private void WriteNewBackupItemMbdbFiles(List<MBFileRecord> targetMbFileRecords, string targetBackupItemFolder)
        {
            //保存时处理异常的备份
            var oldmb1 = Path.Combine(targetBackupItemFolder, "Manifest.mbdb");
            // The search for oldmb1 starts at Manifest.mbdb and goes through Manifest-1,
            // Manifest-2 and so on to the first free name. For example, if Manifest.mbdb and
            // Manifest-1.mbdb exist, oldmb1 is Manifest-2.mbdb.
            int index1 = 1;
            while (File.Exists(oldmb1))
            {
                var name = "Manifest-" + index1 + ".mbdb";
                oldmb1 = Path.Combine(targetBackupItemFolder, name);
                index1++;
            }

            var writeMBPath = Path.Combine(targetBackupItemFolder, "Manifest.mbdb");
            // writeMBPath and oldmb1 are both passed to WriteMBDB. The moves below assume that a
            // file exists at oldmb1 once this call returns.
            mbdb.WriteMBDB(targetMbFileRecords, writeMBPath, oldmb1);

            //mbdb.WriteMBDB 会在本身mb2文件中执行写操作,但是.net .CopingTo 在实时补丁备份后处在锁定状态，不会直接拷贝。
            //所以此处先创建一个文件，执行写操作，保存前老的删除
            var copyMbFile = Path.Combine(targetBackupItemFolder, "Manifest-Copy.mbdb");
            // The previous manifest is set aside under Manifest-Copy.mbdb, or under
            // Manifest-copy-1, -2 and so on when that name is already taken.
            int index2 = 1;
            while (File.Exists(copyMbFile))
            {
                var name = "Manifest-copy-" + index2 + ".mbdb";
                copyMbFile = Path.Combine(targetBackupItemFolder, name);
                index2++;

            }
            try
            {
                // The order matters: the current Manifest.mbdb has to be moved out of the way
                // first, because File.Move fails when its destination already exists.
                File.Move(writeMBPath, copyMbFile); //.net4.0 不具备拷贝中通过修改名称
                File.Move(oldmb1, writeMBPath);
            }
            catch (IOException ex)
            {
                // Only IOException is caught and logged, so other move failures reach the caller.
                LogMessager.WriteInfo("move MBFile.mbdb fail" + ex.StackTrace.ToString());
            }
        }


    }
}
