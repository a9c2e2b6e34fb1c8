/*
 * Copies the rows of several tables from a source SQLite database into a target one, one table per
 * private step of the DBCloneTool partial class. Each step hands the target command and the table
 * name to ClearTable, then sets the source command to a SELECT and the target command to a
 * parameterised INSERT over the same columns, reads every source row and runs the insert once per
 * row. Both commands are passed in and reused, so each step overwrites their CommandText before
 * use, and the caller decides the order of steps. Most steps wrap their inserts in one transaction
 * on the target connection; the two Z_ steps begin none. TransferVoiceMailTables is the one method
 * here that builds its own commands, and it runs the voicemail steps in a fixed order.
 */
using BriviTec;
using BriviTec.SysLog;
using Mono.Data.Sqlite;
using System;
using System.Data;
namespace GarbeVex
{
    public partial class DBCloneTool
    {

        /// <summary>
        /// Copies every RecurrenceChanges row into the target with the same eight column values, so
        /// record and UUID values are identical to the source. Values are read by column name
        /// except end_date_tomb, which is read by ordinal and goes through the null check.
        /// </summary>
        private void TransferRecurrenceChangesTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer RecurrenceChanges table");
            // ClearTable is given targetCmd, so it runs before the command texts are assigned; the
            // insert text set below is then the one in place when the loop executes.
            ClearTable(targetCmd, "RecurrenceChanges");
            sourceCmd.CommandText = "SELECT record, type, external_id, store_id, event_id_tomb, calendar_id, end_date_tomb, UUID FROM RecurrenceChanges;";
            targetCmd.CommandText = "insert into RecurrenceChanges(record, type, external_id, store_id, event_id_tomb, calendar_id, end_date_tomb, UUID) values(@record, @type, @external_id, @store_id, @event_id_tomb, @calendar_id, @end_date_tomb, @UUID)";
            // All row inserts run while one transaction on the target connection is open, and they
            // are committed together. If a read or an insert throws, the using block disposes the
            // transaction without Commit, which rolls the uncommitted inserts back.
            using (SqliteTransaction targetTransaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader sourceDataReader = sourceCmd.ExecuteReader())
                {
                    while (sourceDataReader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@record", sourceDataReader["record"]);
                        targetCmd.Parameters.AddWithValue("@type", sourceDataReader["type"]);
                        targetCmd.Parameters.AddWithValue("@external_id", sourceDataReader["external_id"]);
                        targetCmd.Parameters.AddWithValue("@store_id", sourceDataReader["store_id"]);
                        targetCmd.Parameters.AddWithValue("@event_id_tomb", sourceDataReader["event_id_tomb"]);
                        targetCmd.Parameters.AddWithValue("@calendar_id", sourceDataReader["calendar_id"]);
                        // Ordinal 6 is end_date_tomb, the seventh column of the SELECT above, so
                        // changing that column list shifts this index. A NULL is passed on as
                        // DBNull.Value, and only a non-null value reaches GetDouble, so a stored
                        // value is bound as a double.
                        targetCmd.Parameters.AddWithValue("@end_date_tomb", (System.DBNull.Value == sourceDataReader.GetValue(6)) ? sourceDataReader.GetValue(6) : sourceDataReader.GetDouble(6));
                        targetCmd.Parameters.AddWithValue("@UUID", sourceDataReader["UUID"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // Commit comes after the reader is disposed, so the whole table lands in the
                // target at once. An empty source table still commits, with no inserts in the
                // transaction.
                targetTransaction.Commit();
            }
        }
        /// <summary>
        /// Copies every Recurrence row including its ROWID, so the rows keep their source ROWIDs
        /// instead of receiving new ones from the target.
        /// </summary>
        private void TransferRecurrenceTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer Recurrence table");
            ClearTable(targetCmd, "Recurrence");
            sourceCmd.CommandText = "SELECT ROWID, frequency, interval, week_start, count, cached_end_date, cached_end_date_tz, end_date, specifier, by_month_months, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID FROM Recurrence;";
            targetCmd.CommandText = @"insert into Recurrence (ROWID, frequency, interval, week_start, count, cached_end_date, cached_end_date_tz, end_date, specifier, by_month_months, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID)
                                        values(@ROWID, @frequency, @interval, @week_start, @count, @cached_end_date, @cached_end_date_tz, @end_date, @specifier, @by_month_months, 
                                        @owner_id, @external_id, @external_mod_tag, @external_id_tag, @external_rep, @UUID)";
            using (SqliteTransaction targetTransaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader sourceDataReader = sourceCmd.ExecuteReader())
                {
                    while (sourceDataReader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@ROWID", sourceDataReader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@frequency", sourceDataReader["frequency"]);
                        targetCmd.Parameters.AddWithValue("@interval", sourceDataReader["interval"]);
                        targetCmd.Parameters.AddWithValue("@week_start", sourceDataReader["week_start"]);
                        targetCmd.Parameters.AddWithValue("@count", sourceDataReader["count"]);
                        // cached_end_date is ordinal 5 and end_date ordinal 7 (ROWID 0, frequency
                        // 1, interval 2, week_start 3, count 4, cached_end_date_tz 6), so both
                        // indexes depend on the SELECT column order. NULLs pass through as
                        // DBNull.Value and other values are bound as doubles.
                        targetCmd.Parameters.AddWithValue("@cached_end_date", (System.DBNull.Value == sourceDataReader.GetValue(5)) ? sourceDataReader.GetValue(5) : sourceDataReader.GetDouble(5));
                        targetCmd.Parameters.AddWithValue("@cached_end_date_tz", sourceDataReader["cached_end_date_tz"]);
                        targetCmd.Parameters.AddWithValue("@end_date", (System.DBNull.Value == sourceDataReader.GetValue(7)) ? sourceDataReader.GetValue(7) : sourceDataReader.GetDouble(7));
                        targetCmd.Parameters.AddWithValue("@specifier", sourceDataReader["specifier"]);
                        targetCmd.Parameters.AddWithValue("@by_month_months", sourceDataReader["by_month_months"]);
                        targetCmd.Parameters.AddWithValue("@owner_id", sourceDataReader["owner_id"]);
                        targetCmd.Parameters.AddWithValue("@external_id", sourceDataReader["external_id"]);
                        targetCmd.Parameters.AddWithValue("@external_mod_tag", sourceDataReader["external_mod_tag"]);
                        targetCmd.Parameters.AddWithValue("@external_id_tag", sourceDataReader["external_id_tag"]);
                        targetCmd.Parameters.AddWithValue("@external_rep", sourceDataReader["external_rep"]);
                        targetCmd.Parameters.AddWithValue("@UUID", sourceDataReader["UUID"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                targetTransaction.Commit();
            }
        }
        /// <summary>
        /// Copies every ResourceChange row, ROWID included, across fifteen columns. timestamp and
        /// deleted_start_date are the two columns read by ordinal with the null check; all others
        /// are read by name.
        /// </summary>
        private void TransferResourceChangesTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer ResourceChange table");
            ClearTable(targetCmd, "ResourceChange");
            sourceCmd.CommandText = "SELECT ROWID, notification_id, calendar_id, calendar_item_id, identity_id, change_type, timestamp, changed_properties, create_count, update_count, delete_count, deleted_summary, deleted_start_date, alerted, public_status FROM ResourceChange;";
            targetCmd.CommandText = @"insert into ResourceChange (ROWID, notification_id, calendar_id, calendar_item_id, identity_id, change_type, timestamp, changed_properties, create_count, update_count, delete_count, deleted_summary, deleted_start_date, alerted, public_status)
                                        values(@ROWID, @notification_id, @calendar_id, @calendar_item_id, @identity_id, @change_type, @timestamp, @changed_properties, 
                                        @create_count, @update_count, @delete_count, @deleted_summary, @deleted_start_date, @alerted, @public_status )";
            using (SqliteTransaction targetTransaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader sourceDataReader = sourceCmd.ExecuteReader())
                {
                    while (sourceDataReader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@ROWID", sourceDataReader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@notification_id", sourceDataReader["notification_id"]);
                        targetCmd.Parameters.AddWithValue("@calendar_id", sourceDataReader["calendar_id"]);
                        targetCmd.Parameters.AddWithValue("@calendar_item_id", sourceDataReader["calendar_item_id"]);
                        targetCmd.Parameters.AddWithValue("@identity_id", sourceDataReader["identity_id"]);
                        targetCmd.Parameters.AddWithValue("@change_type", sourceDataReader["change_type"]);
                        // Ordinal 6 is timestamp, counting from ROWID at 0 through change_type at
                        // 5. deleted_start_date below is ordinal 12, after deleted_summary at 11.
                        // Adding or removing a SELECT column before either one would make these
                        // ordinals read the wrong value.
                        targetCmd.Parameters.AddWithValue("@timestamp", (System.DBNull.Value == sourceDataReader.GetValue(6)) ? sourceDataReader.GetValue(6) : sourceDataReader.GetDouble(6));
                        targetCmd.Parameters.AddWithValue("@changed_properties", sourceDataReader["changed_properties"]);
                        targetCmd.Parameters.AddWithValue("@create_count", sourceDataReader["create_count"]);
                        targetCmd.Parameters.AddWithValue("@update_count", sourceDataReader["update_count"]);
                        targetCmd.Parameters.AddWithValue("@delete_count", sourceDataReader["delete_count"]);
                        targetCmd.Parameters.AddWithValue("@deleted_summary", sourceDataReader["deleted_summary"]);
                        targetCmd.Parameters.AddWithValue("@deleted_start_date", (System.DBNull.Value == sourceDataReader.GetValue(12)) ? sourceDataReader.GetValue(12) : sourceDataReader.GetDouble(12));
                        targetCmd.Parameters.AddWithValue("@alerted", sourceDataReader["alerted"]);
                        targetCmd.Parameters.AddWithValue("@public_status", sourceDataReader["public_status"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                targetTransaction.Commit();
            }
        }
        /// <summary>
        /// Copies ScheduledTaskCache while the target's insert trigger is removed, then re-creates
        /// that trigger. The drop and the re-create run outside the transaction, so each takes
        /// effect at once on the target connection.
        /// </summary>
        private void TransferScheduleTashCacheTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer ScheduledTaskCache table");
            ClearTable(targetCmd, "ScheduledTaskCache");
            // The trigger writes a task_id -2 row for the inserted day on every insert. Left
            // active, it would let each copied row change that row's count, on top of the source's
            // own -2 rows being copied. DROP TRIGGER without IF EXISTS fails when the target has
            // no trigger of this name, so the target schema must already contain it.
            targetCmd.CommandText = "drop trigger update_task_cache_count_after_insert";
            targetCmd.ExecuteNonQuery();
            sourceCmd.CommandText = "SELECT day, date_for_sorting, completed, task_id, count FROM ScheduledTaskCache;";
            targetCmd.CommandText = "insert into ScheduledTaskCache(day, date_for_sorting, completed, task_id, count) values(@day, @date_for_sorting, @completed, @task_id, @count)";
            using (SqliteTransaction targetTransaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader sourceDataReader = sourceCmd.ExecuteReader())
                {
                    while (sourceDataReader.Read())
                    {
                        // day and date_for_sorting are ordinals 0 and 1 in the SELECT. Each is
                        // passed through as DBNull.Value when NULL and otherwise bound as a
                        // double.
                        targetCmd.Parameters.AddWithValue("@day", (System.DBNull.Value == sourceDataReader.GetValue(0)) ? sourceDataReader.GetValue(0) : sourceDataReader.GetDouble(0));
                        targetCmd.Parameters.AddWithValue("@date_for_sorting", (System.DBNull.Value == sourceDataReader.GetValue(1)) ? sourceDataReader.GetValue(1) : sourceDataReader.GetDouble(1));
                        targetCmd.Parameters.AddWithValue("@completed", sourceDataReader["completed"]);
                        targetCmd.Parameters.AddWithValue("@task_id", sourceDataReader["task_id"]);
                        targetCmd.Parameters.AddWithValue("@count", sourceDataReader["count"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                targetTransaction.Commit();
            }
            // Re-creates the trigger once all source rows are committed. After each later insert,
            // it uses REPLACE to write a row with day NEW.day, task_id -2 and a count one higher
            // than that row's current count, or 1 when there is none. For example, if a day's -2
            // count is 3, the next insert for that day writes 4. If the copy throws, the method
            // leaves before this point, and the target keeps no trigger.
            targetCmd.CommandText = @"CREATE TRIGGER update_task_cache_count_after_insert AFTER INSERT ON ScheduledTaskCache
                                       BEGIN
                                       REPLACE INTO ScheduledTaskCache VALUES (NEW.day, NULL, NULL, -2, 1 + IFNULL((SELECT count FROM ScheduledTaskCache WHERE day = NEW.day AND task_id = -2), 0));
                                    END;";
            targetCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Copies every ShareeChanges row with its twelve columns unchanged. No column needs
        /// conversion, so all of them are read by name.
        /// </summary>
        private void TransferShareeChangesTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer ShareeChanges table");
            ClearTable(targetCmd, "ShareeChanges");
            sourceCmd.CommandText = "SELECT record, type, owner_id, UUID, status, access_level, display_name, address, store_id, calendar_id, first_name, last_name FROM ShareeChanges;";
            targetCmd.CommandText = "insert into ShareeChanges(record, type, owner_id, UUID, status, access_level, display_name, address, store_id, calendar_id, first_name, last_name) values(@record, @type, @owner_id, @UUID, @status, @access_level, @display_name, @address, @store_id, @calendar_id, @first_name, @last_name)";
            using (SqliteTransaction targetTransaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader sourceDataReader = sourceCmd.ExecuteReader())
                {
                    while (sourceDataReader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@record", sourceDataReader["record"]);
                        targetCmd.Parameters.AddWithValue("@type", sourceDataReader["type"]);
                        targetCmd.Parameters.AddWithValue("@owner_id", sourceDataReader["owner_id"]);
                        targetCmd.Parameters.AddWithValue("@UUID", sourceDataReader["UUID"]);
                        targetCmd.Parameters.AddWithValue("@status", sourceDataReader["status"]);
                        targetCmd.Parameters.AddWithValue("@access_level", sourceDataReader["access_level"]);
                        targetCmd.Parameters.AddWithValue("@display_name", sourceDataReader["display_name"]);
                        targetCmd.Parameters.AddWithValue("@address", sourceDataReader["address"]);
                        targetCmd.Parameters.AddWithValue("@store_id", sourceDataReader["store_id"]);
                        targetCmd.Parameters.AddWithValue("@calendar_id", sourceDataReader["calendar_id"]);
                        targetCmd.Parameters.AddWithValue("@first_name", sourceDataReader["first_name"]);
                        targetCmd.Parameters.AddWithValue("@last_name", sourceDataReader["last_name"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                targetTransaction.Commit();
            }
        }
        /// <summary>
        /// Copies every Sharee row including ROWID, so the copied rows keep their source row
        /// identifiers. All eight columns are read by name and bound unchanged.
        /// </summary>
        private void TransferShareeTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer Sharee table");
            ClearTable(targetCmd, "Sharee");
            sourceCmd.CommandText = "SELECT ROWID, owner_id, external_id, external_rep, UUID, identity_id, status, access_level FROM Sharee;";
            targetCmd.CommandText = "insert into Sharee(ROWID, owner_id, external_id, external_rep, UUID, identity_id, status, access_level) values( @ROWID, @owner_id, @external_id, @external_rep, @UUID, @identity_id, @status, @access_level)";
            using (SqliteTransaction targetTransaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader sourceDataReader = sourceCmd.ExecuteReader())
                {
                    while (sourceDataReader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@ROWID", sourceDataReader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@owner_id", sourceDataReader["owner_id"]);
                        targetCmd.Parameters.AddWithValue("@external_id", sourceDataReader["external_id"]);
                        targetCmd.Parameters.AddWithValue("@external_rep", sourceDataReader["external_rep"]);
                        targetCmd.Parameters.AddWithValue("@UUID", sourceDataReader["UUID"]);
                        targetCmd.Parameters.AddWithValue("@identity_id", sourceDataReader["identity_id"]);
                        targetCmd.Parameters.AddWithValue("@status", sourceDataReader["status"]);
                        targetCmd.Parameters.AddWithValue("@access_level", sourceDataReader["access_level"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                targetTransaction.Commit();
            }
        }
        /// <summary>
        /// Copies the store table with a column set chosen from minIosVersion: the iOS7/iOS8 form
        /// has four more columns than the iOS6 form. The SELECT names the table Store and the
        /// INSERT names it store; SQLite table names are case-insensitive, so both refer to the
        /// same table.
        /// </summary>
        private void TransferStoreTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer store table");
            ClearTable(targetCmd, "store");
            string ios7andios8SourceCmdText;
            ios7andios8SourceCmdText = "SELECT ROWID, name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags, creator_bundle_id, creator_code_signing_identity, only_creator_can_modify, external_mod_tag FROM Store;";
            string ios6SourceCmdText;
            ios6SourceCmdText = "SELECT ROWID, name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags FROM Store;";
            string ios7andios8TargetCmdText;
            ios7andios8TargetCmdText = "insert into store(ROWID, name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags, creator_bundle_id, creator_code_signing_identity, only_creator_can_modify, external_mod_tag) values(@ROWID, @name, @default_alarm_offset, @type, @constraint_path, @disabled, @external_id, @persistent_id, @flags, @creator_bundle_id, @creator_code_signing_identity, @only_creator_can_modify, @external_mod_tag )";
            string ios6TargetCmdText;
            ios6TargetCmdText = "insert into store(ROWID, name, default_alarm_offset, type, constraint_path, disabled, external_id, persistent_id, flags) values(@ROWID, @name, @default_alarm_offset, @type, @constraint_path, @disabled, @external_id, @persistent_id, @flags )";
            // These are two separate ifs, not an if/else. When minIosVersion equals none of
            // MIN_IOS6_VERSION, MIN_IOS7_VERSION or MIN_IOS8_VERSION, neither branch sets the
            // command texts, and both commands keep whatever text they held before this point.
            if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
            {
                sourceCmd.CommandText = ios7andios8SourceCmdText;
                targetCmd.CommandText = ios7andios8TargetCmdText;
            }
            if (minIosVersion == MIN_IOS6_VERSION)
            {
                sourceCmd.CommandText = ios6SourceCmdText;
                targetCmd.CommandText = ios6TargetCmdText;
            }
            using (SqliteTransaction targetTransaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader sourceDataReader = sourceCmd.ExecuteReader())
                {
                    while (sourceDataReader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@ROWID", sourceDataReader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@name", sourceDataReader["name"]);
                        targetCmd.Parameters.AddWithValue("@default_alarm_offset", sourceDataReader["default_alarm_offset"]);
                        targetCmd.Parameters.AddWithValue("@type", sourceDataReader["type"]);
                        targetCmd.Parameters.AddWithValue("@constraint_path", sourceDataReader["constraint_path"]);
                        targetCmd.Parameters.AddWithValue("@disabled", sourceDataReader["disabled"]);
                        targetCmd.Parameters.AddWithValue("@external_id", sourceDataReader["external_id"]);
                        targetCmd.Parameters.AddWithValue("@persistent_id", sourceDataReader["persistent_id"]);
                        targetCmd.Parameters.AddWithValue("@flags", sourceDataReader["flags"]);
                        // The four extra parameters are added only for iOS7/iOS8, matching the
                        // longer insert text. The iOS6 SELECT does not return creator_bundle_id or
                        // the other three columns, so those names would not be found in the reader
                        // there.
                        if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
                        {
                            targetCmd.Parameters.AddWithValue("@creator_bundle_id", sourceDataReader["creator_bundle_id"]);
                            targetCmd.Parameters.AddWithValue("@creator_code_signing_identity", sourceDataReader["creator_code_signing_identity"]);
                            targetCmd.Parameters.AddWithValue("@only_creator_can_modify", sourceDataReader["only_creator_can_modify"]);
                            targetCmd.Parameters.AddWithValue("@external_mod_tag", sourceDataReader["external_mod_tag"]);
                        }
                        targetCmd.ExecuteNonQuery();
                    }
                }
                targetTransaction.Commit();
            }
        }

        /// <summary>
        /// Copies sqlite_sequence, the table where SQLite keeps the largest ROWID used so far by
        /// each AUTOINCREMENT table, stored under that table's name. The target then continues
        /// numbering from the source's values.
        /// </summary>
        private void TransferVoiceMailSqlite_sequneceTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer sqlite_sequence table");
            ClearTable(targetCmd, "sqlite_sequence");
            sourceCmd.CommandText = "SELECT name, seq FROM sqlite_sequence;";
            // Each source row holds a table name and its sequence value. For example, a row with
            // seq 42 makes that table's next AUTOINCREMENT ROWID at least 43.
            targetCmd.CommandText = "insert into sqlite_sequence(name, seq)values(@name, @seq)";
            using (SqliteTransaction targetTransaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader sourceDataReader = sourceCmd.ExecuteReader())
                {
                    while (sourceDataReader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@name", sourceDataReader["name"]);
                        targetCmd.Parameters.AddWithValue("@seq", sourceDataReader["seq"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                targetTransaction.Commit();
            }
        }
        /// <summary>
        /// Copies every voicemail row with explicit ROWIDs. All ten columns, including date,
        /// expiration and trashed_date, are read by name and bound with whatever type the reader
        /// returns; none is converted to double the way some columns are in the other steps.
        /// </summary>
        private void TransferVoiceMailTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer voicemail table");
            ClearTable(targetCmd, "voicemail");
            sourceCmd.CommandText = "SELECT ROWID, remote_uid, date, token, sender, callback_num, duration, expiration, trashed_date, flags FROM voicemail;";
            targetCmd.CommandText = @"insert into voicemail(ROWID, remote_uid, date, token, sender, callback_num, duration, expiration, trashed_date, flags )
                                        values(@ROWID, @remote_uid, @date, @token, @sender, @callback_num, @duration, @expiration, @trashed_date, @flags )";
            using (SqliteTransaction targetTransaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader sourceDataReader = sourceCmd.ExecuteReader())
                {
                    while (sourceDataReader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@ROWID", sourceDataReader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@remote_uid", sourceDataReader["remote_uid"]);
                        targetCmd.Parameters.AddWithValue("@date", sourceDataReader["date"]);
                        targetCmd.Parameters.AddWithValue("@token", sourceDataReader["token"]);
                        targetCmd.Parameters.AddWithValue("@sender", sourceDataReader["sender"]);
                        targetCmd.Parameters.AddWithValue("@callback_num", sourceDataReader["callback_num"]);
                        targetCmd.Parameters.AddWithValue("@duration", sourceDataReader["duration"]);
                        targetCmd.Parameters.AddWithValue("@expiration", sourceDataReader["expiration"]);
                        targetCmd.Parameters.AddWithValue("@trashed_date", sourceDataReader["trashed_date"]);
                        targetCmd.Parameters.AddWithValue("@flags", sourceDataReader["flags"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                targetTransaction.Commit();
            }
        }

        /// <summary>
        /// Builds one command per connection and runs both voicemail steps with them. The commands
        /// are disposed when both steps finish, while the connections are left to the caller.
        /// </summary>
        private void TransferVoiceMailTables(SqliteConnection sourceConn, SqliteConnection targetConn, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer VoiceMail DB");
            using (var sourceCmd = new SqliteCommand(sourceConn))
            {
                using (var targetCmd = new SqliteCommand(targetConn))
                {
                    // voicemail is copied first because SQLite may write sqlite_sequence while
                    // rows go into an AUTOINCREMENT table. Copying sqlite_sequence afterwards
                    // leaves the source's sequence values in place rather than values written by
                    // those inserts.
                    TransferVoiceMailTable(sourceCmd, targetCmd, minIosVersion);
                    TransferVoiceMailSqlite_sequneceTable(sourceCmd, targetCmd, minIosVersion);
                }
            }
        }
        /// <summary>
        /// Copies the two-column Z_1OWNINGACCOUNTTYPES table without a step log and without
        /// beginning a transaction. Unless the caller holds one, each ExecuteNonQuery commits on
        /// its own, so an exception partway leaves the earlier rows in the target.
        /// </summary>
        private void TransferZ_1OWNINGACCOUNTTYPESTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            string ios7andios8SourceCmdText;
            ios7andios8SourceCmdText = "SELECT Z_1ACCESSKEYS, Z_4OWNINGACCOUNTTYPES FROM Z_1OWNINGACCOUNTTYPES;";
            string ios7andios8TargetCmdText;
            ios7andios8TargetCmdText = @"Insert into Z_1OWNINGACCOUNTTYPES(Z_1ACCESSKEYS, Z_4OWNINGACCOUNTTYPES )
                                    values(@Z_1ACCESSKEYS, @Z_4OWNINGACCOUNTTYPES )";
            ClearTable(targetCmd, "Z_1OWNINGACCOUNTTYPES");
            sourceCmd.CommandText = ios7andios8SourceCmdText;
            targetCmd.CommandText = ios7andios8TargetCmdText;
            // Reads the two values of each source row by name and binds them unchanged. An empty
            // source table inserts nothing.
            using (SqliteDataReader sourceDataReader = sourceCmd.ExecuteReader())
            {
                while (sourceDataReader.Read())
                {
                    targetCmd.Parameters.AddWithValue("@Z_1ACCESSKEYS", sourceDataReader["Z_1ACCESSKEYS"]);
                    targetCmd.Parameters.AddWithValue("@Z_4OWNINGACCOUNTTYPES", sourceDataReader["Z_4OWNINGACCOUNTTYPES"]);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Copies Z_2ENABLEDDATACLASSES the same way as the previous step: ClearTable first, then
        /// one insert per source row carrying its two column values. No transaction is begun here
        /// and no log line is written.
        /// </summary>
        private void TransferZ_2ENABLEDDATACLASSESTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            string ios7andios8SourceCmdText;
            ios7andios8SourceCmdText = "SELECT Z_2ENABLEDACCOUNTS, Z_6ENABLEDDATACLASSES FROM Z_2ENABLEDDATACLASSES;";
            string ios7andios8TargetCmdText;
            ios7andios8TargetCmdText = @"Insert into Z_2ENABLEDDATACLASSES(Z_2ENABLEDACCOUNTS, Z_6ENABLEDDATACLASSES )
                                    values(@Z_2ENABLEDACCOUNTS, @Z_6ENABLEDDATACLASSES )";
            ClearTable(targetCmd, "Z_2ENABLEDDATACLASSES");
            sourceCmd.CommandText = ios7andios8SourceCmdText;
            targetCmd.CommandText = ios7andios8TargetCmdText;
            using (SqliteDataReader sourceDataReader = sourceCmd.ExecuteReader())
            {
                while (sourceDataReader.Read())
                {
                    targetCmd.Parameters.AddWithValue("@Z_2ENABLEDACCOUNTS", sourceDataReader["Z_2ENABLEDACCOUNTS"]);
                    targetCmd.Parameters.AddWithValue("@Z_6ENABLEDDATACLASSES", sourceDataReader["Z_6ENABLEDDATACLASSES"]);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }
    }
}
