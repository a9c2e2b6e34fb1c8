/*
 * Copies database contents between two iOS device backups and supports that copy with SQLite
 * helpers. CopyDBWhileCloneData compares the two iOS versions. It then either pushes the
 * user-selected databases from source to target and reports each result, or, when the comparison
 * returns true, transfers the unselected candidate databases with the two backups' roles
 * exchanged. The trigger helpers drop or recreate named triggers of the messages schema through a
 * caller's SqliteCommand and return negative codes on failure. The Trans* methods empty one
 * calendar table in the target and refill it from the source inside a transaction.
 * FilterRestoreAppRecord deletes matched app files from a backup and rewrites its manifest.
 */
using VelraLixModel.Clone;
using BriviTec;
using BriviTec.SysLog;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace GarbeVex
{
    public partial class DBCloneTool
    {
        private const string ACCOUNTS3_DB_NAME = "943624fd13e27b800cc6d9ce1100c22356ee365c";
        private const string ACCOUNTSEXIST_PLIST_NAME = "b9bbf00a7585f7118bb06be0ce521fe3be3d7a76";
        private const string BOOKMARK_DB_NAME = "d1f062e2da26192a6625d968274bfda8d07821e4";
        private const string CALENDAR_DB_NAME = "2041457d5fe04d39d0ab481178355df6781e6858";
        private const string CAMERAROLL_NAME = "12b144c0bd44f2b3dffd9186d3f9c05b917cee25";
        private const string CONTACT_DB_NAME = "31bb7ba8914766d4ba40d6dfb6113c8b614be442";
        private const string CONTACT_HEADER_DB_NAME = "cd6702cea29fe89cf280a76794405adb17f9a0ee";
        private const string ITUNESSTORE2_DB_NAME = "9143d986a77ab8cf5878e4e9ac80627477eb6674";
        private const string KVS_DB_NAME = "af0a461cff85322d0c029fedc42e7841ecbd5b9f";
        private const string MESSAGE_DB_NAME = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";
        /// <summary>
        /// Major iOS version numbers kept as strings, matching the string minIosVersion parameter
        /// that the table copiers take.
        /// </summary>
        private const string MIN_IOS5_VERSION = "5";
        private const string MIN_IOS6_VERSION = "6";
        private const string MIN_IOS7_VERSION = "7";
        private const string MIN_IOS8_VERSION = "8";
        private const string MOBIELGESTALT_PLIST_NAME = "13fcec800c483aa9cc21b0f0e731757ac0f2dea9";
        private const string NEW_CALLHISTORY_DB_NAME = "5a4935c78a5255723f707230a451d79c540d2741";
        private const string NOTE_DB_NAME = "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c";
        private const string OLD_CALLHISTORY_DB_NAME = "2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca";
        private const string OSTHERMALSTATUS_PLIST_NAME = "b5b73da26a6d2e9b8d702a31478ce35802e8985d";
        private const string PREFRENCES_PLIST_NAME = "8218978e4ab0a48035bb92653145a6be872ea858";
        private const string PROBE_PLIST_NAME = "cab0fbe1d07b5a8af69c5c7488a883550d95fb05";
        private const string VOICEMAIL_DB_NAME = "992df473bbb9e132f4b3b6e4d33f72171e97bc7a";
        private const string WIFI_PLIST_NAME = "ade0340f576ee14793c607073bd7e8e409af07a8";

        /// <summary>
        /// Raised once per selected database after its transfer, with that database and whether the
        /// transfer succeeded; only the branch that is not high-to-low raises it.
        /// </summary>
        public event CloneDataResultHandler CloneDataResultEvent;
        /// <summary>
        /// Raised with each unselected candidate database just before its transfer in the
        /// high-to-low branch; both events are null-checked before raising, so having no subscriber
        /// is allowed.
        /// </summary>
        public event MessageNotificationHandler MessageNotificationEvent;
        /// <summary>
        /// 去除 Clean_orphaned_attachments_Trigger触发器
        /// </summary>
        /// <param name="targetCmd"></param>
        /// <param name="isRemove"></param>
        /// <returns></returns>
        private int Clean_orphaned_attachments_Trigger(SqliteCommand targetCmd, bool isRemove)
        {
            // Result contract shared by the four trigger helpers: the value from ExecuteNonQuery
            // when the statement runs, or -1 when it throws. The exception is logged and not
            // rethrown, so a caller must check for -1 to know whether the trigger was really
            // dropped or created.
            int value = 0;
            StringBuilder stringBuilder = new StringBuilder();
            if (isRemove)
            {
                stringBuilder.Append("DROP TRIGGER clean_orphaned_attachments;");
                targetCmd.CommandText = stringBuilder.ToString();
            }
            else
            {
                // The recreated trigger deletes the attachment a removed message_attachment_join
                // row pointed to, but only when no other join row still references that
                // attachment_id.
                stringBuilder.Append("CREATE TRIGGER clean_orphaned_attachments AFTER DELETE ON message_attachment_join BEGIN     DELETE FROM attachment         WHERE attachment.ROWID = old.attachment_id     AND         (SELECT 1 from message_attachment_join WHERE attachment_id = old.attachment_id LIMIT 1) IS NULL; END;");
                targetCmd.CommandText = stringBuilder.ToString();
            }

            try
            {
                value = targetCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                value = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error, new string[0]);
            }
            return value;
        }

        /// <summary>
        /// 去除 Without deleting the "handles" triggger   clean_orphaned_handles2   为了messages库插入时更加快捷
        /// </summary>
        /// <param name="targetCmd"></param>
        /// <param name="isRemove"></param>
        /// <returns></returns>
        private int clean_orphaned_handles2_Trigger(SqliteCommand targetCmd, bool isRemove)
        {
            int value = 0;

            StringBuilder stringBuilder = new StringBuilder();
            if (isRemove)
            {
                stringBuilder.Append("DROP TRIGGER clean_orphaned_handles2;");
                targetCmd.CommandText = stringBuilder.ToString();
            }
            else
            {
                // The recreated trigger deletes a deleted message's handle row only when neither
                // chat_handle_join nor any remaining message still uses that handle_id; while it
                // is dropped, deletes from message leave handle rows in place.
                stringBuilder.Append("CREATE TRIGGER clean_orphaned_handles2 AFTER DELETE ON message BEGIN     DELETE FROM handle         WHERE handle.ROWID = old.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = old.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = old.handle_id LIMIT 1) IS NULL; END;");
                targetCmd.CommandText = stringBuilder.ToString();
            }

            try
            {
                value = targetCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                value = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error, new string[0]);
            }
            return value;
        }

        /// <summary>
        /// 去除触发器clear_message_has_attachments_Trigger
        /// </summary>
        /// <param name="targetCmd"></param>
        /// <param name="isRemove"></param>
        /// <returns></returns>
        private int clear_message_has_attachments_Trigger(SqliteCommand targetCmd, bool isRemove)
        {
            int value = 0;
            StringBuilder stringBuilder = new StringBuilder();
            if (isRemove)
            {
                stringBuilder.Append("DROP TRIGGER clear_message_has_attachments;");
                targetCmd.CommandText = stringBuilder.ToString();
            }
            else
            {
                // The recreated trigger resets message.cache_has_attachments to 0 once the last
                // message_attachment_join row for that message is deleted; while one join row
                // remains, the flag is left as is.
                stringBuilder.Append("CREATE TRIGGER clear_message_has_attachments AFTER DELETE ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 0     WHERE       message.ROWID = old.message_id       AND       (SELECT 1 from message_attachment_join WHERE message_id = old.message_id LIMIT 1) IS NULL; END;");
                targetCmd.CommandText = stringBuilder.ToString();
            }

            try
            {
                value = targetCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                value = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error, new string[0]);
            }
            return value;
        }

        /// <summary>
        /// Drops or recreates set_message_has_attachments with the same contract as the other
        /// trigger helpers: ExecuteNonQuery's result, or -1 after logging a failure.
        /// </summary>
        private int clear_set_message_has_attachments_Trigger(SqliteCommand targetCmd, bool isRemove)
        {
            int value = 0;
            StringBuilder stringBuilder = new StringBuilder();
            if (isRemove)
            {
                stringBuilder.Append("DROP TRIGGER set_message_has_attachments;");
                targetCmd.CommandText = stringBuilder.ToString();
            }
            else
            {
                // Insert-side counterpart of clear_message_has_attachments: each new
                // message_attachment_join row sets cache_has_attachments to 1 on its message, so
                // while this trigger is dropped, inserted join rows leave that flag unchanged.
                stringBuilder.Append("CREATE TRIGGER set_message_has_attachments AFTER INSERT ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 1     WHERE       message.ROWID = new.message_id; END;");
                targetCmd.CommandText = stringBuilder.ToString();
            }

            try
            {
                value = targetCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                value = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error, new string[0]);
            }
            return value;
        }

        /// <summary>
        /// 清空指定表，删除所有记录
        /// </summary>
        /// <param name="targetCmd"></param>
        /// <param name="tableName"></param>
        private void ClearTable(SqliteCommand targetCmd, string tableName)
        {
            // Deletes every row, since there is no WHERE clause. tableName is placed into the SQL
            // text as given, so it must name a table in the target database. Otherwise
            // ExecuteNonQuery throws, nothing here catches it, and the calling copy method stops
            // before its transaction begins.
            targetCmd.CommandText = "delete from " + tableName;
            targetCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 将克隆备份文件中的指定数据库复制到原备份目录的指定数据库中
        /// </summary>
        public void CopyDBWhileCloneData(CloneBaseModel cloneBaseModel)
        {
            // Candidate databases for the high-to-low path: CallHistory is included only when
            // IsBothIphone is true, followed by Message, Note, KVS, Itunesstore2 and Accounts3 in
            // that order.
            var needCloneSelectedDBs = new List<BackupDataBaseEnum>();
            if (cloneBaseModel.IsBothIphone)
            {
                needCloneSelectedDBs.Add(BackupDataBaseEnum.CallHistory);
            }

            needCloneSelectedDBs.Add(BackupDataBaseEnum.Message);
            needCloneSelectedDBs.Add(BackupDataBaseEnum.Note);
            needCloneSelectedDBs.Add(BackupDataBaseEnum.KVS);
            needCloneSelectedDBs.Add(BackupDataBaseEnum.Itunesstore2);
            needCloneSelectedDBs.Add(BackupDataBaseEnum.Accounts3);


            // Keeps the candidates the user did not select. For example, if SelectedBackupDBs
            // holds Message and Note, this list becomes KVS, Itunesstore2 and Accounts3, with
            // CallHistory first when both devices are iPhones. It is used only by the high-to-low
            // branch.
            var otherDBItems = new List<BackupDataBaseEnum>();
            foreach (var itemType in needCloneSelectedDBs)
            {
                if (!cloneBaseModel.SelectedBackupDBs.Contains(itemType))
                {
                    otherDBItems.Add(itemType);
                }
            }

            LogMessager.WriteInfo("-----------------start clone device database and system files-----------------------");
            LogMessager.WriteInfo("source version:" + cloneBaseModel.SourceIOSVersion + " target version:" + cloneBaseModel.TargetIOSVersion);

            // A null result means the versions could not be compared; the method then logs and
            // returns before any database is touched and before either event fires.
            bool? checkIsHighToLow = Utils.CheckCloneIsHighToLow(cloneBaseModel.SourceIOSVersion
                    , cloneBaseModel.TargetIOSVersion);

            if (checkIsHighToLow == null)
            {
                LogMessager.WriteInfo("Read Device iOS Version Error.");
                return;
            }

            // The major version is the text before the first dot: "7.1.2" gives 7 and "8" gives 8.
            // Convert.ToInt32 throws FormatException if that part is not numeric; this runs only
            // after the null check above.
            int sourceVersionHeader = Convert.ToInt32(cloneBaseModel.SourceIOSVersion
                .Split(new char[] { '.' })[0].ToString());
            int targetVersionHeader = Convert.ToInt32(cloneBaseModel.TargetIOSVersion
                .Split(new char[] { '.' })[0].ToString());
            // True selects the reverse path: selected databases are not transferred here at all,
            // and only the unselected candidates are processed.
            if (checkIsHighToLow.Value)
            {
                foreach (var s in otherDBItems)
                {
                    if (MessageNotificationEvent != null)
                    {
                        MessageNotificationEvent(s);
                    }
                    // Target path and version are passed in the first positions and the source
                    // ones second, the reverse of the call in the else branch, so the two backups
                    // swap roles for each listed database; the returned value is not reported.
                    TransferDbData(cloneBaseModel.TargetBackupPath, cloneBaseModel.SourceBackupPath, cloneBaseModel.TargetIOSVersion, cloneBaseModel.SourceIOSVersion, s);
                }
                // IndexOf returns -1 when CameraRoll is absent, so the camera roll update runs
                // only when the user did not select CameraRoll.
                if (cloneBaseModel.SelectedBackupDBs.IndexOf(BackupDataBaseEnum.CameraRoll) < 0)
                {
                    UpdateCameraRollBackupData(cloneBaseModel.SourceBackupPath, cloneBaseModel.TargetBackupPath, 0, false);
                }
            }
            else
            {
                // Transfers in the order the user's list holds them and raises
                // CloneDataResultEvent after each, so listeners learn per-database success; a
                // false result does not stop the loop.
                foreach (var s in cloneBaseModel.SelectedBackupDBs)
                {
                    bool isSuccess = TransferDbData(cloneBaseModel.SourceBackupPath, cloneBaseModel.TargetBackupPath, cloneBaseModel.SourceIOSVersion, cloneBaseModel.TargetIOSVersion, s);
                    if (CloneDataResultEvent != null)
                    {
                        CloneDataResultEvent(s, isSuccess);
                    }
                }
                // Runs once after all selected databases are transferred, and only on this path;
                // the high-to-low path does not call it.
                UpdateDeviceSystemRecord(cloneBaseModel.TargetBackupPath, cloneBaseModel.SourceBackupPath, sourceDeviceName);//克隆DeviceSystemRecord文件                              
            }
            LogMessager.WriteInfo("-----------------end clone device database and system files-----------------------");
        }

        /// <summary>
        /// 取SMS触发器
        /// </summary>
        /// <param name="targetCmd"></param>
        private void CreateSMSTrigger(SqliteCommand targetCmd, int rel)
        {
            // rel is the value RemoveSMSTrigger returned, and each trigger is recreated only when
            // its drop was not the failing step. Rel -1 (first drop failed) recreates only
            // before_delete_attachment_files, rel -2 (second drop failed) recreates only
            // delete_attachment_files, and any other value recreates both.
            if (rel != -1)
            {
                StringBuilder createTrigger_fileb = new StringBuilder();
                // The trigger body calls delete_attachment_path, which is not a built-in SQLite
                // function; it must be registered on whichever connection later deletes attachment
                // rows, or those deletes fail when the trigger fires.
                createTrigger_fileb.Append("CREATE TRIGGER delete_attachment_files AFTER DELETE ON attachment BEGIN SELECT delete_attachment_path(old.filename); END;");

                try
                {
                    targetCmd.CommandText = createTrigger_fileb.ToString();
                    targetCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {

                    // Creation failures are logged and swallowed, so the second trigger is still
                    // attempted and the caller receives no error.
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error, new string[0]);
                }
            }
            if (rel != -2)
            {
                StringBuilder createTrigger_before_file = new StringBuilder();
                createTrigger_before_file.Append("CREATE TRIGGER before_delete_attachment_files BEFORE DELETE ON attachment BEGIN   SELECT before_delete_attachment_path(old.ROWID, old.guid); END;");
                try
                {
                    targetCmd.CommandText = createTrigger_before_file.ToString();
                    targetCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error, new string[0]);
                }

            }
        }

        /// <summary>
        /// 还原时过滤数据，清除备份中与指定应用相关的记录
        /// </summary>
        /// <param name="sourceBackupPath">备份数据路径</param>
        /// <param name="appKeys">应用标识列表</param>
        private void FilterRestoreAppRecord(string sourceBackupPath, List<string> appKeys)
        {
            // Without keys there is nothing to filter, and the backup is left untouched. The same
            // holds when the manifest is missing, reads as empty, or has no app domain outside
            // com.apple.
            if (appKeys == null || appKeys.Count == 0)
            {
                LogMessager.WriteInfo("target device does not exist apps.");
                return;
            }
            var manifestFileNameMbdbFilePath = Path.Combine(sourceBackupPath, "Manifest.mbdb");
            if (!File.Exists(manifestFileNameMbdbFilePath))
            {
                LogMessager.WriteInfo("get source backup manifest file failed. not find manifest!");
                return;
            }
            var srcManifestItems = mbdb.ReadMBDB(manifestFileNameMbdbFilePath);
            if (srcManifestItems == null || srcManifestItems.Count == 0)
            {
                LogMessager.WriteInfo("read source manifest file failed!");
                return;
            }
            // Counts only app domains outside the com.apple prefix. The list serves just as an
            // early-exit check; the matching below walks all manifest entries.
            var appDomainItems = srcManifestItems.FindAll(t => t.Domain.Contains("AppDomain-") && !t.Domain.Contains("AppDomain-com.apple"));
            if (appDomainItems == null || appDomainItems.Count == 0)
            {
                LogMessager.WriteInfo("restore device does not exist appdomain record.");
                return;
            }

            var diffAppKeys = new List<string>();
            // For each distinct Domain, the first app key contained in it is recorded. The key
            // itself, not the domain, is stored, and two domains containing the same key add it
            // twice; the second pass then finds nothing left to remove for that key.
            foreach (var item in srcManifestItems.GroupBy(t => t.Domain))
            {
                var key = appKeys.Find(a => item.Key.Contains(a));
                if (!string.IsNullOrEmpty(key))
                {
                    diffAppKeys.Add(key);
                }
            }

            if (diffAppKeys.Count == 0)
            {
                LogMessager.WriteInfo("not find filter app info.");
                return;
            }

            foreach (var key in diffAppKeys)
            {
                // Matching here is by exact equality with the stored key, so only a key equal to a
                // full Domain value selects records. FindAll returns a separate list, so removing
                // entries from srcManifestItems does not disturb this iteration.
                var mbFileItems = srcManifestItems.FindAll(s => s.Domain == key);
                if (mbFileItems != null && mbFileItems.Count > 0)
                {
                    for (int i = 0; i < mbFileItems.Count; i++)
                    {
                        // Each record's data file is named by its key under the backup folder; the
                        // manifest entry is removed even when that file is already absent.
                        var recordFile = Path.Combine(sourceBackupPath, mbFileItems[i].key);
                        if (File.Exists(recordFile))
                        {//清除应用具体数据文件，完全丢弃源备份数据
                            System.IO.File.Delete(recordFile);
                        }
                        //从mbdb中清除与该记录相关的信息
                        srcManifestItems.Remove(mbFileItems[i]);
                    }
                }
            }
            // Writes the reduced manifest back into the same backup folder, so later readers of
            // this backup see the entries without the removed app records.
            WriteNewBackupItemMbdbFiles(srcManifestItems, sourceBackupPath);
        }

        /// <summary>
        /// Adds filePath and then its parent folders to the list, cutting one '/' segment per
        /// recursion while the last '/' sits past index 16. For example,
        /// "Library/SMS/Attachments/ab/file.jpg" adds itself, then "Library/SMS/Attachments/ab"
        /// (last '/' at 26), then "Library/SMS/Attachments" (at 23); that string's last '/' is at
        /// 11, so recursion stops. filePath itself is added even if already present, while a parent
        /// already listed ends the walk.
        /// </summary>
        private void GetUniquePath(List<string> uniquePathDict, string filePath)
        {
            uniquePathDict.Add(filePath);
            int ind = -1;
            ind = filePath.LastIndexOf('/');
            if (ind > 16)
            {
                filePath = filePath.Substring(0, ind);
                if (!uniquePathDict.Contains(filePath))
                {
                    GetUniquePath(uniquePathDict, filePath);
                }
            }
        }

        private void RaiseTableMigrationFinishedEvent(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 去除SMS触发器
        /// </summary>
        /// <param name="targetCmd"></param>
        private int RemoveSMSTrigger(SqliteCommand targetCmd)
        {
            // Returns -1 if dropping delete_attachment_files fails, and in that case
            // before_delete_attachment_files is not attempted. Returns -2 if only the second drop
            // fails, otherwise the second ExecuteNonQuery result. CreateSMSTrigger reads these
            // codes to decide which triggers to recreate.
            int value = 0;

            StringBuilder destroyTrigger_fileb = new StringBuilder();
            destroyTrigger_fileb.Append("DROP TRIGGER delete_attachment_files;");
            try
            {
                targetCmd.CommandText = destroyTrigger_fileb.ToString();
                value = targetCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                value = -1;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error, new string[0]);
            }

            if (value >= 0)
            {
                StringBuilder destroyTrigger_before_fileb = new StringBuilder();
                destroyTrigger_before_fileb.Append("DROP TRIGGER before_delete_attachment_files;");
                try
                {
                    targetCmd.CommandText = destroyTrigger_before_fileb.ToString();
                    value = targetCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    value = -2;
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error, new string[0]);
                }
            }
            return value;
        }

        /// <summary>
        /// 重置自增长ID的值
        /// </summary>
        /// <param name="targetCmd"></param>
        /// <param name="tableName"></param>
        /// <param name="value"></param>
        private void ResetAutoIncrementValue(SqliteCommand targetCmd, string tableName, int value)
        {
            // sqlite_sequence holds the last AUTOINCREMENT value per table. SQLite gives the next
            // row one more than the larger of seq and the current highest ROWID, so value 500 with
            // highest ROWID 300 yields 501. If the table has no sqlite_sequence row, the update
            // changes nothing.
            targetCmd.CommandText = "update sqlite_sequence set seq=@value where name=@name";
            targetCmd.Parameters.AddWithValue("@value", value);
            targetCmd.Parameters.AddWithValue("@name", tableName);
            targetCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 迁移日历模块AlarmChanges表数据
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <param name="minIosVersion"></param>
        private void TransAlarmChangesTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer AlarmChanges table");
            // The target table is emptied before the copy, so afterwards it holds exactly the
            // source rows; this delete runs before the transaction below is opened.
            ClearTable(targetCmd, "AlarmChanges");
            // ROWID is not selected, so the target assigns fresh row ids to the copied change
            // records.
            sourceCmd.CommandText = "SELECT record, type, owner_id, external_id, store_id, calendar_id, UUID FROM AlarmChanges;";
            targetCmd.CommandText = "insert into AlarmChanges(record, type, owner_id, external_id, store_id, calendar_id, UUID) values(@record, @type, @owner_id, @external_id, @store_id, @calendar_id, @UUID )";
            // All inserts share one transaction on the target connection, committed only after the
            // reader is exhausted. If a read or insert throws, the using block disposes the
            // transaction uncommitted and those inserts are discarded.
            using (SqliteTransaction sqlT = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each source row's values are bound by name and written with one
                        // ExecuteNonQuery; reader values pass through unchanged, including DBNull
                        // for NULL columns.
                        targetCmd.Parameters.AddWithValue("@record", reader["record"]);
                        targetCmd.Parameters.AddWithValue("@type", reader["type"]);
                        targetCmd.Parameters.AddWithValue("@owner_id", reader["owner_id"]);
                        targetCmd.Parameters.AddWithValue("@external_id", reader["external_id"]);
                        targetCmd.Parameters.AddWithValue("@store_id", reader["store_id"]);
                        targetCmd.Parameters.AddWithValue("@calendar_id", reader["calendar_id"]);
                        targetCmd.Parameters.AddWithValue("@UUID", reader["UUID"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                sqlT.Commit();
            }
        }

        /// <summary>
        /// 迁移日历模块Alarm表数据
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <param name="minIosVersion"></param>
        private void TransAlarmTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer Alarm table");
            // Emptied first and then refilled with the source's own ROWIDs, so the copied Alarm
            // rows keep their source ids without colliding with old target rows.
            ClearTable(targetCmd, "Alarm");
            // Column order matters: trigger_date is ordinal 1 and acknowledgedDate is ordinal 13
            // in this SELECT, and the ordinal reads below depend on it.
            sourceCmd.CommandText = "SELECT ROWID, trigger_date, trigger_interval, type, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID, proximity, disabled, location_id, acknowledgedDate, default_alarm, orig_alarm_id FROM Alarm;";
            targetCmd.CommandText = @"insert into Alarm (ROWID, trigger_date, trigger_interval, type, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID, proximity, disabled, location_id, acknowledgedDate, default_alarm, orig_alarm_id)
                                        values(@ROWID, @trigger_date, @trigger_interval, @type, @owner_id, @external_id, @external_mod_tag, @external_id_tag, @external_rep,
                                        @UUID, @proximity, @disabled, @location_id, @acknowledgedDate, @default_alarm, @orig_alarm_id )";
            using (SqliteTransaction sqlT = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@ROWID", reader["ROWID"]);
                        // A NULL trigger_date is passed on as DBNull.Value; any other value is
                        // read with GetDouble and bound as a double, so 412345678.5 is written
                        // back as that same value. acknowledgedDate at ordinal 13 follows the same
                        // rule.
                        targetCmd.Parameters.AddWithValue("@trigger_date", DBNull.Value == reader.GetValue(1) ? reader.GetValue(1) : reader.GetDouble(1));
                        targetCmd.Parameters.AddWithValue("@trigger_interval", reader["trigger_interval"]);
                        targetCmd.Parameters.AddWithValue("@type", reader["type"]);
                        targetCmd.Parameters.AddWithValue("@owner_id", reader["owner_id"]);
                        targetCmd.Parameters.AddWithValue("@external_id", reader["external_id"]);
                        targetCmd.Parameters.AddWithValue("@external_mod_tag", reader["external_mod_tag"]);
                        targetCmd.Parameters.AddWithValue("@external_id_tag", reader["external_id_tag"]);
                        targetCmd.Parameters.AddWithValue("@external_rep", reader["external_rep"]);
                        targetCmd.Parameters.AddWithValue("@UUID", reader["UUID"]);
                        targetCmd.Parameters.AddWithValue("@proximity", reader["proximity"]);
                        targetCmd.Parameters.AddWithValue("@disabled", reader["disabled"]);
                        targetCmd.Parameters.AddWithValue("@location_id", reader["location_id"]);
                        targetCmd.Parameters.AddWithValue("@acknowledgedDate", DBNull.Value == reader.GetValue(13) ? reader.GetValue(13) : reader.GetDouble(13));
                        targetCmd.Parameters.AddWithValue("@default_alarm", reader["default_alarm"]);
                        targetCmd.Parameters.AddWithValue("@default_alarm", reader["default_alarm"]);
                        targetCmd.Parameters.AddWithValue("@orig_alarm_id", reader["orig_alarm_id"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // Commit makes the whole Alarm copy visible at once; without it the inserts are
                // discarded when the transaction is disposed.
                sqlT.Commit();
            }
        }

        /// <summary>
        /// 迁移日历模块AttachmentChanges表数据
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <param name="minIosVersion"></param>
        private void TransCalendarAttachmentChangesTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer AttachmentChanges table");
            ClearTable(targetCmd, "AttachmentChanges");
            // Same clear-then-refill pattern as AlarmChanges: no ROWID is copied, and rows are
            // inserted in reader order within one transaction.
            sourceCmd.CommandText = "SELECT record, type, owner_id, external_id, external_mod_tag, UUID, store_id, calendar_id FROM AttachmentChanges;";
            targetCmd.CommandText = "insert into AttachmentChanges(record, type, owner_id, external_id, external_mod_tag, UUID, store_id, calendar_id) values(@record, @type, @owner_id, @external_id, @external_mod_tag, @UUID, @store_id, @calendar_id )";
            using (SqliteTransaction sqlT = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@record", reader["record"]);
                        targetCmd.Parameters.AddWithValue("@type", reader["type"]);
                        targetCmd.Parameters.AddWithValue("@owner_id", reader["owner_id"]);
                        targetCmd.Parameters.AddWithValue("@external_id", reader["external_id"]);
                        targetCmd.Parameters.AddWithValue("@external_mod_tag", reader["external_mod_tag"]);
                        targetCmd.Parameters.AddWithValue("@UUID", reader["UUID"]);
                        targetCmd.Parameters.AddWithValue("@store_id", reader["store_id"]);
                        targetCmd.Parameters.AddWithValue("@calendar_id", reader["calendar_id"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                sqlT.Commit();
            }
        }

        /// <summary>
        /// 迁移日历模块Attachment表数据
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <param name="minIosVersion"></param>
        private void TransCalendarAttachmentsTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer Attachment table");
            ClearTable(targetCmd, "Attachment");
            // Copies every Attachment column, including data, and keeps source ROWIDs; values go
            // through as the reader returns them, so NULLs stay DBNull.
            sourceCmd.CommandText = "SELECT ROWID, owner_id, external_id, external_mod_tag, external_rep, url, UUID, data, format, is_binary, filename, local_url, file_size FROM Attachment;";
            targetCmd.CommandText = "insert into Attachment(ROWID, owner_id, external_id, external_mod_tag, external_rep, url, UUID, data, format, is_binary, filename, local_url, file_size) values(@ROWID, @owner_id, @external_id, @external_mod_tag, @external_rep, @url, @UUID, @data, @format, @is_binary, @filename, @local_url, @file_size)";
            using (SqliteTransaction sqlT = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@ROWID", reader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@owner_id", reader["owner_id"]);
                        targetCmd.Parameters.AddWithValue("@external_id", reader["external_id"]);
                        targetCmd.Parameters.AddWithValue("@external_mod_tag", reader["external_mod_tag"]);
                        targetCmd.Parameters.AddWithValue("@external_rep", reader["external_rep"]);
                        targetCmd.Parameters.AddWithValue("@url", reader["url"]);
                        targetCmd.Parameters.AddWithValue("@UUID", reader["UUID"]);
                        targetCmd.Parameters.AddWithValue("@data", reader["data"]);
                        targetCmd.Parameters.AddWithValue("@format", reader["format"]);
                        targetCmd.Parameters.AddWithValue("@is_binary", reader["is_binary"]);
                        targetCmd.Parameters.AddWithValue("@filename", reader["filename"]);
                        targetCmd.Parameters.AddWithValue("@local_url", reader["local_url"]);
                        targetCmd.Parameters.AddWithValue("@file_size", reader["file_size"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                sqlT.Commit();
            }
        }

        /// <summary>
        /// 迁移日历模块CalendarChanges表数据
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        /// <param name="minIosVersion"></param>
        private void TransCalendarChanges(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer CalendarChanges table");
            ClearTable(targetCmd, "CalendarChanges");
            // Same clear-then-refill pattern as the other change tables: ROWID is not copied, so
            // the target numbers these CalendarChanges rows itself.
            sourceCmd.CommandText = "SELECT record, type, store_id, flags, external_id, external_id_tag, UUID FROM CalendarChanges;";
            targetCmd.CommandText = "insert into CalendarChanges(record, type, store_id, flags, external_id, external_id_tag, UUID) values(@record, @type, @store_id, @flags, @external_id, @external_id_tag, @UUID )";
            using (SqliteTransaction sqlT = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@record", reader["record"]);
                        targetCmd.Parameters.AddWithValue("@type", reader["type"]);
                        targetCmd.Parameters.AddWithValue("@store_id", reader["store_id"]);
                        targetCmd.Parameters.AddWithValue("@flags", reader["flags"]);
                        targetCmd.Parameters.AddWithValue("@external_id", reader["external_id"]);
                        targetCmd.Parameters.AddWithValue("@external_id_tag", reader["external_id_tag"]);
                        targetCmd.Parameters.AddWithValue("@UUID", reader["UUID"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                sqlT.Commit();
            }
        }
    }
}
