/*
 * Copies SQLite tables row by row from a source database into a target database, and copies
 * message attachment files from one backup folder to another. Each table transfer runs ClearTable
 * on the target, points a shared source command at a SELECT and a shared target command at a
 * parameterized INSERT, then binds each row's columns by name and runs the insert. Most transfers
 * do this inside one target transaction that is committed after the last row. Where the schema
 * differs between iOS versions, the column list is chosen by comparing minIosVersion with the
 * MIN_IOS*_VERSION constants. The Bookmark, Calendar and CallHistory entry points open one command
 * per connection and run their table transfers in a fixed order on those two commands, so each
 * transfer sets both CommandText values before it reads.
 */
namespace GarbeVex
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Mono.Data.Sqlite;
    using LormeMex.Parsers.Backup;


    using BriviTec.SysLog;
    using System.Data;

    public partial class DBCloneTool
    {
        /// <summary>
        /// Copies each ZAUTHORIZATION row with its source Z_PK. No explicit transaction is opened
        /// here, so SQLite commits each insert on its own as it runs.
        /// </summary>
        private void TransferAccounts3ZAUTHORIZATIONTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            string sourceSql = "SELECT Z_PK, Z_ENT, Z_OPT, ZACCOUNTTYPE, ZBUNDLEID, ZGRANTEDPERMISSIONS, ZOPTIONS FROM ZAUTHORIZATION;";
            string targetSql = @"Insert into ZAUTHORIZATION(Z_PK, Z_ENT, Z_OPT, ZACCOUNTTYPE, ZBUNDLEID, ZGRANTEDPERMISSIONS, ZOPTIONS )
                                    values(@Z_PK, @Z_ENT, @Z_OPT, @ZACCOUNTTYPE, @ZBUNDLEID, @ZGRANTEDPERMISSIONS, @ZOPTIONS)";

            // ClearTable is given the same target command, so it runs before either CommandText
            // below is assigned.
            ClearTable(targetCmd, "ZAUTHORIZATION");

            sourceCmd.CommandText = sourceSql;
            targetCmd.CommandText = targetSql;
            // Rows are read one at a time, and each row is bound and inserted before the next Read
            // call.
            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    targetCmd.Parameters.AddWithValue("@Z_PK", reader["Z_PK"]);
                    targetCmd.Parameters.AddWithValue("@Z_ENT", reader["Z_ENT"]);
                    targetCmd.Parameters.AddWithValue("@Z_OPT", reader["Z_OPT"]);
                    targetCmd.Parameters.AddWithValue("@ZACCOUNTTYPE", reader["ZACCOUNTTYPE"]);
                    targetCmd.Parameters.AddWithValue("@ZBUNDLEID", reader["ZBUNDLEID"]);
                    targetCmd.Parameters.AddWithValue("@ZGRANTEDPERMISSIONS", reader["ZGRANTEDPERMISSIONS"]);
                    targetCmd.Parameters.AddWithValue("@ZOPTIONS", reader["ZOPTIONS"]);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Does the same column-for-column copy for ZDATACLASS, but every insert runs inside one
        /// target transaction, so all rows are committed together.
        /// </summary>
        private void TransferAccounts3ZDATACLASSTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            string sourceSql = "SELECT Z_PK, Z_ENT, Z_OPT, ZNAME FROM ZDATACLASS;";
            string targetSql = @"Insert into ZDATACLASS(Z_PK, Z_ENT,Z_OPT,ZNAME)
                                    values(@Z_PK, @Z_ENT ,@Z_OPT,@ZNAME)";
            ClearTable(targetCmd, "ZDATACLASS");
            sourceCmd.CommandText = sourceSql;
            targetCmd.CommandText = targetSql;
            // If an insert throws, Commit is never reached. Disposing the uncommitted transaction
            // then rolls back the rows inserted so far.
            using (SqliteTransaction sqliteTrans = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@Z_PK", reader["Z_PK"]);
                        targetCmd.Parameters.AddWithValue("@Z_ENT", reader["Z_ENT"]);
                        targetCmd.Parameters.AddWithValue("@Z_OPT", reader["Z_OPT"]);
                        targetCmd.Parameters.AddWithValue("@ZNAME", reader["ZNAME"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                sqliteTrans.Commit();
            }
        }

        /// <summary>
        /// Copies the backup files that match the given attachment paths from the source backup
        /// folder into the target folder. It also extends the target Manifest.mbdb record list with
        /// the records it adds. attachmentFIles holds the filenames gathered from the attachment
        /// table.
        /// </summary>
        private void TransferAttachmentFiles(List<string> attachmentFIles, string sourceBackupPath, string targetBackupPath)
        {
            LogMessager.WriteInfo("-----Step-----:Clone Message copy attachement files");

            // Collects the key of each record newly added to the target, with no duplicates. It
            // decides whether the manifests get rewritten at the end.
            List<string> keyList = new List<string>();
            // A null or empty list is logged and ends the method before either manifest is read.
            if (attachmentFIles == null || attachmentFIles.Count == 0)
            {
                LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            List<string> targetMBList;
            List<MBFileRecord> sourceMBList = mbdb.ReadMBDB(Path.Combine(sourceBackupPath, "Manifest.mbdb"));
            // mergeMBList starts as the target's existing records and grows as source records are
            // added to it.
            List<MBFileRecord> mergeMBList = mbdb.ReadMBDB(Path.Combine(targetBackupPath, "Manifest.mbdb"));

            // If the source manifest cannot be read as a list, nothing is copied and no manifest
            // is written.
            if (sourceMBList != null)
            {
                List<string> uniqueAttPathList = new List<string>();
                foreach (string item in attachmentFIles)
                {
                    // The first two characters of each entry are dropped before it is matched
                    // against record paths, so each entry must be at least two characters long.
                    GetUniquePath(uniqueAttPathList, item.Substring(2));
                }

                // This snapshot of target keys is taken once and is not updated in the loop.
                // Within one run, the File.Exists check is what stops a second copy of a key that
                // has already been copied.
                targetMBList = new List<string>();
                foreach (MBFileRecord item in mergeMBList)
                {
                    targetMBList.Add(item.key);
                }

                // Paths are processed in sorted order.
                foreach (string filePath in uniqueAttPathList.OrderBy(p => p).ToList())
                {
                    // A path matches records only by exact string equality with their Path, and
                    // one path can match several records.
                    List<MBFileRecord> mbList = sourceMBList.FindAll(p => { return filePath == p.Path; });
                    if (mbList != null)
                    {
                        foreach (MBFileRecord mbItem in mbList)
                        {
                            if (mbItem != null)
                            {
                                string sourcePath = Path.Combine(sourceBackupPath, mbItem.key);
                                string targetPath = Path.Combine(targetBackupPath, mbItem.key);

                                // A record is taken only when its key is neither listed in the
                                // target manifest nor present as a file in the target folder.
                                if (!targetMBList.Contains(mbItem.key) && !File.Exists(targetPath))
                                {
                                    if (!keyList.Contains(mbItem.key))
                                    {
                                        keyList.Add(mbItem.key);
                                    }
                                    // The record is appended before the copy is tried. Its entry
                                    // therefore stays in the merged list even when the source file
                                    // is missing or the copy throws.
                                    if (!mergeMBList.Contains(mbItem))
                                    {
                                        mergeMBList.Add(mbItem);
                                    }

                                    try
                                    {
                                        if (File.Exists(sourcePath))
                                        {
                                            // File.Copy is called without overwrite. The
                                            // File.Exists check above keeps this from hitting an
                                            // existing target file.
                                            File.Copy(sourcePath, targetPath);
                                        }
                                        else
                                        {
                                            LogMessager.WriteInfo("File not found in folder:" + sourcePath);
                                        }
                                    }
                                    catch (IOException ex)
                                    {
                                        // Only an IOException is caught and logged, so the
                                        // remaining records are still processed.
                                        LogMessager.WriteInfo("copy message attachment fail:" + ex.StackTrace.ToString());
                                    }
                                }
                            }
                        }
                    }
                }

                // The manifests are written only when at least one new key was recorded.
                if (keyList.Count > 0)
                {
                    // AddedMBList is the subset of merged records whose keys were added in this
                    // run. The full merged list and this subset go to the two writers in that
                    // order.
                    List<MBFileRecord> AddedMBList = mergeMBList.FindAll(p => { return keyList.Contains(p.key); });
                    WriteNewBackupItemMbdbFiles(mergeMBList, targetBackupPath);
                    UpdateAddedBackupFileRecord(targetBackupPath, AddedMBList);
                }
            }
        }

        /// <summary>
        /// Copies the message attachment table, using 12 columns for iOS 7 or 8 and 9 columns for
        /// iOS 6. Returns every non-empty filename it read, including filenames from rows whose
        /// insert failed.
        /// </summary>
        private List<string> TransferAttachmentTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("-----Step-----:Clone Message attachment table");
            List<string> retList = new List<string>();
            string sourceSql;
            string targetSql;

            ClearTable(targetCmd, "attachment");

            // sourceSql reads the three extra columns user_info, transfer_name and total_bytes.
            // The variable targetSql is also a SELECT, holding the nine-column version.
            sourceSql = "SELECT ROWID, guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing, user_info, transfer_name, total_bytes FROM attachment;";
            targetSql = @"SELECT ROWID, guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing FROM attachment;";
            //ios 7 ios 8
            string iOSSourceSql = @"Insert into attachment(ROWID, guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing, user_info, transfer_name, total_bytes) 
                                                        values(@ROWID,@guid,@created_date,@start_date,@filename,@uti,@mime_type,@transfer_state,@is_outgoing,@user_info,@transfer_name,@total_bytes)";
            string iOSTargetSql = @"Insert into attachment(ROWID, guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing) 
                                                        values(@ROWID,@guid,@created_date,@start_date,@filename,@uti,@mime_type,@transfer_state,@is_outgoing)";

            // The 12-column SELECT is paired with the 12-column INSERT in iOSSourceSql. If
            // minIosVersion matches none of the three constants, neither CommandText is set by
            // this method.
            if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
            {
                sourceCmd.CommandText = sourceSql;
                targetCmd.CommandText = iOSSourceSql;
            }
            if (minIosVersion == MIN_IOS6_VERSION)
            {
                sourceCmd.CommandText = targetSql;
                targetCmd.CommandText = iOSTargetSql;
            }
            using (SqliteTransaction sqlTrans = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@ROWID", reader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@guid", reader["guid"]);
                        targetCmd.Parameters.AddWithValue("@created_date", reader["created_date"]);
                        targetCmd.Parameters.AddWithValue("@start_date", reader["start_date"]);
                        targetCmd.Parameters.AddWithValue("@filename", reader["filename"]);
                        // A NULL filename comes back as DBNull, whose ToString is an empty string,
                        // so it is left out of retList.
                        string attFilePath = reader["filename"].ToString();
                        if (!string.IsNullOrEmpty(attFilePath))
                        {
                            retList.Add(attFilePath);
                        }
                        targetCmd.Parameters.AddWithValue("@uti", reader["uti"]);
                        targetCmd.Parameters.AddWithValue("@mime_type", reader["mime_type"]);
                        targetCmd.Parameters.AddWithValue("@transfer_state", reader["transfer_state"]);
                        targetCmd.Parameters.AddWithValue("@is_outgoing", reader["is_outgoing"]);
                        // The three extra parameters are bound only on the iOS 7 and 8 path, which
                        // matches the 12-column insert chosen above.
                        if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
                        {
                            targetCmd.Parameters.AddWithValue("@user_info", reader["user_info"]);
                            targetCmd.Parameters.AddWithValue("@transfer_name", reader["transfer_name"]);
                            targetCmd.Parameters.AddWithValue("@total_bytes", reader["total_bytes"]);
                        }
                        // A failed insert is logged and skipped. The rows that did succeed are
                        // still committed with the transaction.
                        try
                        {
                            targetCmd.ExecuteNonQuery();
                        }
                        catch (SqliteException ex)
                        {
                            LogMessager.WriteInfo("insert to attachment table fail:" + ex.StackTrace.ToString());
                        }
                    }
                }
                sqlTrans.Commit();
            }
            return retList;
        }

        /// <summary>
        /// Copies bookmark_title_words rows unchanged, using one transaction for every insert.
        /// </summary>
        private void TransferBookmark_title_wordsTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer bookmark_title_words table");
            ClearTable(targetCmd, "bookmark_title_words");

            sourceCmd.CommandText = "SELECT id, bookmark_id, word, word_index FROM bookmark_title_words;";
            targetCmd.CommandText = "insert into bookmark_title_words(id, bookmark_id, word, word_index )" +
            "values(@id, @bookmark_id, @word, @word_index )";

            using (SqliteTransaction sqlTrans = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@id", reader["id"]);
                        targetCmd.Parameters.AddWithValue("@bookmark_id", reader["bookmark_id"]);
                        targetCmd.Parameters.AddWithValue("@word", reader["word"]);
                        targetCmd.Parameters.AddWithValue("@word_index", reader["word_index"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                sqlTrans.Commit();
            }
        }

        /// <summary>
        /// Runs the bookmark transfers in order: bookmarks, then folder ancestors, then title
        /// words. All three share these two commands.
        /// </summary>
        private void TransferBookmarkDbTables(SqliteConnection sourceConn, SqliteConnection targetConn, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer Bookmark DB");
            using (SqliteCommand sourceCmd = new SqliteCommand(sourceConn))
            {
                using (SqliteCommand targetCmd = new SqliteCommand(targetConn))
                {
                    TransferBookmarksTable(sourceCmd, targetCmd, minIosVersion);
                    TransferFolderAncestorsTable(sourceCmd, targetCmd, minIosVersion);
                    TransferBookmark_title_wordsTable(sourceCmd, targetCmd, minIosVersion);
                }
            }
        }

        /// <summary>
        /// Copies the bookmarks table. It uses 29 columns for the iOS 7 and 8 constants, where
        /// syncable and web_filter_status exist, and 27 columns for iOS 6.
        /// </summary>
        private void TransferBookmarksTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer bookmarks table");
            string sourceSql = "SELECT id, special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status, syncable, web_filter_status FROM bookmarks;";
            string sourceSql6 = "SELECT id, special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status FROM bookmarks;";

            //syncable, web_filter_status in ios7 and after
            string targetSql = @"insert into bookmarks(id, special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status, syncable, web_filter_status )
                                        values(@id, @special_id, @parent, @type, @title, @url, @num_children, @editable, @deletable, @hidden, 
                                        @hidden_ancestor_count, @order_index, @external_uuid, @read, @last_modified, @server_id, @sync_key, 
                                        @sync_data, @added, @deleted, @extra_attributes, @local_attributes, @fetched_icon, @icon, 
                                        @dav_generation, @locally_added, @archive_status, @syncable, @web_filter_status )";
            //ios6
            string targetSql6 = @"insert into bookmarks(id, special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status )
                                        values(@id, @special_id, @parent, @type, @title, @url, @num_children, @editable, @deletable, @hidden, 
                                        @hidden_ancestor_count, @order_index, @external_uuid, @read, @last_modified, @server_id, @sync_key, 
                                        @sync_data, @added, @deleted, @extra_attributes, @local_attributes, @fetched_icon, @icon, 
                                        @dav_generation, @locally_added, @archive_status)";
            ClearTable(targetCmd, "bookmarks");
            // The iOS 8 and iOS 7 branches set the same pair of statements.
            if (minIosVersion == MIN_IOS8_VERSION)
            {
                sourceCmd.CommandText = sourceSql;
                targetCmd.CommandText = targetSql;
            }
            if (minIosVersion == MIN_IOS7_VERSION)
            {
                sourceCmd.CommandText = sourceSql;
                targetCmd.CommandText = targetSql;
            }
            if (minIosVersion == MIN_IOS6_VERSION)
            {
                sourceCmd.CommandText = sourceSql6;
                targetCmd.CommandText = targetSql6;
            }
            // minIosVersion must be a numeric string. Otherwise Convert.ToInt32 throws before the
            // transaction opens, and after ClearTable has already run.
            int iVer = Convert.ToInt32(minIosVersion);
            using (SqliteTransaction sqlTrans = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@id", reader["id"]);
                        targetCmd.Parameters.AddWithValue("@special_id", reader["special_id"]);
                        targetCmd.Parameters.AddWithValue("@parent", reader["parent"]);
                        targetCmd.Parameters.AddWithValue("@type", reader["type"]);
                        targetCmd.Parameters.AddWithValue("@title", reader["title"]);
                        targetCmd.Parameters.AddWithValue("@url", reader["url"]);
                        targetCmd.Parameters.AddWithValue("@num_children", reader["num_children"]);
                        targetCmd.Parameters.AddWithValue("@editable", reader["editable"]);
                        targetCmd.Parameters.AddWithValue("@deletable", reader["deletable"]);
                        targetCmd.Parameters.AddWithValue("@hidden", reader["hidden"]);
                        targetCmd.Parameters.AddWithValue("@hidden_ancestor_count", reader["hidden_ancestor_count"]);
                        targetCmd.Parameters.AddWithValue("@order_index", reader["order_index"]);
                        targetCmd.Parameters.AddWithValue("@external_uuid", reader["external_uuid"]);
                        targetCmd.Parameters.AddWithValue("@read", reader["read"]);
                        targetCmd.Parameters.AddWithValue("@last_modified", reader["last_modified"]);
                        targetCmd.Parameters.AddWithValue("@server_id", reader["server_id"]);
                        targetCmd.Parameters.AddWithValue("@sync_key", reader["sync_key"]);
                        targetCmd.Parameters.AddWithValue("@sync_data", reader["sync_data"]);
                        targetCmd.Parameters.AddWithValue("@added", reader["added"]);
                        targetCmd.Parameters.AddWithValue("@deleted", reader["deleted"]);
                        targetCmd.Parameters.AddWithValue("@extra_attributes", reader["extra_attributes"]);
                        targetCmd.Parameters.AddWithValue("@local_attributes", reader["local_attributes"]);
                        targetCmd.Parameters.AddWithValue("@fetched_icon", reader["fetched_icon"]);
                        targetCmd.Parameters.AddWithValue("@icon", reader["icon"]);
                        targetCmd.Parameters.AddWithValue("@dav_generation", reader["dav_generation"]);
                        targetCmd.Parameters.AddWithValue("@locally_added", reader["locally_added"]);
                        targetCmd.Parameters.AddWithValue("@archive_status", reader["archive_status"]);
                        // For a minIosVersion of "8", iVer is 8 and the test 8 >= 7 binds both
                        // extra parameters. For "6" the test fails and only the 27 shared
                        // parameters are bound.
                        if (iVer >= Convert.ToInt32("7"))
                        {
                            targetCmd.Parameters.AddWithValue("@syncable", reader["syncable"]);
                            targetCmd.Parameters.AddWithValue("@web_filter_status", reader["web_filter_status"]);
                        }
                        targetCmd.ExecuteNonQuery();
                    }
                }
                sqlTrans.Commit();
            }
        }


        /// <summary>
        /// Copies SQLite's AUTOINCREMENT counters by name, replacing whatever counters the target
        /// holds at that point.
        /// </summary>
        private void TransferCalendarSqlite_sequenceTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer sqlite_sequence table");
            ClearTable(targetCmd, "sqlite_sequence");
            sourceCmd.CommandText = "SELECT name, seq FROM sqlite_sequence;";
            targetCmd.CommandText = "insert into sqlite_sequence(name, seq) values(@name,@seq)";
            using (SqliteTransaction sqlTrans = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@name", reader["name"]);
                        targetCmd.Parameters.AddWithValue("@seq", reader["seq"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                sqlTrans.Commit();
            }
        }

        /// <summary>
        /// Runs every calendar table transfer on one shared pair of commands. The schedule cache
        /// table is included only when minIosVersion is the iOS 7 or iOS 8 constant.
        /// </summary>
        private void TransferCalendarTables(SqliteConnection sourceConn, SqliteConnection targetConn, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer Calendar DB");
            using (SqliteCommand sourceCmd = new SqliteCommand(sourceConn))
            {
                using (SqliteCommand targetCmd = new SqliteCommand(targetConn))
                {
                    TransferStoreTable(sourceCmd, targetCmd, minIosVersion);
                    TransCalendarTable(sourceCmd, targetCmd, minIosVersion);
                    TransCalendarChanges(sourceCmd, targetCmd, minIosVersion);
                    TransCalendarItemTable(sourceCmd, targetCmd, minIosVersion);
                    TransCalendarItemChangesTable(sourceCmd, targetCmd, minIosVersion);
                    TransferNotificationTable(sourceCmd, targetCmd, minIosVersion);
                    TransferNotificationChangesTable(sourceCmd, targetCmd, minIosVersion);
                    TransAlarmTable(sourceCmd, targetCmd, minIosVersion);
                    TransAlarmChangesTable(sourceCmd, targetCmd, minIosVersion);
                    TransCalendarAttachmentsTable(sourceCmd, targetCmd, minIosVersion);
                    TransCalendarAttachmentChangesTable(sourceCmd, targetCmd, minIosVersion);
                    TransferCategoryTable(sourceCmd, targetCmd, minIosVersion);
                    TransferCategoryLinkTable(sourceCmd, targetCmd, minIosVersion);
                    TransferEventActionTable(sourceCmd, targetCmd, minIosVersion);
                    TransferEventActionChanges(sourceCmd, targetCmd, minIosVersion);
                    TransferExceptionDateTable(sourceCmd, targetCmd, minIosVersion);
                    TransferIdentityTable(sourceCmd, targetCmd, minIosVersion);
                    TransferLocationTable(sourceCmd, targetCmd, minIosVersion);
                    TransferOccurenceCacheTable(sourceCmd, targetCmd, minIosVersion);
                    TransferOccurenceCacheDays(sourceCmd, targetCmd, minIosVersion);
                    TransferParticipantTable(sourceCmd, targetCmd, minIosVersion);
                    TransferParticipantChangesTable(sourceCmd, targetCmd, minIosVersion);
                    TransferRecurrenceTable(sourceCmd, targetCmd, minIosVersion);
                    TransferRecurrenceChangesTable(sourceCmd, targetCmd, minIosVersion);
                    TransferResourceChangesTable(sourceCmd, targetCmd, minIosVersion);
                    if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
                    {
                        TransferScheduleTashCacheTable(sourceCmd, targetCmd, minIosVersion);
                    }

                    TransferShareeTable(sourceCmd, targetCmd, minIosVersion);
                    TransferShareeChangesTable(sourceCmd, targetCmd, minIosVersion);

                    // This runs last. Inserting explicit ids into AUTOINCREMENT tables can update
                    // the target's sqlite_sequence, so copying it after all other tables leaves
                    // the source counters in place.
                    TransferCalendarSqlite_sequenceTable(sourceCmd, targetCmd, minIosVersion);
                }
            }
        }

        /// <summary>
        /// Opens one command on each connection for the call history copy. Unlike the other entry
        /// points, it also passes both device iOS versions along.
        /// </summary>
        private void TransferCallHistoryTables(SqliteConnection sourceConn, SqliteConnection targetConn, string minIosVersion, string sourceIOSVersion, string targetIOSVersion)
        {

            LogMessager.WriteInfo("----Step----:Clone Transfer CallHistory DB");
            using (SqliteCommand sourceCmd = new SqliteCommand(sourceConn))
            {
                using (SqliteCommand targetCmd = new SqliteCommand(targetConn))
                {
                    // The call table is the only table transferred for call history, and it alone
                    // receives the source and target iOS versions.
                    TransferCallTable(sourceCmd, targetCmd, minIosVersion, sourceIOSVersion, targetIOSVersion);
                }
            }
        }
    }

}
