/*
 * Copies records from one SQLite backup database into the matching database of another backup, for
 * the data type chosen by MergeDBRecords. MergeDBRecords takes the lower iOS major version of the
 * two backups, resolves the source and target file paths, opens both connections, starts a
 * transaction on the target and hands off to one per-type merge method. Each merge method first
 * appends the source table's row ids to the caller's key list, then copies each row with its
 * dependent rows, keeping dictionaries that map source ids to the ids the target assigns so child
 * rows can point at their new parents. Contact merging returns such a map, which
 * MergeContactHeaders uses to copy image rows into the separate contact header database. After the
 * connections close, UpdateTargetBackupItemMBDBFile is called with the target backup path and the
 * merged file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;
using System.Data;
using System.IO;
using BriviTec.SysLog;

namespace GarbeVex
{
    /// <summary>
    /// Merging DB. 
    /// </summary>
    public partial class DBMergeTool
    {
        #region ContactHeader Merge
        /// <summary>
        /// Copies every ABThumbnailImage row of each merged contact into the target's
        /// ABThumbnailImage table, replacing record_id with the new target id. The dictionary key
        /// is the source person id and the value is the target person id. For example, the pair 12
        /// → 40 copies each source row with record_id 12 as a new row with record_id 40. Both
        /// commands come from MergeContactHeaders and are shared with MergeABThumbnailImage.
        /// </summary>
        private static void MergeABFullSizeImageTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, Dictionary<int, int> contactIDDict)
        {
            foreach (var item in contactIDDict)
            {
                // One query runs per contact; a contact with no image rows reads nothing and
                // inserts nothing.
                sourceCmd.CommandText = @"SELECT ROWID, record_id, format, derived_from_format, data FROM ABThumbnailImage where record_id=@record_id;";
                sourceCmd.Parameters.AddWithValue("@record_id", item.Key);

                using (var sourceReader = sourceCmd.ExecuteReader())
                {
                    while (sourceReader.Read())
                    {
                        // format, derived_from_format and data are passed through unchanged; only
                        // record_id is remapped.
                        targetCmd.CommandText = @"insert into ABThumbnailImage( record_id, format, derived_from_format, data ) 
                                                values( @record_id, @format, @derived_from_format, @data )";
                        targetCmd.Parameters.AddWithValue("@record_id", item.Value);
                        targetCmd.Parameters.AddWithValue("@format", sourceReader["format"]);
                        targetCmd.Parameters.AddWithValue("@derived_from_format", sourceReader["derived_from_format"]);
                        targetCmd.Parameters.AddWithValue("@data", sourceReader["data"]);

                        // ROWID is read but not inserted, so the target database numbers the
                        // copied rows itself.
                        targetCmd.ExecuteNonQuery();
                    }
                }
            }
        }
        /// <summary>
        /// Counterpart for the ABFullSizeImage table. It copies each merged contact's rows with
        /// their crop fields and image data, replacing record_id with the mapped target id. It runs
        /// after MergeABFullSizeImageTable on the same two commands and inside the same target
        /// transaction.
        /// </summary>
        private static void MergeABThumbnailImage(SqliteCommand sourceCmd, SqliteCommand targetCmd, Dictionary<int, int> contactIDDict)
        {
            foreach (var item in contactIDDict)
            {
                sourceCmd.CommandText = @"SELECT ROWID, record_id, crop_x, crop_y, crop_width, data FROM ABFullSizeImage where record_id=@record_id;";
                sourceCmd.Parameters.AddWithValue("@record_id", item.Key);

                using (var sourceReader = sourceCmd.ExecuteReader())
                {
                    while (sourceReader.Read())
                    {
                        // The crop values and data keep their source values; only the owning
                        // record id changes.
                        targetCmd.CommandText = @"insert into ABFullSizeImage( record_id, crop_x, crop_y, crop_width, data) 
                                                values( @record_id, @crop_x, @crop_y, @crop_width, @data)";
                        targetCmd.Parameters.AddWithValue("@record_id", item.Value);
                        targetCmd.Parameters.AddWithValue("@crop_x", sourceReader["crop_x"]);
                        targetCmd.Parameters.AddWithValue("@crop_y", sourceReader["crop_y"]);
                        targetCmd.Parameters.AddWithValue("@crop_width", sourceReader["crop_width"]);
                        targetCmd.Parameters.AddWithValue("@data", sourceReader["data"]);

                        targetCmd.ExecuteNonQuery();
                    }
                }
            }
        }
        #endregion
        #region bookmark db 

        /// <summary>
        /// Merges the bookmarks table. It first appends every source bookmark rowid to
        /// sourceTableKeyList, then copies each row through InsertBookmarkRecord and
        /// InsertBookmarkTitleWordsRecord. Only positive new ids go into BookmarkIDDict, which maps
        /// each source rowid to its target rowid. Once every row is copied, that map drives the
        /// fix-up of parent links, folder ancestor rows and the generation table. A single try
        /// block wraps the whole loop, so the first exception stops all remaining bookmarks and is
        /// only logged.
        /// </summary>
        private static void MergeBookmarkRecords(List<int> sourceTableKeyList, SqliteConnection sourceConn, SqliteConnection targetConn, string minIosVersion)
        {
            using (SqliteCommand cmd = new SqliteCommand(sourceConn))
            {
                cmd.CommandText = "select rowid from bookmarks";
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Keys are appended to the caller's list, so the caller sees the collected
                        // rowids afterwards, and any entries the list already held are processed
                        // as well.
                        sourceTableKeyList.Add(reader.GetInt32(0));
                    }
                }
            }
            if (sourceTableKeyList != null)
            {
                LogMessager.WriteInfo("----Step----:Merge bookmark start");
                using (SqliteCommand cmdSource = new SqliteCommand(sourceConn))
                {
                    using (SqliteCommand cmdTarget = new SqliteCommand(targetConn))
                    {
                        try
                        {
                            Dictionary<int, int> BookmarkIDDict = new Dictionary<int, int>();
                            foreach (var key in sourceTableKeyList)
                            {
                                // Rowids of zero or below are skipped entirely.
                                if (key > 0)
                                {
                                    var newID = InsertBookmarkRecord(key, cmdSource, cmdTarget, minIosVersion);
                                    if (newID > 0)
                                    {
                                        BookmarkIDDict.Add(key, newID);
                                    }
                                    // Title words are copied even when newID is not positive; only
                                    // the id map is restricted to positive ids.
                                    InsertBookmarkTitleWordsRecord(key, newID, cmdSource, cmdTarget, minIosVersion);
                                }
                            }
                            // These three steps run after the loop, so they work from the complete
                            // source-to-target map built from all copied bookmarks.
                            UpDateBookmarkParentColumn(BookmarkIDDict, cmdSource, cmdTarget);
                            InsertFolder_ancestorRecords(BookmarkIDDict, cmdTarget);
                            UpdateGenerationTable(cmdTarget);

                        }
                        catch (Exception ex)
                        {
                            // The error is logged and swallowed, so MergeDBRecords still commits
                            // whatever rows were inserted before the failure.
                            LogMessager.WriteInfo("----error----:Merge bookmark error:" + ex.StackTrace.ToString());
                        }
                    }
                }
            }
        }
        #endregion
        #region calendar db
        /// <summary>
        /// Merges the calendar database. After collecting every source CalendarItem rowid, it
        /// copies the lookup tables in dependency order: identity (except when the lower major is
        /// "5"), then store, then calendar, which needs the store map, then category. Each item is
        /// then inserted, and its new id is used to copy that item's child rows. Each item has its
        /// own try block, so a failing item is logged and the loop moves on to the next one.
        /// </summary>
        private static void MergeCalendarRecords(List<int> sourceTableKeyList, SqliteConnection sourceConn, SqliteConnection targetConn, string minIosVersion)
        {
            using (SqliteCommand cmd = new SqliteCommand(sourceConn))
            {
                cmd.CommandText = "select rowid from CalendarItem";
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        sourceTableKeyList.Add(reader.GetInt32(0));
                    }
                }
            }
            LogMessager.WriteInfo("----Step----:Merge calendar start");
            if (sourceTableKeyList != null)
            {
                using (SqliteCommand cmdSource = new SqliteCommand(sourceConn))
                {
                    using (SqliteCommand cmdTarget = new SqliteCommand(targetConn))
                    {
                        // The identity table is copied for every lower major other than "5".
                        if (minIosVersion != "5")
                        {
                            InsertIdentityTable(cmdSource, cmdTarget);
                        }

                        // Maps source store ids to target store ids; both InsertCalendarTable and
                        // InsertOccurrenceCacheRecord take this map.
                        Dictionary<int, int> storeIDDict = InsertStoreTable(cmdSource, cmdTarget, minIosVersion);

                        // Maps source calendar ids to target ids, so each item and each occurrence
                        // can be attached to its new calendar.
                        Dictionary<int, int> calendarIDDict = InsertCalendarTable(cmdSource, cmdTarget, storeIDDict, minIosVersion);

                        Dictionary<int, int> categoryIDDict = InsertCategoryTable(cmdSource, cmdTarget);

                        foreach (var key in sourceTableKeyList)
                        {
                            try
                            {
                                // newID is the target id of the copied item; every insert that
                                // follows uses it to link child rows back to the item.
                                int newID = InsertCalendarItemRecord(key, calendarIDDict, cmdSource, cmdTarget, minIosVersion);

                                // Scheduled task cache rows are copied only when the lower major
                                // is exactly "7" or "8".
                                if (minIosVersion == "7" || minIosVersion == "8")
                                {
                                    InsertScheduledTaskCacheRecord(key, newID, cmdSource, cmdTarget);
                                }

                                // Occurrences need both the calendar and store maps besides the
                                // item's new id.
                                InsertOccurrenceCacheRecord(key, newID, calendarIDDict, storeIDDict, cmdSource, cmdTarget);

                                InsertRecurrenceRecord(key, newID, cmdSource, cmdTarget);

                                InsertLocationRecord(key, newID, cmdSource, cmdTarget, minIosVersion);

                                InsertAlarmRecord(key, newID, cmdSource, cmdTarget, minIosVersion);

                                InsertCategoryLinkRecord(key, newID, cmdSource, cmdTarget, categoryIDDict);

                                InsertExceptionDateRecord(key, newID, cmdSource, cmdTarget);
                            }
                            catch (Exception ex)
                            {
                                // The exception is replaced by a log entry, so the remaining items
                                // and the outer commit still go ahead.
                                LogMessager.WriteInfo("----error----:Merge insert calendar error:" + ex.StackTrace.ToString());
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #region call history 

        /// <summary>
        /// Copies call history between backups whose major versions may differ. A major 8 source is
        /// read from ZCALLRECORD and any other source from the call table, with each row fetched by
        /// its key. Rows go into ZCALLRECORD only when both sides are major 8; otherwise they go
        /// into the call table using the column set of the chosen version. Afterwards, when the
        /// target is not major 8, each target call row is matched to a contact by the last four
        /// characters of its address, and its id column is set to that contact's record_id.
        /// </summary>
        private static void MergeCallHistoryRecords(List<int> sourceTableKeyList, SqliteConnection sourceConn, 
            SqliteConnection targetConn, string minIosVersion, string sourceIOSVersion, string targetIOSVersion, 
            string sourceBackupPath, string tagetBackupPath)
        {
            using (SqliteCommand cmd = new SqliteCommand(sourceConn))
            {
                // Only the major part of the version string is compared, so "8.1.2" reads
                // zcallrecord and "7.0" reads call.
                cmd.CommandText = sourceIOSVersion.Split(new char[] { '.' })[0] == "8" ? "select rowid from zcallrecord" : "select rowid from call";
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        sourceTableKeyList.Add(reader.GetInt32(0));
                    }
                }
            }
            // These hold the major versions as strings; for example, "8.4" becomes "8". The
            // switches below compare them against "5" to "8".
            var sourceVersion = sourceIOSVersion.Split(new char[] { '.' })[0].ToString();
            var targetVersion = targetIOSVersion.Split(new char[] { '.' })[0].ToString();
            if (sourceTableKeyList != null)
            {
                LogMessager.WriteInfo("----Step----:Merge call history start");
                using (SqliteCommand cmdTarget = new SqliteCommand(targetConn))
                {

                    using (SqliteCommand cmdSource = new SqliteCommand(sourceConn))
                    {
                        foreach (var key in sourceTableKeyList)
                        {
                            try
                            {
                                // The four SELECTs differ by source major: ZCALLRECORD for 8, then
                                // successively fewer call columns for 7, 6 and 5.
                                var sqlGetCallRecordItem = @"SELECT  Z_ENT, Z_OPT, ZANSWERED, ZCALLTYPE, ZDISCONNECTED_CAUSE, ZFACE_TIME_DATA, ZNUMBER_AVAILABILITY, ZORIGINATED, ZREAD, ZDATE, ZDURATION, ZADDRESS, ZDEVICE_ID, ZISO_COUNTRY_CODE, ZNAME, ZUNIQUE_ID FROM ZCALLRECORD where z_pk=@z_pk";
                                var sqlGetCall = @"SELECT  address, date, duration, flags, id, name, country_code, network_code, read, assisted, face_time_data, originalAddress, answered FROM call where rowid=@z_pk;";
                                var sqlGetCall_6 = @"SELECT  address, date, duration, flags, id, name, country_code, network_code, read, assisted, face_time_data, originalAddress FROM call where rowid=@z_pk;";
                                var sqlGetCall_others = @"SELECT  address, date, duration, flags, id, name, country_code, network_code FROM call where rowid=@z_pk;";

                                var sqlInsertCallRecordItem = @"insert into zcallrecord( Z_ENT, Z_OPT, ZANSWERED, ZCALLTYPE, ZDISCONNECTED_CAUSE, ZFACE_TIME_DATA, ZNUMBER_AVAILABILITY, ZORIGINATED, ZREAD, ZDATE, ZDURATION, ZADDRESS, ZDEVICE_ID, ZISO_COUNTRY_CODE, ZNAME, ZUNIQUE_ID)
                                                                     values( @Z_ENT, @Z_OPT, @ZANSWERED, @ZCALLTYPE, @ZDISCONNECTED_CAUSE, @ZFACE_TIME_DATA, @ZNUMBER_AVAILABILITY, @ZORIGINATED, @ZREAD, @ZDATE, @ZDURATION, @ZADDRESS, @ZDEVICE_ID, @ZISO_COUNTRY_CODE, @ZNAME, @ZUNIQUE_ID)";

                                // The three call inserts follow the same versions. The version 7
                                // form has read, assisted and answered, the version 6 form drops
                                // answered, and the last form keeps only address, date, duration,
                                // flags, id, name and network_code.
                                var sqlInsertCall = @"insert into call( address, date, duration, flags, id, name,  network_code, read, assisted,  answered) 
                                        values( @address, @date, @duration, @flags, @id, @name,  @network_code, @read, @assisted,  @answered )";

                                var sqlInsertCall6 = @"insert into call( address, date, duration, flags, id, name,  network_code, read, assisted) 
                                        values( @address, @date, @duration, @flags, @id, @name,  @network_code, @read, @assisted)";

                                var sqlInsertCallOthers = @"insert into call( address, date, duration, flags, id, name,  network_code) 
                                        values( @address, @date, @duration, @flags, @id, @name,  @network_code)";
                                // The SELECT is chosen by source major; the case strings match the
                                // values produced by the Split above.
                                switch (sourceVersion)
                                {
                                    case "8":
                                        cmdSource.CommandText = sqlGetCallRecordItem;
                                        break;
                                    case "7":
                                        cmdSource.CommandText = sqlGetCall;
                                        break;
                                    case "6":
                                        cmdSource.CommandText = sqlGetCall_6;
                                        break;
                                    case "5":
                                        cmdSource.CommandText = sqlGetCall_others;
                                        break;
                                }
                                // Every query has a @z_pk placeholder. The old call table
                                // queries match it against rowid.
                                cmdSource.Parameters.AddWithValue("@z_pk", key);

                                using (var sourceReader = cmdSource.ExecuteReader())
                                {
                                    while (sourceReader.Read())
                                    {
                                        // Major 8 to major 8 copies every ZCALLRECORD column
                                        // unchanged except ZDATE. For an older target, the fields
                                        // are mapped onto call columns.
                                        if (sourceVersion == "8")
                                        {
                                            if (targetVersion == "8")
                                            {
                                                cmdTarget.CommandText = sqlInsertCallRecordItem;

                                                cmdTarget.Parameters.AddWithValue("@Z_ENT", sourceReader["Z_ENT"]);
                                                cmdTarget.Parameters.AddWithValue("@Z_OPT", sourceReader["Z_OPT"]);
                                                cmdTarget.Parameters.AddWithValue("@ZANSWERED", sourceReader["ZANSWERED"]);
                                                cmdTarget.Parameters.AddWithValue("@ZCALLTYPE", sourceReader["ZCALLTYPE"]);
                                                cmdTarget.Parameters.AddWithValue("@ZDISCONNECTED_CAUSE", sourceReader["ZDISCONNECTED_CAUSE"]);
                                                cmdTarget.Parameters.AddWithValue("@ZFACE_TIME_DATA", sourceReader["ZFACE_TIME_DATA"]);
                                                cmdTarget.Parameters.AddWithValue("@ZNUMBER_AVAILABILITY", sourceReader["ZNUMBER_AVAILABILITY"]);
                                                cmdTarget.Parameters.AddWithValue("@ZORIGINATED", sourceReader["ZORIGINATED"]);
                                                cmdTarget.Parameters.AddWithValue("@ZREAD", sourceReader["ZREAD"]);
                                                // Column 9 is ZDATE in the ZCALLRECORD SELECT list.
                                                // A positive date is copied, while zero or a
                                                // negative date is stored as NULL; for example, 0.0
                                                // becomes NULL and 412345678.5 is kept.
                                                var value = sourceReader.GetDouble(9);
                                                if (value > 0)
                                                {
                                                    cmdTarget.Parameters.AddWithValue("@ZDATE", value);
                                                }
                                                else
                                                {
                                                    cmdTarget.Parameters.AddWithValue("@ZDATE", DBNull.Value);
                                                }
                                                cmdTarget.Parameters.AddWithValue("@ZDURATION", sourceReader["ZDURATION"]);
                                                cmdTarget.Parameters.AddWithValue("@ZADDRESS", sourceReader["ZADDRESS"]);
                                                cmdTarget.Parameters.AddWithValue("@ZDEVICE_ID", sourceReader["ZDEVICE_ID"]);
                                                cmdTarget.Parameters.AddWithValue("@ZISO_COUNTRY_CODE", sourceReader["ZISO_COUNTRY_CODE"]);
                                                cmdTarget.Parameters.AddWithValue("@ZNAME", sourceReader["ZNAME"]);
                                                cmdTarget.Parameters.AddWithValue("@ZUNIQUE_ID", sourceReader["ZUNIQUE_ID"]);
                                            }
                                            else
                                            {
                                                // to version fire:7, firmware:6, et al
                                                if (targetVersion == "7")
                                                {
                                                    // In this branch the insert form follows the target
                                                    // major, because the older target decides which call
                                                    // columns exist.
                                                    cmdTarget.CommandText = sqlInsertCall;
                                                }
                                                if (targetVersion == "6")
                                                {
                                                    cmdTarget.CommandText = sqlInsertCall6;
                                                }
                                                if (targetVersion == "5")
                                                {
                                                    cmdTarget.CommandText = sqlInsertCallOthers;
                                                }
                                                cmdTarget.Parameters.AddWithValue("@address", sourceReader["zaddress"]);
                                                // The date is read by ordinal as a double and copied
                                                // as is, without the positive check used for major 8
                                                // targets.
                                                cmdTarget.Parameters.AddWithValue("@date", sourceReader.GetDouble(9));
                                                cmdTarget.Parameters.AddWithValue("@duration", sourceReader["zduration"]);
                                                if (targetVersion == "6")
                                                {
                                                    // For a major 6 target, ZORIGINATED is converted
                                                    // into the flags value: 0 becomes 4 and 1 becomes 5.
                                                    // Any other value adds no @flags parameter.
                                                    int flag = Convert.ToInt32(sourceReader["zoriginated"]);
                                                    if (flag == 0)
                                                    {
                                                        cmdTarget.Parameters.AddWithValue("@flags", 4);
                                                    }
                                                    else
                                                    {
                                                        if (flag == 1)
                                                        {
                                                            cmdTarget.Parameters.AddWithValue("@flags", 5);
                                                        }
                                                    }
                                                }
                                                if (targetVersion == "7")
                                                {
                                                    // A major 7 target takes ZORIGINATED unchanged as
                                                    // flags.
                                                    cmdTarget.Parameters.AddWithValue("@flags", sourceReader["zoriginated"]);
                                                }

                                                // No contact id is read from ZCALLRECORD, so id
                                                // starts as -1, and the contact pass at the end of
                                                // the method may overwrite it.
                                                cmdTarget.Parameters.AddWithValue("@id", -1);
                                                cmdTarget.Parameters.AddWithValue("@name", sourceReader["zname"]);
                                                // network_code is given the fixed string "00", since
                                                // the ZCALLRECORD SELECT reads no network code.
                                                cmdTarget.Parameters.AddWithValue("@network_code", "00");
                                                // read and assisted are bound only when the lower
                                                // major is not "5", matching the insert forms that
                                                // have those columns.
                                                if (minIosVersion != "5")
                                                {
                                                    cmdTarget.Parameters.AddWithValue("@assisted", 0);
                                                    cmdTarget.Parameters.AddWithValue("@read", sourceReader["zread"]);
                                                }
                                                if (targetVersion == "7")
                                                {
                                                    cmdTarget.Parameters.AddWithValue("@answered", sourceReader["zanswered"]);
                                                }
                                            }

                                        }
                                        else
                                        {
                                            var sourceVersionNum = Convert.ToInt32(sourceVersion);
                                            var targetVersionNum = Convert.ToInt32(targetVersion);

                                            // For a non-8 source, the insert form follows the
                                            // lower major. For example, source 6 and target 7 give
                                            // "6", and the version 6 insert is used.
                                            if (minIosVersion == "7")
                                            {
                                                cmdTarget.CommandText = sqlInsertCall;
                                            }
                                            if (minIosVersion == "6")
                                            {
                                                cmdTarget.CommandText = sqlInsertCall6;
                                            }
                                            if (minIosVersion == "5")
                                            {
                                                cmdTarget.CommandText = sqlInsertCallOthers;
                                            }

                                            // Values are copied by name from the source call row,
                                            // including the source's own contact id in id.
                                            cmdTarget.Parameters.AddWithValue("@address", sourceReader["address"]);
                                            cmdTarget.Parameters.AddWithValue("@date", sourceReader["date"]);
                                            cmdTarget.Parameters.AddWithValue("@duration", sourceReader["duration"]);
                                            cmdTarget.Parameters.AddWithValue("@flags", sourceReader["flags"]);
                                            cmdTarget.Parameters.AddWithValue("@id", sourceReader["id"]);

                                            cmdTarget.Parameters.AddWithValue("@name", sourceReader["name"]);
                                            cmdTarget.Parameters.AddWithValue("@country_code", sourceReader["country_code"]);
                                            cmdTarget.Parameters.AddWithValue("@network_code", sourceReader["network_code"]);
                                            // These columns exist only in the version 6 and 7
                                            // SELECTs. The source major is never below the lower
                                            // major, so a lower major other than "5" means the
                                            // source row has them.
                                            if (minIosVersion != "5")
                                            {
                                                cmdTarget.Parameters.AddWithValue("@read", sourceReader["read"]);
                                                cmdTarget.Parameters.AddWithValue("@assisted", sourceReader["assisted"]);
                                                cmdTarget.Parameters.AddWithValue("@face_time_data", sourceReader["face_time_data"]);
                                                cmdTarget.Parameters.AddWithValue("@originalAddress", sourceReader["originalAddress"]);
                                            }
                                            // With a lower major of "7" and a non-8 source, the
                                            // source must be major 7, whose SELECT includes
                                            // answered.
                                            if (minIosVersion == "7")
                                            {
                                                cmdTarget.Parameters.AddWithValue("@answered", sourceReader["answered"]);
                                            }


                                        }
                                        // One insert runs per source row and is shared by every
                                        // branch above.
                                        cmdTarget.ExecuteNonQuery();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failing row is logged and the next key is tried; rows already
                                // inserted stay in the open target transaction.
                                LogMessager.WriteInfo("----error----:Merge callhistory error:" + ex.StackTrace.ToString());
                            }
                        }

                        #region update contact id column in callhistory
                        // Holds target call rowid → contact record_id pairs. All pairs are
                        // collected before any update runs, so the reader on the call table is
                        // closed before cmdTarget is reused for the updates.
                        var dict = new Dictionary<int, int>();
                        // The contact id fix-up applies only to the old call table. When the
                        // target is major 8, it has no such table and this step is skipped.
                        if (targetVersion != "8")
                        {
                            // The contact database is opened from the target backup folder on its
                            // own connection, separate from the call history connections.
                            var tagetContactDBPath = System.IO.Path.Combine(tagetBackupPath, CONTACT_DB_NAME);
                            var conStr = "Data Source=" + tagetContactDBPath + ";Version=3;";
                            using (var conn = new Mono.Data.Sqlite.SqliteConnection(conStr))
                            {
                                conn.Open();
                                using (var sqlCmd = new SqliteCommand(conn))
                                {
                                    // Every call row in the target is scanned, including rows that
                                    // were there before this merge.
                                    cmdTarget.CommandText = "SELECT ROWID, address, id FROM call;";
                                    using (var sr = cmdTarget.ExecuteReader())
                                    {
                                        while (sr.Read())
                                        {
                                            // LIKE '%' || value matches any ABMultiValue value
                                            // ending in those characters. ExecuteScalar yields the
                                            // record_id of the first matching row, or null when
                                            // nothing matches.
                                            sqlCmd.CommandText = "SELECT record_id FROM ABMultiValue where value like '%' || @PhoneLastFour;";
                                            var number = sr["address"].ToString();
                                            var lastFour = "";
                                            // Addresses of four characters or fewer leave lastFour
                                            // empty and are skipped. For "0123456789" the suffix
                                            // is "6789", which matches any stored value ending in
                                            // 6789.
                                            if (number.Length > 4)
                                            {
                                                lastFour = number.Substring(number.Length - 4);
                                            }
                                            if (!string.IsNullOrEmpty(lastFour))
                                            {
                                                sqlCmd.Parameters.AddWithValue("@PhoneLastFour", lastFour);
                                                var resultObj = sqlCmd.ExecuteScalar();
                                                if (resultObj != null)
                                                {
                                                    // Call rowids are unique, so each call gets at most
                                                    // one entry.
                                                    dict.Add(sr.GetInt32(0), Convert.ToInt32(resultObj));
                                                }
                                            }
                                        }

                                    }
                                }
                            }

                            // Updates run only when at least one call matched a contact.
                            if (dict.Count > 0)
                            {
                                try
                                {
                                    foreach (var item in dict)
                                    {
                                        // Each update sets the contact id on one call row; a
                                        // SqliteException stops the remaining updates and is
                                        // logged.
                                        cmdTarget.CommandText = @"update call set id=@id where rowid=@rowid";
                                        cmdTarget.Parameters.AddWithValue("@rowid", item.Key);
                                        cmdTarget.Parameters.AddWithValue("@id", item.Value);
                                        cmdTarget.ExecuteNonQuery();
                                    }
                                }
                                catch (SqliteException ex)
                                {
                                    LogMessager.WriteInfo("----error----:Merge update callhistory contact id error" + ex.StackTrace.ToString());
                                }
                            }
                        }
                        #endregion
                    }
                }
            }
        }
        #endregion
        #region CalendarMerge
        #endregion

        #region ContactHeader DB  
        /// <summary>
        /// Copies image rows of merged contacts from the source contact header database into the
        /// target's. Both database files are found in the backup folders by CONTACT_HEADER_DB_NAME.
        /// contactIDDict (source person id → target person id, from MergeContactRecords) rewrites
        /// each record_id. The two table copies share one pair of commands and run in one
        /// transaction on the target header connection, committed after both finish. An exception
        /// from either leaves the transaction uncommitted, and it is rolled back when disposed.
        /// </summary>
        private static void MergeContactHeaders(Dictionary<int, int> contactIDDict, string sourceBackupPath, string targetBackupPath, string minIosVersion)
        {
            string dbSourcePath = System.IO.Path.Combine(sourceBackupPath, CONTACT_HEADER_DB_NAME);
            string dbTargetPath = System.IO.Path.Combine(targetBackupPath, CONTACT_HEADER_DB_NAME);
            var sourceConnStr = "Data Source=" + dbSourcePath + ";Version=3;";
            var targetConnStr = "Data Source=" + dbTargetPath + ";Version=3;";

            using (var sourceConn = new SqliteConnection(sourceConnStr))
            {

                sourceConn.Open();
                using (var targetConn = new SqliteConnection(targetConnStr))
                {
                    targetConn.Open();
                    using (SqliteCommand sourceCmd = new SqliteCommand(sourceConn))
                    {
                        using (SqliteCommand targetCmd = new SqliteCommand(targetConn))
                        {
                            // The transaction belongs to the target header connection, so both
                            // table copies commit together or not at all.
                            using (var tran = targetCmd.Connection.BeginTransaction())
                            {

                                //Merge ABFullSizeImage
                                MergeABFullSizeImageTable(sourceCmd, targetCmd, contactIDDict);

                                //Merge ABThumbnailImage
                                MergeABThumbnailImage(sourceCmd, targetCmd, contactIDDict);

                                //Other tables at present have no data.
                                //all done.Commit transaction.
                                tran.Commit();
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #region Contact Db
        /// <summary>
        /// Merging each of tables. 
        /// </summary>
        private static Dictionary<int, int> MergeContactRecords(List<int> sourceTableKeyList, SqliteConnection sourceConn, SqliteConnection targetConn, string minIosVersion)
        {
            // Maps each source ABPerson ROWID to the person id inserted into the target; the
            // caller passes it on to MergeContactHeaders.
            Dictionary<int, int> contactIDDict = new Dictionary<int, int>();
            using (SqliteCommand cmd = new SqliteCommand(sourceConn))
            {
                cmd.CommandText = "select ROWID from ABPerson";
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        sourceTableKeyList.Add(reader.GetInt32(0));
                    }
                }
            }
            LogMessager.WriteInfo("----Step----:Merge Contact start");
            if (sourceTableKeyList == null)
                return contactIDDict;
            using (SqliteCommand cmdSource = new SqliteCommand(sourceConn))
            {
                using (SqliteCommand cmdTarget = new SqliteCommand(targetConn))
                {
                    try
                    {
                        // The label and entry key tables are copied once, before any person. This
                        // gives source → target id maps that each person's multivalue rows are
                        // translated through.
                        Dictionary<int, int> ABMultiValueLabelIDDict = InsertABMutiValueLableTable(cmdSource, cmdTarget);

                        Dictionary<int, int> ABMultiValueEntryKeyDict = InsertABMutiValueEntryKeyTable(cmdSource, cmdTarget);

                        foreach (var key in sourceTableKeyList)
                        {
                            // Each person is inserted first, so its new id can be written into its
                            // multivalue rows; the multivalue id map then links the entry rows.
                            int personID = InsertABPersonTable(key, cmdSource, cmdTarget, minIosVersion);

                            Dictionary<int, int> ABMultiValueIDDict = InsertABMutiValueTable(key, personID, ABMultiValueLabelIDDict, cmdSource, cmdTarget, minIosVersion);

                            //insert into ABMultiValueEntry table. 
                            InsertABMutiValueEntryTable(cmdSource, cmdTarget, ABMultiValueIDDict, ABMultiValueEntryKeyDict);

                            // The pair is added only after the person's child rows are copied, so
                            // a person whose copy throws is left out of the map.
                            contactIDDict.Add(key, personID);
                        }

                        return contactIDDict;
                    }
                    catch (Exception ex)
                    {
                        // On an exception the loop stops and the map built so far is returned, so
                        // the header merge handles only the contacts completed before the failure.
                        LogMessager.WriteInfo("----Error----:merge contact error:" + ex.StackTrace.ToString());
                    }
                    return contactIDDict;
                }
            }
        }
        #endregion
        #region Message DB       
        #endregion

        #region Note db       
        #endregion

        #region VoiceMail db
        #endregion
        /// <summary>
        /// Merging records of source backup DB to target backup DB. To contact,message,callhistory,Cabndar etc.
        /// backupDatabaseType: Data type to merge (message, contact, note, callhistory, calendar, voicemail, bookmark)
        /// </summary>
        public static void MergeDBRecords(List<int> sourceTableKeyList, string sourceBackupPath, string targetBackupPath, string sourceIOSVersion, string targetIOSVersion, BackupDataBaseEnum backupDatabaseType)
        {
            // Holds the lower major version of the two backups as a string; every merge method
            // branches on it.
            string minIosVersion = "";
            string sourceDBPath = "";
            string targetDBPath = "";
            string backupDBFileName = "";
            string sourceConnStr;
            string targetConnStr;
            LogMessager.WriteInfo("----Step----:Merge start");
            //if we have different ios-version to merging backup records,we must cast it to which version is less than another one.
            int sourceVersionNum = Convert.ToInt32(sourceIOSVersion.Split(new char[] { '.' })[0].ToString());
            // A non-numeric major makes Convert.ToInt32 throw before any database is opened.
            int targetVersionNum = Convert.ToInt32(targetIOSVersion.Split(new char[] { '.' })[0].ToString());
            // The majors are compared as numbers and the lower one is kept as a string; equal
            // majors give the target's, which is the same value. For example, "7.1.2" and "8.0"
            // give 7 and 8, so minIosVersion is "7".
            minIosVersion = sourceVersionNum < targetVersionNum ? sourceIOSVersion.Split(new char[] { '.' })[0].ToString() : targetIOSVersion.Split(new char[] { '.' })[0].ToString();
            // Resolves both file paths and the name later passed to
            // UpdateTargetBackupItemMBDBFile; most types use the same file name on both sides.
            switch (backupDatabaseType)
            {
                case BackupDataBaseEnum.Message:
                    sourceDBPath = System.IO.Path.Combine(sourceBackupPath, MESSAGE_DB_NAME);
                    targetDBPath = System.IO.Path.Combine(targetBackupPath, MESSAGE_DB_NAME);
                    backupDBFileName = MESSAGE_DB_NAME;
                    break;
                case BackupDataBaseEnum.Contact:
                    sourceDBPath = System.IO.Path.Combine(sourceBackupPath, CONTACT_DB_NAME);
                    targetDBPath = System.IO.Path.Combine(targetBackupPath, CONTACT_DB_NAME);
                    backupDBFileName = CONTACT_DB_NAME;
                    break;
                case BackupDataBaseEnum.Note:
                    sourceDBPath = System.IO.Path.Combine(sourceBackupPath, NOTE_DB_NAME);
                    targetDBPath = System.IO.Path.Combine(targetBackupPath, NOTE_DB_NAME);
                    backupDBFileName = NOTE_DB_NAME;
                    break;
                case BackupDataBaseEnum.CallHistory:
                    {
                        // Call history may live in different files on each side. A major 8 source
                        // uses NEW_CALLHISTORY_DB_NAME and any other source uses
                        // OLD_CALLHISTORY_DB_NAME, and the target is chosen the same way.
                        // backupDBFileName is assigned twice, and the target's choice, assigned
                        // second, is the one kept.
                        if (sourceIOSVersion.Split(new char[] { '.' })[0].ToString() == "8")
                        {
                            sourceDBPath = System.IO.Path.Combine(sourceBackupPath, NEW_CALLHISTORY_DB_NAME);
                            backupDBFileName = NEW_CALLHISTORY_DB_NAME;
                        }
                        else
                        {
                            sourceDBPath = System.IO.Path.Combine(sourceBackupPath, OLD_CALLHISTORY_DB_NAME);
                            backupDBFileName = OLD_CALLHISTORY_DB_NAME;
                        }

                        if (targetIOSVersion.Split(new char[] { '.' })[0].ToString() == "8")
                        {
                            targetDBPath = System.IO.Path.Combine(targetBackupPath, NEW_CALLHISTORY_DB_NAME);
                            backupDBFileName = NEW_CALLHISTORY_DB_NAME;
                        }
                        else
                        {
                            targetDBPath = System.IO.Path.Combine(targetBackupPath, OLD_CALLHISTORY_DB_NAME);
                            backupDBFileName = OLD_CALLHISTORY_DB_NAME;
                        }
                        break;
                    }
                case BackupDataBaseEnum.Calendar:
                    sourceDBPath = System.IO.Path.Combine(sourceBackupPath, CALENDAR_DB_NAME);
                    targetDBPath = System.IO.Path.Combine(targetBackupPath, CALENDAR_DB_NAME);
                    backupDBFileName = CALENDAR_DB_NAME;
                    break;
                case BackupDataBaseEnum.VoiceMail:
                    sourceDBPath = System.IO.Path.Combine(sourceBackupPath, VOICE_DB_NAME);
                    targetDBPath = System.IO.Path.Combine(targetBackupPath, VOICE_DB_NAME);
                    backupDBFileName = VOICE_DB_NAME;
                    break;
                case BackupDataBaseEnum.Bookmark:
                    sourceDBPath = System.IO.Path.Combine(sourceBackupPath, BOOKMARK_DB_NAME);
                    targetDBPath = System.IO.Path.Combine(targetBackupPath, BOOKMARK_DB_NAME);
                    backupDBFileName = BOOKMARK_DB_NAME;
                    break;
            }
            sourceConnStr = "Data Source=" + sourceDBPath + ";Version=3;";
            targetConnStr = "Data Source=" + targetDBPath + ";Version=3;";
            LogMessager.WriteInfo("source conn str:" + sourceConnStr);
            LogMessager.WriteInfo("target conn str:" + targetConnStr);
            LogMessager.WriteInfo("min ios version:" + minIosVersion);
            //conn Source and target database
            using (var sourceConn = new SqliteConnection(sourceConnStr))
            {
                sourceConn.Open();
                using (var targetConn = new SqliteConnection(targetConnStr))
                {
                    targetConn.Open();

                    Dictionary<int, int> Contact_Id_Dict = new Dictionary<int, int>();
                    // One transaction on the target connection spans the whole merge of this type.
                    // It is committed once the chosen merge method returns, and merge methods that
                    // catch and log their own errors still let the commit happen with the rows
                    // they inserted.
                    using (var tran = targetConn.BeginTransaction())
                    {
                        switch (backupDatabaseType)
                        {
                            case BackupDataBaseEnum.Message:
                                {
                                    var srcIOSVersion = sourceIOSVersion.Split(new char[] { '.' })[0].ToString();
                                    var tgtIOSVersion = targetIOSVersion.Split(new char[] { '.' })[0].ToString();
                                    MergeSMSRecords(sourceTableKeyList, sourceConn, targetConn, minIosVersion,sourceBackupPath,targetBackupPath,srcIOSVersion,tgtIOSVersion);
                                    break;
                                }
                            case BackupDataBaseEnum.Contact:
                                {
                                    // The contact id map from the record merge feeds the header
                                    // merge, which opens its own connections to the contact header
                                    // databases.
                                    Contact_Id_Dict = MergeContactRecords(sourceTableKeyList, sourceConn, targetConn, minIosVersion);
                                    MergeContactHeaders(Contact_Id_Dict, sourceBackupPath, targetBackupPath, minIosVersion);
                                    // The header database is a separate file, so it gets its own
                                    // update call besides the one made with backupDBFileName at
                                    // the end.
                                    UpdateTargetBackupItemMBDBFile(targetBackupPath, CONTACT_HEADER_DB_NAME);
                                    break;
                                }
                            case BackupDataBaseEnum.Note:
                                {
                                    MergeNoteRecords(sourceTableKeyList, sourceConn, targetConn, minIosVersion);
                                    break;
                                }
                            case BackupDataBaseEnum.CallHistory:
                                {
                                    MergeCallHistoryRecords(sourceTableKeyList, sourceConn, targetConn, minIosVersion, sourceIOSVersion, targetIOSVersion, sourceBackupPath, targetBackupPath);
                                    // After the call history merge, the contact database file name
                                    // is also passed to UpdateTargetBackupItemMBDBFile.
                                    UpdateTargetBackupItemMBDBFile(targetBackupPath, CONTACT_DB_NAME);
                                    break;
                                }
                            case BackupDataBaseEnum.Calendar:
                                {
                                    MergeCalendarRecords(sourceTableKeyList, sourceConn, targetConn, minIosVersion);
                                    break;
                                }
                            case BackupDataBaseEnum.VoiceMail:
                                {
                                    MergeVoiceMailRecords(sourceTableKeyList, sourceConn, targetConn, minIosVersion);
                                    break;
                                }
                            case BackupDataBaseEnum.Bookmark:
                                {
                                    MergeBookmarkRecords(sourceTableKeyList, sourceConn, targetConn, minIosVersion);
                                    break;
                                }
                        }
                        // Commit is reached unless an exception escapes the chosen merge method.
                        tran.Commit();
                    }
                }
            }

            // This is called after all connections are disposed, with the file name resolved
            // above; for call history that is the target's file name.
            UpdateTargetBackupItemMBDBFile(targetBackupPath, backupDBFileName);
        }

    }
}
