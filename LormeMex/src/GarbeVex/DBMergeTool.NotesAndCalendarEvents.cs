/*
 * Copies notes and calendar data, and builds one message-group row, from a source SQLite database
 * into a target one. Each method reads through sourceCmd and writes through targetCmd. The version
 * string picks which column list is read and written, since older schemas lack some columns. After
 * an insert, the new row's id is found again by a natural key (guid, store name or owner) and
 * returned or applied, so child rows can point at it. Callers must therefore copy a note before
 * its body, and must have an event's new id before copying its recurrence, occurrence-cache or
 * task-cache rows.
 */
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace GarbeVex
{
    public partial class DBMergeTool
    {
        #region InsertRecord
        /// <summary>
        /// Copies the ZNOTE row whose Z_PK is item into the target and returns the new row's rowid,
        /// or -1 when the source row is missing or the new row cannot be found again. Only the
        /// strings "5", "6", "7" and "8" choose a query; "7" and "8" share one column list. The
        /// copied ZBODY still holds the source body id until InsertZNOTEBODYRecords, given the
        /// returned id, rewrites it.
        /// </summary>
        private static int InsertZNOTERecords(int item, SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIOSVersion)
        {
            int newNoteID = -1;
            // The version 7/8 list has ZEXTERNALSEQUENCENUMBER at index 6, which moves
            // ZCREATIONDATE and ZMODIFICATIONDATE to indexes 12 and 13.
            string sql7 = "SELECT  Z_ENT, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZEXTERNALFLAGS, ZEXTERNALSEQUENCENUMBER, ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE, ZAUTHOR, ZGUID, ZSERVERID, ZSUMMARY, ZTITLE FROM ZNOTE where Z_PK=@Z_PK;";
            // Without ZEXTERNALSEQUENCENUMBER, every later column sits one index lower, so the two
            // dates are at 11 and 12.
            string sql6 = "SELECT  Z_ENT, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZEXTERNALFLAGS,ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE, ZAUTHOR, ZGUID, ZSERVERID, ZSUMMARY, ZTITLE FROM ZNOTE where Z_PK=@Z_PK;";
            string sql5 = sql6;

            string insertsql7 = @"insert into ZNOTE( Z_ENT, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZEXTERNALFLAGS, ZEXTERNALSEQUENCENUMBER, ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE, ZAUTHOR, ZGUID, ZSERVERID, ZSUMMARY, ZTITLE)
                                        values( @Z_ENT, @Z_OPT, @ZCONTAINSCJK, @ZCONTENTTYPE, @ZDELETEDFLAG, @ZEXTERNALFLAGS, @ZEXTERNALSEQUENCENUMBER, @ZEXTERNALSERVERINTID,
                                        @ZINTEGERID, @ZISBOOKKEEPINGENTRY, @ZBODY, @ZSTORE, @ZCREATIONDATE, @ZMODIFICATIONDATE, @ZAUTHOR, @ZGUID, @ZSERVERID, @ZSUMMARY, @ZTITLE )";

            string insertsql6 = @"insert into ZNOTE( Z_ENT, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZEXTERNALFLAGS, ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE, ZAUTHOR, ZGUID, ZSERVERID, ZSUMMARY, ZTITLE)
                                        values( @Z_ENT, @Z_OPT, @ZCONTAINSCJK, @ZCONTENTTYPE, @ZDELETEDFLAG, @ZEXTERNALFLAGS, @ZEXTERNALSERVERINTID,
                                        @ZINTEGERID, @ZISBOOKKEEPINGENTRY, @ZBODY, @ZSTORE, @ZCREATIONDATE, @ZMODIFICATIONDATE, @ZAUTHOR, @ZGUID, @ZSERVERID, @ZSUMMARY, @ZTITLE )";
            string insertsql5 = insertsql6;

            if (minIOSVersion == "7" || minIOSVersion == "8")
                sourceCmd.CommandText = sql7;
            if (minIOSVersion == "6")
                sourceCmd.CommandText = sql6;
            if (minIOSVersion == "5")
                sourceCmd.CommandText = sql5;

            // The source row is picked by its key in the source database. The new key in the
            // target is assigned on insert and is not copied.
            sourceCmd.Parameters.AddWithValue("@Z_PK", item);
            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                // With no matching source row nothing is written, and the method returns -1.
                if (reader.Read())
                {

                    if (minIOSVersion == "7" || minIOSVersion == "8")
                        targetCmd.CommandText = insertsql7;
                    if (minIOSVersion == "6")
                        targetCmd.CommandText = insertsql6;
                    if (minIOSVersion == "5")
                        targetCmd.CommandText = insertsql5;

                    targetCmd.Parameters.AddWithValue("@Z_ENT", reader["Z_ENT"]);
                    targetCmd.Parameters.AddWithValue("@Z_OPT", reader["Z_OPT"]);
                    targetCmd.Parameters.AddWithValue("@ZCONTAINSCJK", reader["ZCONTAINSCJK"]);
                    targetCmd.Parameters.AddWithValue("@ZCONTENTTYPE", reader["ZCONTENTTYPE"]);
                    targetCmd.Parameters.AddWithValue("@ZDELETEDFLAG", reader["ZDELETEDFLAG"]);
                    targetCmd.Parameters.AddWithValue("@ZEXTERNALFLAGS", reader["ZEXTERNALFLAGS"]);
                    // This parameter is bound only when the 7/8 insert text, which names it, was
                    // chosen above.
                    if (minIOSVersion == "7" || minIOSVersion == "8")
                        targetCmd.Parameters.AddWithValue("@ZEXTERNALSEQUENCENUMBER", reader["ZEXTERNALSEQUENCENUMBER"]);
                    targetCmd.Parameters.AddWithValue("@ZEXTERNALSERVERINTID", reader["ZEXTERNALSERVERINTID"]);
                    targetCmd.Parameters.AddWithValue("@ZINTEGERID", reader["ZINTEGERID"]);
                    targetCmd.Parameters.AddWithValue("@ZISBOOKKEEPINGENTRY", reader["ZISBOOKKEEPINGENTRY"]);
                    // This is the source database's body id. It is a placeholder that the body
                    // copy later replaces with the target's id.
                    targetCmd.Parameters.AddWithValue("@ZBODY", reader["ZBODY"]);
                    targetCmd.Parameters.AddWithValue("@ZSTORE", reader["ZSTORE"]);

                    //这几个时间字段有可能为空保存为NULL时报错


                    if (minIOSVersion == "7" || minIOSVersion == "8")
                    {
                        // The indexes must match the 7/8 SELECT order. A NULL date is read as 0,
                        // and any value not above 0 is written as NULL. For example, 0 or -3 gives
                        // NULL, while 400000000.5 is copied as is.
                        double tempdate = reader.IsDBNull(12) ? 0 : reader.GetDouble(12);
                        if (tempdate > 0)
                            targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", tempdate);
                        else
                            targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", DBNull.Value);
                        tempdate = reader.IsDBNull(13) ? 0 : reader.GetDouble(13);
                        if (tempdate > 0)
                            targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE", tempdate);
                        else
                            targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE", DBNull.Value);

                    }
                    if (minIOSVersion == "6" || minIOSVersion == "5")
                    {
                        // The same rule applies with indexes shifted down by one for the 5/6
                        // column list.
                        double tempdate = reader.IsDBNull(11) ? 0 : reader.GetDouble(11);
                        if (tempdate > 0)
                            targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", tempdate);
                        else
                            targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", DBNull.Value);
                        tempdate = reader.IsDBNull(12) ? 0 : reader.GetDouble(12);
                        if (tempdate > 0)
                            targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE", tempdate);
                        else
                            targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE", DBNull.Value);

                    }
                    targetCmd.Parameters.AddWithValue("@ZAUTHOR", reader["ZAUTHOR"]);
                    targetCmd.Parameters.AddWithValue("@ZGUID", reader["ZGUID"]);
                    targetCmd.Parameters.AddWithValue("@ZSERVERID", reader["ZSERVERID"]);
                    targetCmd.Parameters.AddWithValue("@ZSUMMARY", reader["ZSUMMARY"]);
                    targetCmd.Parameters.AddWithValue("@ZTITLE", reader["ZTITLE"]);
                    // The command text is replaced right after this call, so the insert must run
                    // before the lookup is set up.
                    targetCmd.ExecuteNonQuery();

                    // The new rowid is found by the copied guid. If several target notes share
                    // that guid, the first row returned is used.
                    targetCmd.CommandText = @"select rowid from znote where zguid=@zguid";
                    targetCmd.Parameters.AddWithValue("@zguid", reader["zguid"]);
                    object obj = targetCmd.ExecuteScalar();
                    // A null scalar leaves newNoteID at -1, which the caller receives.
                    if (obj != null)
                        newNoteID = Convert.ToInt32(obj);

                }
            }

            return newNoteID;

        }


        /// <summary>
        /// Copies the ZNOTEBODY row that the source note item points to through its ZBODY. The copy
        /// is owned by newNoteID, and that note's zbody is then pointed at the new body. It needs
        /// the id returned by InsertZNOTERecords, and it writes nothing when the source note has no
        /// matching body.
        /// </summary>
        private static void InsertZNOTEBODYRecords(int item, int newNoteID, SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            // The subquery follows the source note's ZBODY, so the body is found from the note and
            // not by its own key.
            string sql7 = @"SELECT Z_PK, Z_ENT, Z_OPT, ZOWNER, ZCONTENT, ZEXTERNALCONTENTREF, ZEXTERNALREPRESENTATION FROM ZNOTEBODY where z_pk in(select zbody from znote where z_pk=@z_pk);";

            sourceCmd.CommandText = sql7;
            sourceCmd.Parameters.AddWithValue("@z_pk", item);
            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    // Z_PK is left out of the insert column list, so the target assigns a fresh
                    // key to the body.
                    targetCmd.CommandText = @"insert into ZNOTEBODY( Z_ENT, Z_OPT, ZOWNER, ZCONTENT, ZEXTERNALCONTENTREF, ZEXTERNALREPRESENTATION)
                values( @Z_ENT, @Z_OPT, @ZOWNER, @ZCONTENT, @ZEXTERNALCONTENTREF, @ZEXTERNALREPRESENTATION )";
                    targetCmd.Parameters.AddWithValue("@Z_PK", reader["Z_PK"]);
                    targetCmd.Parameters.AddWithValue("@Z_ENT", reader["Z_ENT"]);
                    targetCmd.Parameters.AddWithValue("@Z_OPT", reader["Z_OPT"]);
                    // The owner is the note's new target id, not the source owner. This is what
                    // lets the body be found again by owner below.
                    targetCmd.Parameters.AddWithValue("@ZOWNER", newNoteID);
                    targetCmd.Parameters.AddWithValue("@ZCONTENT", reader["ZCONTENT"]);
                    targetCmd.Parameters.AddWithValue("@ZEXTERNALCONTENTREF", reader["ZEXTERNALCONTENTREF"]);
                    targetCmd.Parameters.AddWithValue("@ZEXTERNALREPRESENTATION", reader["ZEXTERNALREPRESENTATION"]);
                    targetCmd.ExecuteNonQuery();

                    // The new body is found by its owner. Convert.ToInt32 turns a null result into
                    // 0.
                    targetCmd.CommandText = @"select z_pk from znotebody where ZOWNER=@zowner";
                    targetCmd.Parameters.AddWithValue("@zowner", newNoteID);
                    int newbodyid = Convert.ToInt32(targetCmd.ExecuteScalar());

                    // This last step ties the note to its body in the target and replaces the
                    // source body id copied into ZBODY.
                    targetCmd.CommandText = @"update znote set zbody=@zbody where z_pk=@z_pk";
                    targetCmd.Parameters.AddWithValue("@zbody", newbodyid);
                    targetCmd.Parameters.AddWithValue("@z_pk", newNoteID);
                    targetCmd.ExecuteNonQuery();

                }

            }



        }

        /// <summary>
        /// Maps every source Store rowid to a target Store rowid and returns the map, keyed by
        /// source rowid. A source store whose name already exists in the target reuses that row.
        /// Otherwise the store is inserted and its new rowid is looked up by name. Unlike the note
        /// copy, "8" has its own column list here.
        /// </summary>
        private static Dictionary<int, int> InsertStoreTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            // Version 8 adds the two event-private-value columns to the version 7 list. Versions 5
            // and 6 read only the first nine columns.
            string sql8 = "SELECT ROWID, name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags, creator_bundle_id, creator_code_signing_identity, only_creator_can_modify, external_mod_tag,preferred_event_private_value,strictest_event_private_value FROM Store;";
            string sql7 = "SELECT ROWID, name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags, creator_bundle_id, creator_code_signing_identity, only_creator_can_modify, external_mod_tag FROM Store;";
            string sql6 = "SELECT ROWID, name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags FROM Store;";
            string sql5 = sql6;
            //如果数据库里没找到对应的store则插入，然后找到id
            string insertsql8 = @"insert into store( name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags, creator_bundle_id, creator_code_signing_identity, only_creator_can_modify, external_mod_tag,preferred_event_private_value,strictest_event_private_value) 
                                     values( @name, @default_alarm_offset, @type, @constraint_path, @disabled, @external_id, @persistent_id, @flags, @creator_bundle_id, @creator_code_signing_identity, @only_creator_can_modify, @external_mod_tag ,@preferred_event_private_value,@strictest_event_private_value)";
            string insertsql7 = @"insert into store( name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags, creator_bundle_id, creator_code_signing_identity, only_creator_can_modify, external_mod_tag) 
                                     values( @name, @default_alarm_offset, @type, @constraint_path, @disabled, @external_id, @persistent_id, @flags, @creator_bundle_id, @creator_code_signing_identity, @only_creator_can_modify, @external_mod_tag )";
            string insertsql6 = @"insert into store( name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags) 
                                     values( @name, @default_alarm_offset, @type, @constraint_path, @disabled, @external_id, @persistent_id, @flags)";
            string insertsql5 = insertsql6;
            // Source rowids are unique, so each key is added once. Dictionary.Add would throw on a
            // repeated key.
            Dictionary<int, int> dic = new Dictionary<int, int>();

            if (minIosVersion == "8")
                sourceCmd.CommandText = sql8;
            if (minIosVersion == "7")
                sourceCmd.CommandText = sql7;
            if (minIosVersion == "6")
                sourceCmd.CommandText = sql6;
            if (minIosVersion == "5")
                sourceCmd.CommandText = sql5;
            // Every source store is read, not only those used by copied items.
            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    //看数据库里有无相同名字的store，如果没有则插入
                    targetCmd.CommandText = "select rowid from store where name=@name";
                    targetCmd.Parameters.AddWithValue("@name", reader["name"]);
                    object obj = targetCmd.ExecuteScalar();
                    // Matching is by name only. A target store with the same name is reused even
                    // if its other columns differ.
                    if (obj != null)
                    {
                        //key源数据库的rowid ，value目标数据库的rowid

                        dic.Add(Convert.ToInt32(reader["rowid"]), Convert.ToInt32(obj));
                        continue;
                    }
                    else
                    {
                        // The insert text must be chosen to match the version so the parameters
                        // added below line up with the named columns.
                        if (minIosVersion == "8")
                            targetCmd.CommandText = insertsql8;
                        if (minIosVersion == "7")
                            targetCmd.CommandText = insertsql7;
                        if (minIosVersion == "6")
                            targetCmd.CommandText = insertsql6;
                        if (minIosVersion == "5")
                            targetCmd.CommandText = insertsql5;

                        targetCmd.Parameters.AddWithValue("@name", reader["name"]);


                        targetCmd.Parameters.AddWithValue("@default_alarm_offset", reader["default_alarm_offset"]);
                        targetCmd.Parameters.AddWithValue("@type", reader["type"]);
                        targetCmd.Parameters.AddWithValue("@constraint_path", reader["constraint_path"]);
                        targetCmd.Parameters.AddWithValue("@disabled", reader["disabled"]);
                        targetCmd.Parameters.AddWithValue("@external_id", reader["external_id"]);
                        targetCmd.Parameters.AddWithValue("@persistent_id", reader["persistent_id"]);
                        targetCmd.Parameters.AddWithValue("@flags", reader["flags"]);

                        // The creator columns exist only in the 7 and 8 lists. Binding them for 5
                        // or 6 would reference columns that the source query never read.
                        if (minIosVersion == "7" || minIosVersion == "8")
                        {
                            targetCmd.Parameters.AddWithValue("@creator_bundle_id", reader["creator_bundle_id"]);
                            targetCmd.Parameters.AddWithValue("@creator_code_signing_identity", reader["creator_code_signing_identity"]);
                            targetCmd.Parameters.AddWithValue("@only_creator_can_modify", reader["only_creator_can_modify"]);
                            targetCmd.Parameters.AddWithValue("@external_mod_tag", reader["external_mod_tag"]);

                            // Version 8 alone reads and writes the two private-value columns.
                            if (minIosVersion == "8")
                            {
                                targetCmd.Parameters.AddWithValue("@preferred_event_private_value", reader["preferred_event_private_value"]);
                                targetCmd.Parameters.AddWithValue("@strictest_event_private_value", reader["strictest_event_private_value"]);
                            }
                        }

                        targetCmd.ExecuteNonQuery();
                        // The freshly inserted store is found again by the same name lookup used
                        // above to test for existence.
                        targetCmd.CommandText = "select rowid from store where name=@name";
                        targetCmd.Parameters.AddWithValue("@name", reader["name"]);
                        object obj1 = targetCmd.ExecuteScalar();
                        // If the store cannot be found again, that source rowid is left out of the
                        // map.
                        if (obj1 != null)
                            dic.Add(Convert.ToInt32(reader["rowid"]), Convert.ToInt32(obj1));
                    }
                }
            }

            return dic;
        }


        /// <summary>
        /// Copies every ScheduledTaskCache row whose task_id is the source item and writes the
        /// copies under newItemID. It writes nothing when the source has no rows.
        /// </summary>
        private static void InsertScheduledTaskCacheRecord(int item, int newItemID, SqliteCommand sourceCmd, SqliteCommand targetCmd)
        {

            string sql = @"SELECT day, date_for_sorting, completed, task_id, count FROM ScheduledTaskCache where task_id=@task_id;";

            sourceCmd.CommandText = sql;
            sourceCmd.Parameters.AddWithValue("@task_id", item);
            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                // One insert runs per source row, so a task with three cached days gives three
                // target rows.
                while (reader.Read())
                {
                    targetCmd.CommandText = @"insert into ScheduledTaskCache(day, date_for_sorting, completed, task_id, count) values(@day, @date_for_sorting, @completed, @task_id, @count)";

                    // NULL is passed through as DBNull. Any other value is read with GetDouble, so
                    // day and date_for_sorting are written as doubles.
                    targetCmd.Parameters.AddWithValue("@day", System.DBNull.Value == reader.GetValue(0) ? reader.GetValue(0) : reader.GetDouble(0));
                    targetCmd.Parameters.AddWithValue("@date_for_sorting", System.DBNull.Value == reader.GetValue(1) ? reader.GetValue(1) : reader.GetDouble(1));
                    targetCmd.Parameters.AddWithValue("@completed", reader["completed"]);
                    // task_id is rewritten to the new id so the copies attach to the copied task
                    // and not to the source key.
                    targetCmd.Parameters.AddWithValue("@task_id", newItemID);
                    targetCmd.Parameters.AddWithValue("@count", reader["count"]);
                    targetCmd.ExecuteNonQuery();

                }
            }
        }
        /// <summary>
        /// Copies every Recurrence row owned by the source item into the target, re-owned by
        /// newItemID. The source ROWID is read but not inserted, so the target assigns new rowids.
        /// </summary>
        private static void InsertRecurrenceRecord(int item, int newItemID, SqliteCommand sourceCmd, SqliteCommand targetCmd)
        {
            // The index of each column matters below: cached_end_date is at 5 and end_date is at
            // 7.
            string sql = @"SELECT ROWID, frequency, interval, week_start, count, cached_end_date, cached_end_date_tz, end_date, specifier, by_month_months, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID FROM Recurrence where owner_id=@owner_id;";
            sourceCmd.CommandText = sql;
            sourceCmd.Parameters.AddWithValue("@owner_id", item);
            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    targetCmd.CommandText = @"insert into Recurrence ( frequency, interval, week_start, count, cached_end_date, cached_end_date_tz, end_date, specifier, by_month_months, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID)
                                        values( @frequency, @interval, @week_start, @count, @cached_end_date, @cached_end_date_tz, @end_date, @specifier, @by_month_months, 
                                        @owner_id, @external_id, @external_mod_tag, @external_id_tag, @external_rep, @UUID)";
                    targetCmd.Parameters.AddWithValue("@frequency", reader["frequency"]);
                    targetCmd.Parameters.AddWithValue("@interval", reader["interval"]);
                    targetCmd.Parameters.AddWithValue("@week_start", reader["week_start"]);
                    targetCmd.Parameters.AddWithValue("@count", reader["count"]);
                    // As with the other dates, NULL stays NULL and any other value is written as a
                    // double.
                    targetCmd.Parameters.AddWithValue("@cached_end_date", System.DBNull.Value == reader.GetValue(5) ? reader.GetValue(5) : reader.GetDouble(5));
                    targetCmd.Parameters.AddWithValue("@cached_end_date_tz", reader["cached_end_date_tz"]);
                    targetCmd.Parameters.AddWithValue("@end_date", System.DBNull.Value == reader.GetValue(7) ? reader.GetValue(7) : reader.GetDouble(7));
                    targetCmd.Parameters.AddWithValue("@specifier", reader["specifier"]);
                    targetCmd.Parameters.AddWithValue("@by_month_months", reader["by_month_months"]);
                    // The owner is replaced with the new item id so the recurrence follows the
                    // copied item.
                    targetCmd.Parameters.AddWithValue("@owner_id", newItemID);
                    targetCmd.Parameters.AddWithValue("@external_id", reader["external_id"]);
                    targetCmd.Parameters.AddWithValue("@external_mod_tag", reader["external_mod_tag"]);
                    targetCmd.Parameters.AddWithValue("@external_id_tag", reader["external_id_tag"]);
                    targetCmd.Parameters.AddWithValue("@external_rep", reader["external_rep"]);
                    targetCmd.Parameters.AddWithValue("@UUID", reader["UUID"]);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Copies OccurrenceCache rows for source event "item". The calendar and store ids come
        /// from the target's Calendar joined through CalendarItem rowid = newItemID, not from the two
        /// maps passed in. When no calendar is found, both ids stay -1.
        /// </summary>
        private static void InsertOccurrenceCacheRecord(int item, int newItemID, Dictionary<int, int> sourceTargetCalendarIDs,
            Dictionary<int, int> sourceTagetStoreIDs, SqliteCommand sourceCmd, SqliteCommand targetCmd)
        {

            // Columns are read by index below: day is 0, occurrence_date is 4, and the start and
            // end dates are 5 and 6. event_id, calendar_id and store_id are read but not used.
            string sql = @"SELECT day, event_id, calendar_id, store_id, occurrence_date, occurrence_start_date, occurrence_end_date FROM OccurrenceCache where event_id=@event_id;";
            sourceCmd.CommandText = sql;
            sourceCmd.Parameters.AddWithValue("@event_id", item);
            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    int calendarID = -1;
                    int storeID = -1;
                    // This lookup uses the new id "newItemID" against the target tables.
                    targetCmd.CommandText = @"select rowid,store_id from calendar where rowid in (select calendar_id from CalendarItem where rowid=@rowid)";
                    targetCmd.Parameters.AddWithValue("@rowid", newItemID);
                    // The using block closes rd before targetCmd is reused for the insert below.
                    // The same lookup runs once per source row.
                    using (SqliteDataReader rd = targetCmd.ExecuteReader())
                    {
                        if (rd.Read())
                        {
                            calendarID = rd.GetInt32(0);
                            storeID = rd.GetInt32(1);
                        }
                    }

                    targetCmd.CommandText = @"insert into OccurrenceCache(day, event_id, calendar_id, store_id, occurrence_date, occurrence_start_date, occurrence_end_date) values(@day, @event_id, @calendar_id, @store_id, @occurrence_date, @occurrence_start_date, @occurrence_end_date)";
                    // Each date column keeps NULL as DBNull and otherwise is written as a double,
                    // as in the other copy methods.
                    targetCmd.Parameters.AddWithValue("@day", System.DBNull.Value == reader.GetValue(0) ? reader.GetValue(0) : reader.GetDouble(0));
                    // event_id is set to newItemID rather than copied from the source row.
                    targetCmd.Parameters.AddWithValue("@event_id", newItemID);
                    targetCmd.Parameters.AddWithValue("@calendar_id", (calendarID));
                    targetCmd.Parameters.AddWithValue("@store_id", (storeID));

                    targetCmd.Parameters.AddWithValue("@occurrence_date", System.DBNull.Value == reader.GetValue(4) ? reader.GetValue(4) : reader.GetDouble(4));
                    targetCmd.Parameters.AddWithValue("@occurrence_start_date", System.DBNull.Value == reader.GetValue(5) ? reader.GetValue(5) : reader.GetDouble(5));
                    targetCmd.Parameters.AddWithValue("@occurrence_end_date", System.DBNull.Value == reader.GetValue(6) ? reader.GetValue(6) : reader.GetDouble(6));
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Adds one msg_group row describing the target's newest message, the one with the highest
        /// rowid. When the message table is empty, max returns NULL, and the row is written with
        /// type, newest_message and unread_count at -1 and hash at 0.
        /// </summary>
        private static void InsertMsgGroup(SqliteCommand targetCmd)
        {

            // max(rowid) yields a single NULL row on an empty table, so the result is DBNull and
            // not null.
            targetCmd.CommandText = @"select max(rowid) from message";
            object maxRowID = targetCmd.ExecuteScalar();
            int type = -1;
            int newest_message = -1;
            int unread_count = -1;
            int hash = -1;
            if (maxRowID != (object)DBNull.Value)
            {
                targetCmd.CommandText = "select rowid,text,flags,read,madrid_date_read,madrid_date_delivered from message where rowid=@rowid";

                targetCmd.Parameters.AddWithValue("@rowid", Convert.ToInt32(maxRowID));
                using (SqliteDataReader rd = targetCmd.ExecuteReader())
                {
                    if (rd.Read())
                    {
                        // newest_message is the rowid that was just found, and so equals maxRowID.
                        newest_message = Convert.ToInt32(rd["rowid"]);
                        int flags = Convert.ToInt32(rd["flags"]);
                        // unread_count takes the value of the read column directly.
                        unread_count = Convert.ToInt32(rd["read"]);

                        if (rd["text"] != (object)DBNull.Value)
                        {
                            // The hash is the .NET string hash of the message text. A NULL text
                            // leaves it at -1, which is later written as 0.
                            hash = rd["text"].ToString().GetHashCode();
                        }
                        // flags 2 gives type 0 and flags 3 gives type 1. Any other flags value
                        // leaves type at -1 unless the flags 0 rule below sets it.
                        switch (flags)
                        {
                            case 2:
                                type = 0;
                                break;
                            case 3:
                                type = 1;
                                break;

                        }

                        // For flags 0 the type comes from the two dates. For example, delivered
                        // 5000 and read 0 gives type 1; read 5000 and delivered 0 gives type 0. If
                        // both are above 0, or both are NULL (each stays -1), type remains -1.
                        if (flags == 0)
                        {
                            object delivered = rd["madrid_date_delivered"];
                            object read = rd["madrid_date_read"];
                            int d = -1;
                            int r = -1;
                            if (delivered != (object)DBNull.Value)
                            {
                                d = Convert.ToInt32(delivered);
                            }
                            if (read != (object)DBNull.Value)
                            {
                                r = Convert.ToInt32(read);
                            }

                            if (d > 0 && r == 0)
                            {
                                type = 1;
                            }
                            if (r > 0 && d == 0)
                            {
                                type = 0;
                            }
                        }
                    }
                }
            }

            targetCmd.CommandText = @"insert into msg_group(type, newest_message, unread_count, hash)values(@type, @newest_message, @unread_count, @hash)";
            targetCmd.Parameters.AddWithValue("@type", type);
            targetCmd.Parameters.AddWithValue("@newest_message", newest_message);
            targetCmd.Parameters.AddWithValue("@unread_count", unread_count);
            // A hash of -1, whether from missing text or a text whose hash happens to be -1, is
            // stored as 0.
            if (hash != -1)
            {
                targetCmd.Parameters.AddWithValue("@hash", hash);
            }
            else
            {
                targetCmd.Parameters.AddWithValue("@hash", 0);
            }

            targetCmd.ExecuteNonQuery();
        }
        #endregion
    }
}
