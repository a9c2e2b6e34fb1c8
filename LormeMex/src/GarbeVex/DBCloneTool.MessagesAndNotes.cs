/*
 * Copies rows from a source SQLite backup database into a target one, table by table, and copies a
 * fixed set of plist files between backup folders. The tables covered are the message and note
 * tables, calendar notification tables, occurrence cache tables and participant tables. Most table
 * copiers clear the target table, set SELECT and INSERT text on a pair of shared commands, and
 * choose between statement pairs by the minimum iOS version string where column sets differ. Each
 * then reads every source row and runs a parameterised insert inside one target transaction.
 * Because the two commands are reused across steps, each step overwrites CommandText before it
 * executes. The message copy sets the target triggers aside around its table steps and copies
 * attachment files only after its commands are disposed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using BriviTec.SysLog;

namespace GarbeVex
{
    public partial class DBCloneTool
    {
        /// <summary>
        /// Copies the message database in a fixed order: first the join, handle and chat tables,
        /// then messages, then attachment rows. The target triggers are handled before the tables
        /// are copied and restored afterwards. Attachment files are copied last. The success and
        /// failed values returned to the caller come only from TransferMessageTable, which first
        /// resets both to zero. The counts therefore cover message rows alone.
        /// </summary>
        private void TransferMessageDbTables(SqliteConnection sourceConn, SqliteConnection targetConn, string minIosVersion, string sourceBackupPath, string targetBackupPath, ref int success, ref int failed)
        {
            // Declared outside both using blocks so the file copy below can run after the commands
            // are disposed.
            List<string> pictures = null;
            using (SqliteCommand sourceCmd = new SqliteCommand(sourceConn))
            {
                using (SqliteCommand targetCmd = new SqliteCommand(targetConn))
                {
                    LogMessager.WriteInfo("-----Step-----:Clone transfer Message DB");
                    // Each trigger helper works through targetCmd. The four that take a bool are
                    // called with true here and with false after the copy, and the int each
                    // returns now decides whether its later false call happens. RemoveSMSTrigger's
                    // result is handed to CreateSMSTrigger instead.
                    int sms_trigger = RemoveSMSTrigger(targetCmd);
                    int msgs_attachments_trigger = Clean_orphaned_attachments_Trigger(targetCmd, true);
                    int msg_handles_trigger = clean_orphaned_handles2_Trigger(targetCmd, true);
                    int message_has_attachments_trigger = clear_message_has_attachments_Trigger(targetCmd, true);
                    int set_message_has_attachments_trigger = clear_set_message_has_attachments_Trigger(targetCmd, true);
                    // Every Transfer step reassigns CommandText on the same two commands, so the
                    // steps run strictly one after another. Each step leaves the commands holding
                    // its own statements.
                    TransferChat_handle_joinTable(sourceCmd, targetCmd, minIosVersion);
                    TransferHandleTable(sourceCmd, targetCmd, minIosVersion);
                    TransferChatTable(sourceCmd, targetCmd, minIosVersion);
                    TransferChat_message_joinTable(sourceCmd, targetCmd, minIosVersion);
                    // Only this step writes the caller's success and failed counters.
                    TransferMessageTable(sourceCmd, targetCmd, minIosVersion, ref success, ref failed);
                    TransferMessageAttachmentJoinTable(sourceCmd, targetCmd, minIosVersion);
                    // The returned list is held until the database work is done and both commands
                    // are released.
                    pictures = TransferAttachmentTable(sourceCmd, targetCmd, minIosVersion);
                    // The false call runs only when the matching true call returned zero or more.
                    // A negative result leaves that trigger step without its second call.
                    if (msgs_attachments_trigger >= 0)
                    {
                        Clean_orphaned_attachments_Trigger(targetCmd, false);
                    }
                    if (msg_handles_trigger >= 0)
                    {
                        clean_orphaned_handles2_Trigger(targetCmd, false);
                    }
                    if (message_has_attachments_trigger >= 0)
                    {
                        clear_message_has_attachments_Trigger(targetCmd, false);
                    }
                    if (set_message_has_attachments_trigger >= 0)
                    {
                        clear_set_message_has_attachments_Trigger(targetCmd, false);
                    }
                    // Unlike the four conditional calls above, this one always runs. It receives
                    // the value RemoveSMSTrigger returned.
                    CreateSMSTrigger(targetCmd, sms_trigger);
                }
            }
            // A null or empty list from TransferAttachmentTable skips the file copy entirely.
            if (pictures != null && pictures.Count > 0)
            {
                TransferAttachmentFiles(pictures, sourceBackupPath, targetBackupPath);
            }
        }

        //提取message表
        private void TransferMessageTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion, ref int success, ref int failed)
        {
            LogMessager.WriteInfo("-----Step-----:Clone Message DB message table");
            // Both counters are overwritten, not added to, so the counts describe this table only.
            success = 0;
            failed = 0;   
            // The iOS7 and iOS6 statement pairs name the same 38 columns in the same order. Each
            // @name in an insert is bound below from the source column of the same name.
            string iOS7SelMsg = @"SELECT ROWID, guid, text, replace, service_center, handle_id, subject, country, attributedBody, version, type, 
                                            service, account, account_guid, error, date, date_read, date_delivered, is_delivered, is_finished, is_emote, is_from_me, is_empty, 
                                            is_delayed, is_auto_reply, is_prepared, is_read, is_system_message, is_sent, has_dd_results, is_service_message, is_forward, was_downgraded, 
                                            is_archive, cache_has_attachments, cache_roomnames, was_data_detected, was_deduplicated FROM message;";
            string iOS7InsMsg = @"insert into message (ROWID, guid, text, replace, service_center, handle_id, subject, country, attributedBody, version, type, 
                                            service, account, account_guid, error, date, date_read, date_delivered, is_delivered, is_finished, is_emote, is_from_me, is_empty, 
                                            is_delayed, is_auto_reply, is_prepared, is_read, is_system_message, is_sent, has_dd_results, is_service_message, is_forward, was_downgraded, 
                                            is_archive, cache_has_attachments, cache_roomnames, was_data_detected, was_deduplicated)
                                            values(@ROWID, @guid, @text, @replace, @service_center, @handle_id, @subject, @country, @attributedBody, @version, @type,
                                            @service, @account, @account_guid, @error, @date, @date_read, @date_delivered, @is_delivered, @is_finished,@is_emote, @is_from_me, @is_empty,
                                            @is_delayed, @is_auto_reply, @is_prepared, @is_read, @is_system_message, @is_sent, @has_dd_results, @is_service_message, @is_forward, @was_downgraded, 
                                            @is_archive, @cache_has_attachments, @cache_roomnames, @was_data_detected, @was_deduplicated)";

            string iOS6SelMsg = @"SELECT ROWID, guid, text, replace, service_center, handle_id, subject, country, attributedBody, version, type, 
                                            service, account, account_guid, error, date, date_read, date_delivered, is_delivered, is_finished, is_emote, is_from_me, is_empty, 
                                            is_delayed, is_auto_reply, is_prepared, is_read, is_system_message, is_sent, has_dd_results, is_service_message, is_forward, was_downgraded, 
                                            is_archive, cache_has_attachments, cache_roomnames, was_data_detected, was_deduplicated FROM message;";
            string iOS6InsMsg = @"insert into message (ROWID, guid, text, replace, service_center, handle_id, subject, country, attributedBody, version, type, 
                                            service, account, account_guid, error, date, date_read, date_delivered, is_delivered, is_finished, is_emote, is_from_me, is_empty, 
                                            is_delayed, is_auto_reply, is_prepared, is_read, is_system_message, is_sent, has_dd_results, is_service_message, is_forward, was_downgraded, 
                                            is_archive, cache_has_attachments, cache_roomnames, was_data_detected, was_deduplicated)
                                            values(@ROWID, @guid, @text, @replace, @service_center, @handle_id, @subject, @country, @attributedBody, @version, @type,
                                            @service, @account, @account_guid, @error, @date, @date_read, @date_delivered, @is_delivered, @is_finished,@is_emote, @is_from_me, @is_empty,
                                            @is_delayed, @is_auto_reply, @is_prepared, @is_read, @is_system_message, @is_sent, @has_dd_results, @is_service_message, @is_forward, @was_downgraded, 
                                            @is_archive, @cache_has_attachments, @cache_roomnames, @was_data_detected, @was_deduplicated)";

            // The target is emptied first so that inserting source ROWIDs does not meet existing
            // rows. The autoincrement value is then reset to 0.
            ClearTable(targetCmd, "message");
            ResetAutoIncrementValue(targetCmd, "message", 0);
            // iOS 7 and iOS 8 share one statement pair, and MIN_IOS6_VERSION selects the other.
            if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
            {
                sourceCmd.CommandText = iOS7SelMsg;
                targetCmd.CommandText = iOS7InsMsg;
            }
            if (minIosVersion == MIN_IOS6_VERSION)
            {
                sourceCmd.CommandText = iOS6SelMsg;
                targetCmd.CommandText = iOS6InsMsg;
            }
            // One transaction covers all inserts, so they are written in a single commit instead
            // of one per row.
            using (SqliteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader sourceReader = sourceCmd.ExecuteReader())
                {
                    while (sourceReader.Read())
                    {
                        // Values pass through as the reader returns them, so a NULL column arrives
                        // as DBNull and is inserted as NULL.
                        targetCmd.Parameters.AddWithValue("@ROWID", sourceReader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@guid", sourceReader["guid"]);
                        targetCmd.Parameters.AddWithValue("@text", sourceReader["text"]);
                        targetCmd.Parameters.AddWithValue("@replace", sourceReader["replace"]);
                        targetCmd.Parameters.AddWithValue("@service_center", sourceReader["service_center"]);
                        targetCmd.Parameters.AddWithValue("@handle_id", sourceReader["handle_id"]);
                        targetCmd.Parameters.AddWithValue("@subject", sourceReader["subject"]);
                        targetCmd.Parameters.AddWithValue("@country", sourceReader["country"]);
                        targetCmd.Parameters.AddWithValue("@attributedBody", sourceReader["attributedBody"]);
                        targetCmd.Parameters.AddWithValue("@version", sourceReader["version"]);
                        targetCmd.Parameters.AddWithValue("@type", sourceReader["type"]);
                        targetCmd.Parameters.AddWithValue("@service", sourceReader["service"]);
                        targetCmd.Parameters.AddWithValue("@account", sourceReader["account"]);
                        targetCmd.Parameters.AddWithValue("@account_guid", sourceReader["account_guid"]);
                        targetCmd.Parameters.AddWithValue("@error", sourceReader["error"]);
                        targetCmd.Parameters.AddWithValue("@date", sourceReader["date"]);
                        targetCmd.Parameters.AddWithValue("@date_read", sourceReader["date_read"]);
                        targetCmd.Parameters.AddWithValue("@date_delivered", sourceReader["date_delivered"]);
                        targetCmd.Parameters.AddWithValue("@is_delivered", sourceReader["is_delivered"]);
                        targetCmd.Parameters.AddWithValue("@is_finished", sourceReader["is_finished"]);
                        targetCmd.Parameters.AddWithValue("@is_emote", sourceReader["is_emote"]);
                        targetCmd.Parameters.AddWithValue("@is_from_me", sourceReader["is_from_me"]);
                        targetCmd.Parameters.AddWithValue("@is_empty", sourceReader["is_empty"]);
                        targetCmd.Parameters.AddWithValue("@is_delayed", sourceReader["is_delayed"]);
                        targetCmd.Parameters.AddWithValue("@is_auto_reply", sourceReader["is_auto_reply"]);
                        targetCmd.Parameters.AddWithValue("@is_prepared", sourceReader["is_prepared"]);
                        targetCmd.Parameters.AddWithValue("@is_read", sourceReader["is_read"]);
                        targetCmd.Parameters.AddWithValue("@is_system_message", sourceReader["is_system_message"]);
                        targetCmd.Parameters.AddWithValue("@is_sent", sourceReader["is_sent"]);
                        targetCmd.Parameters.AddWithValue("@has_dd_results", sourceReader["has_dd_results"]);
                        targetCmd.Parameters.AddWithValue("@is_service_message", sourceReader["is_service_message"]);
                        targetCmd.Parameters.AddWithValue("@is_forward", sourceReader["is_forward"]);
                        targetCmd.Parameters.AddWithValue("@was_downgraded", sourceReader["was_downgraded"]);
                        targetCmd.Parameters.AddWithValue("@is_archive", sourceReader["is_archive"]);
                        targetCmd.Parameters.AddWithValue("@cache_has_attachments", sourceReader["cache_has_attachments"]);
                        targetCmd.Parameters.AddWithValue("@cache_roomnames", sourceReader["cache_roomnames"]);
                        targetCmd.Parameters.AddWithValue("@was_data_detected", sourceReader["was_data_detected"]);
                        targetCmd.Parameters.AddWithValue("@was_deduplicated", sourceReader["was_deduplicated"]);
                        // A row whose insert throws, for example by breaking a constraint, only
                        // increments failed. The loop moves on and the transaction stays open for
                        // the remaining rows.
                        try
                        {
                            targetCmd.ExecuteNonQuery();
                            success++;
                        }
                        catch (Exception)
                        {
                            failed++;
                        }
                    }
                    // The commit comes after the last row is read and before the reader is
                    // disposed. An exception thrown outside the per-row try skips this line, and
                    // disposing the transaction then rolls the inserts back.
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Runs the four note table steps on one command pair. ZNEXTID comes first and ZNOTE comes
        /// before its body and change tables. Only the ZNOTE step reports success and failed counts
        /// back to the caller.
        /// </summary>
        private void TransferNoteDbTables(SqliteConnection sourceConn, SqliteConnection targetConn, string minIosVersion, ref int success, ref int failed)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer note DB");
            using (SqliteCommand sourceCmd = new SqliteCommand(sourceConn))
            {
                using (SqliteCommand targetCmd = new SqliteCommand(targetConn))
                {
                    TransferZNEXTID(sourceCmd, targetCmd, minIosVersion);
                    TransferZNOTE(sourceCmd, targetCmd, minIosVersion, ref success, ref failed);
                    TransferZNOTEBODYTable(sourceCmd, targetCmd, minIosVersion);
                    TransferZNOTECHANGETable(sourceCmd, targetCmd, minIosVersion);
                }
            }
        }

        /// <summary>
        /// Copies NotificationChanges with no version switch: the target is cleared and every
        /// source row is reinserted with its seven columns. Unlike the message copy, an insert
        /// failure is not caught here. It ends the method with the transaction uncommitted, and the
        /// open transaction is rolled back when disposed.
        /// </summary>
        private void TransferNotificationChangesTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer NotificationChanges table");
            ClearTable(targetCmd, "NotificationChanges");
            sourceCmd.CommandText = @"SELECT record, type, entity_type, calendar_id, external_id, UUID, store_id FROM NotificationChanges;";
            targetCmd.CommandText = @"insert into NotificationChanges(record, type, entity_type, calendar_id, external_id, UUID, store_id) values(@record, @type, @entity_type, @calendar_id, @external_id, @UUID,@store_id )";
            // All inserts share one transaction, and the commit below runs only after the reader
            // has returned every row.
            using (SqliteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader sourceReader = sourceCmd.ExecuteReader())
                {
                    while (sourceReader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@record", sourceReader["record"]);
                        targetCmd.Parameters.AddWithValue("@type", sourceReader["type"]);
                        targetCmd.Parameters.AddWithValue("@entity_type", sourceReader["entity_type"]);
                        targetCmd.Parameters.AddWithValue("@calendar_id", sourceReader["calendar_id"]);
                        targetCmd.Parameters.AddWithValue("@external_id", sourceReader["external_id"]);
                        targetCmd.Parameters.AddWithValue("@UUID", sourceReader["UUID"]);
                        targetCmd.Parameters.AddWithValue("@store_id", sourceReader["store_id"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies Notification with its source ROWIDs. Neither statement depends on minIosVersion,
        /// so the parameter has no effect here.
        /// </summary>
        private void TransferNotificationTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer Notification table");
            // The target table is emptied before the copy, so a repeated run does not meet the
            // rows of an earlier one.
            ClearTable(targetCmd, "Notification");
            sourceCmd.CommandText = @"SELECT ROWID, entity_type, calendar_id, external_id, external_mod_tag, UUID, summary, creation_date, last_modified, status, host_url, in_reply_to, identity_id, alerted FROM Notification;";
            targetCmd.CommandText = @"insert into Notification (ROWID, entity_type, calendar_id, external_id, external_mod_tag, UUID, summary, creation_date, last_modified, status, host_url, in_reply_to, identity_id, alerted)
                                        values(@ROWID, @entity_type, @calendar_id, @external_id, @external_mod_tag, @UUID, @summary, @creation_date, @last_modified, 
                                        @status, @host_url, @in_reply_to, @identity_id, @alerted)";
            using (SqliteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader sourceReader = sourceCmd.ExecuteReader())
                {
                    while (sourceReader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@ROWID", sourceReader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@entity_type", sourceReader["entity_type"]);
                        targetCmd.Parameters.AddWithValue("@calendar_id", sourceReader["calendar_id"]);
                        targetCmd.Parameters.AddWithValue("@external_id", sourceReader["external_id"]);
                        targetCmd.Parameters.AddWithValue("@external_mod_tag", sourceReader["external_mod_tag"]);
                        targetCmd.Parameters.AddWithValue("@UUID", sourceReader["UUID"]);
                        targetCmd.Parameters.AddWithValue("@summary", sourceReader["summary"]);
                        // Positions 7 and 8 are creation_date and last_modified in the SELECT
                        // above. A NULL is passed on as DBNull. Any other value is read with
                        // GetDouble, so a stored integer 400000000 is bound as the double
                        // 400000000.0.
                        targetCmd.Parameters.AddWithValue("@creation_date", DBNull.Value == sourceReader.GetValue(7) ? sourceReader.GetValue(7) : sourceReader.GetDouble(7));
                        targetCmd.Parameters.AddWithValue("@last_modified", DBNull.Value == sourceReader.GetValue(8) ? sourceReader.GetValue(8) : sourceReader.GetDouble(8));
                        targetCmd.Parameters.AddWithValue("@status", sourceReader["status"]);
                        targetCmd.Parameters.AddWithValue("@host_url", sourceReader["host_url"]);
                        targetCmd.Parameters.AddWithValue("@in_reply_to", sourceReader["in_reply_to"]);
                        targetCmd.Parameters.AddWithValue("@identity_id", sourceReader["identity_id"]);
                        targetCmd.Parameters.AddWithValue("@alerted", sourceReader["alerted"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // A failed insert above throws past this commit, and every row of this table is
                // then rolled back together.
                transaction.Commit();
            }
        }
        
        /// <summary>
        /// Copies OccurrenceCacheDays. Only day, at position 2 of the SELECT, goes through the
        /// NULL-or-double rule, while calendar_id, store_id and count pass through as read.
        /// </summary>
        private void TransferOccurenceCacheDays(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer OccurrenceCacheDays table");
            ClearTable(targetCmd, "OccurrenceCacheDays");
            sourceCmd.CommandText = @"SELECT calendar_id, store_id, day, count FROM OccurrenceCacheDays;";
            targetCmd.CommandText = @"insert into OccurrenceCacheDays(calendar_id, store_id, day, count) values(@calendar_id, @store_id, @day, @count)";
            using (SqliteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader sourceReader = sourceCmd.ExecuteReader())
                {
                    while (sourceReader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@calendar_id", sourceReader["calendar_id"]);
                        targetCmd.Parameters.AddWithValue("@store_id", sourceReader["store_id"]);
                        // The index 2 matches day's place in the SELECT. Reordering the column
                        // list there would require changing this number.
                        targetCmd.Parameters.AddWithValue("@day", DBNull.Value == sourceReader.GetValue(2) ? sourceReader.GetValue(2) : sourceReader.GetDouble(2));
                        targetCmd.Parameters.AddWithValue("@count", sourceReader["count"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies OccurrenceCache. The day and three occurrence date columns sit at positions 0, 4,
        /// 5 and 6 of the SELECT, and each is bound as either DBNull or a double.
        /// </summary>
        private void TransferOccurenceCacheTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer OccurrenceCache table");
            ClearTable(targetCmd, "OccurrenceCache");
            sourceCmd.CommandText = @"SELECT day, event_id, calendar_id, store_id, occurrence_date, occurrence_start_date, occurrence_end_date FROM OccurrenceCache;";
            targetCmd.CommandText = @"insert into OccurrenceCache(day, event_id, calendar_id, store_id, occurrence_date, occurrence_start_date, occurrence_end_date) values(@day, @event_id, @calendar_id, @store_id, @occurrence_date, @occurrence_start_date, @occurrence_end_date)";
            using (SqliteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader sourceReader = sourceCmd.ExecuteReader())
                {
                    while (sourceReader.Read())
                    {
                        // These positional indexes depend on the SELECT column order. Adding a
                        // column ahead of day would shift all four numbers.
                        targetCmd.Parameters.AddWithValue("@day", DBNull.Value == sourceReader.GetValue(0) ? sourceReader.GetValue(0) : sourceReader.GetDouble(0));
                        targetCmd.Parameters.AddWithValue("@event_id", sourceReader["event_id"]);
                        targetCmd.Parameters.AddWithValue("@calendar_id", sourceReader["calendar_id"]);
                        targetCmd.Parameters.AddWithValue("@store_id", sourceReader["store_id"]);
                        targetCmd.Parameters.AddWithValue("@occurrence_date", DBNull.Value == sourceReader.GetValue(4) ? sourceReader.GetValue(4) : sourceReader.GetDouble(4));
                        targetCmd.Parameters.AddWithValue("@occurrence_start_date", DBNull.Value == sourceReader.GetValue(5) ? sourceReader.GetValue(5) : sourceReader.GetDouble(5));
                        targetCmd.Parameters.AddWithValue("@occurrence_end_date", DBNull.Value == sourceReader.GetValue(6) ? sourceReader.GetValue(6) : sourceReader.GetDouble(6));
                        // Uncaught like the other calendar copies, so one failing row ends the
                        // method before the commit.
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies ParticipantChanges. Both versions read the same nine columns, but only the iOS
        /// 7/8 insert writes comment.
        /// </summary>
        private void TransferParticipantChangesTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer ParticipantChanges table");
            string iOS7SelPartChg = @"SELECT record, type, entity_type, owner_id, UUID, email, comment, store_id, calendar_id FROM ParticipantChanges;";
            string iOS7InsPartChg = @"insert into ParticipantChanges(record, type, entity_type, owner_id, UUID, email, comment, store_id, calendar_id) values(@record, @type, @entity_type, @owner_id, @UUID, @email, @comment, @store_id, @calendar_id)";

            // The iOS6 SELECT still names comment, so the source table must have that column even
            // though the iOS6 insert leaves it out.
            string iOS6SelPartChg = @"SELECT record, type, entity_type, owner_id, UUID, email, comment, store_id, calendar_id FROM ParticipantChanges;";
            string iOS6InsPartChg = @"insert into ParticipantChanges(record, type, entity_type, owner_id, UUID, email, store_id, calendar_id) values(@record, @type, @entity_type, @owner_id, @UUID, @email,@store_id, @calendar_id)";
            // Clearing happens before the statements are assigned. The version switch then
            // overwrites targetCmd's text whatever ClearTable left there.
            ClearTable(targetCmd, "ParticipantChanges");
            if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
            {
                sourceCmd.CommandText = iOS7SelPartChg;
                targetCmd.CommandText = iOS7InsPartChg;
            }

            if (minIosVersion == MIN_IOS6_VERSION)
            {
                sourceCmd.CommandText = iOS6SelPartChg;
                targetCmd.CommandText = iOS6InsPartChg;
            }
            using (SqliteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader sourceReader = sourceCmd.ExecuteReader())
                {
                    while (sourceReader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@record", sourceReader["record"]);
                        targetCmd.Parameters.AddWithValue("@type", sourceReader["type"]);
                        targetCmd.Parameters.AddWithValue("@entity_type", sourceReader["entity_type"]);
                        targetCmd.Parameters.AddWithValue("@owner_id", sourceReader["owner_id"]);
                        targetCmd.Parameters.AddWithValue("@UUID", sourceReader["UUID"]);
                        targetCmd.Parameters.AddWithValue("@email", sourceReader["email"]);
                        // @comment is bound only when the chosen insert contains it, which keeps
                        // the bound names in step with the statement text.
                        if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
                        {
                            targetCmd.Parameters.AddWithValue("@comment", sourceReader["comment"]);
                        }
                        targetCmd.Parameters.AddWithValue("@store_id", sourceReader["store_id"]);
                        targetCmd.Parameters.AddWithValue("@calendar_id", sourceReader["calendar_id"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies Participant with source ROWIDs. The iOS 7/8 statements carry four more columns
        /// than the iOS6 pair: comment, schedule_agent, flags and last_modified.
        /// </summary>
        private void TransferParticipantTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer Participant table");
            ClearTable(targetCmd, "Participant");
            string iOS7SelPart = @"SELECT ROWID, entity_type, type, status, pending_status, role, identity_id, owner_id, external_rep, UUID, email, is_self, comment, schedule_agent, flags, last_modified FROM Participant;";
            string iOS7InsPart = @"insert into Participant (ROWID, entity_type, type, status, pending_status, role, identity_id, owner_id, external_rep, UUID, email, is_self, comment, schedule_agent, flags, last_modified)
                                        values(@ROWID, @entity_type, @type, @status, @pending_status, @role, @identity_id, @owner_id, @external_rep, @UUID, @email, @is_self, @comment, @schedule_agent, @flags, @last_modified)";
            string iOS6SelPart = @"SELECT ROWID, entity_type, type, status, pending_status, role, identity_id, owner_id, external_rep, UUID, email, is_self FROM Participant;";
            string iOS6InsPart = @"insert into Participant (ROWID, entity_type, type, status, pending_status, role, identity_id, owner_id, external_rep, UUID, email, is_self)
                                        values(@ROWID, @entity_type, @type, @status, @pending_status, @role, @identity_id, @owner_id, @external_rep, @UUID, @email, @is_self)";
            // With no matching constant, neither branch assigns text, and the commands keep what
            // ClearTable or an earlier step left in them.
            if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
            {
                sourceCmd.CommandText = iOS7SelPart;
                targetCmd.CommandText = iOS7InsPart;
            }
            if (minIosVersion == MIN_IOS6_VERSION)
            {
                sourceCmd.CommandText = iOS6SelPart;
                targetCmd.CommandText = iOS6InsPart;
            }
            using (SqliteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader sourceReader = sourceCmd.ExecuteReader())
                {
                    while (sourceReader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@ROWID", sourceReader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@entity_type", sourceReader["entity_type"]);
                        targetCmd.Parameters.AddWithValue("@type", sourceReader["type"]);
                        targetCmd.Parameters.AddWithValue("@status", sourceReader["status"]);
                        targetCmd.Parameters.AddWithValue("@pending_status", sourceReader["pending_status"]);
                        targetCmd.Parameters.AddWithValue("@role", sourceReader["role"]);
                        targetCmd.Parameters.AddWithValue("@identity_id", sourceReader["identity_id"]);
                        targetCmd.Parameters.AddWithValue("@owner_id", sourceReader["owner_id"]);
                        targetCmd.Parameters.AddWithValue("@external_rep", sourceReader["external_rep"]);
                        targetCmd.Parameters.AddWithValue("@UUID", sourceReader["UUID"]);
                        targetCmd.Parameters.AddWithValue("@email", sourceReader["email"]);
                        targetCmd.Parameters.AddWithValue("@is_self", sourceReader["is_self"]);
                        // These four parameters exist only in the iOS 7/8 insert, so they are
                        // bound only in that case.
                        if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
                        {
                            targetCmd.Parameters.AddWithValue("@comment", sourceReader["comment"]);
                            targetCmd.Parameters.AddWithValue("@schedule_agent", sourceReader["schedule_agent"]);
                            targetCmd.Parameters.AddWithValue("@flags", sourceReader["flags"]);
                            targetCmd.Parameters.AddWithValue("@last_modified", DBNull.Value == sourceReader.GetValue(14) ? sourceReader.GetValue(14) : sourceReader.GetDouble(14));
                        }
                        targetCmd.ExecuteNonQuery();
                        
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Replaces six named plist files in the target backup folder with the source's copies. It
        /// then passes the names still in the list to UpdateTargetBackupItemMBDBFiles. A name whose
        /// source file is absent, while its target is gone, is dropped. The update step therefore
        /// sees only names that were copied or whose old target file stayed in place.
        /// </summary>
        private void TransferPlistFiles(string sourceBackupPath, string targetBackupPath, string sourceIOSVersion, string targetIOSVersion)
        {
            // A mutable list is used because names are removed from it during the loop. The list
            // in its final state is what the update step receives.
            List<string> plists = new List<string> { PREFRENCES_PLIST_NAME, MOBIELGESTALT_PLIST_NAME, PROBE_PLIST_NAME, ACCOUNTSEXIST_PLIST_NAME, WIFI_PLIST_NAME, OSTHERMALSTATUS_PLIST_NAME };
            // Any exception not caught by the inner delete handler ends the whole loop, for
            // example one from File.Copy. Names not yet visited stay in the list, and the update
            // call below still runs.
            try
            {
                for (int i = 0; i < plists.Count; i++)
                {
                    string sourcePlist = Path.Combine(sourceBackupPath, plists[i]);
                    string targetPlist = Path.Combine(targetBackupPath, plists[i]);
                    // An existing target file is deleted first because File.Copy without an
                    // overwrite flag throws when the destination exists. If deletion fails, the
                    // error is logged and the old file is kept.
                    if (File.Exists(targetPlist))
                    {
                        try
                        {
                            File.Delete(targetPlist);
                        }
                        catch (Exception ex)
                        {
                            LogMessager.WriteInfo("------error------:clone error while copy plist to targetbackup:" + ex.StackTrace.ToString());
                        }
                    }
                    // Checked again so that a file whose deletion failed is neither copied over
                    // nor removed from the list.
                    if (!File.Exists(targetPlist))
                    {
                        if (File.Exists(sourcePlist))
                        {
                            File.Copy(sourcePlist, targetPlist);
                        }
                        else
                        {
                            // Removing a name shifts the later names down one slot, so i steps
                            // back to revisit the same index. With six names and the second one
                            // missing, i goes 1, then 0, then 1 again, now pointing at what was
                            // the third name.
                            plists.RemoveAt(i);
                            i--;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, not the message, and the method carries on to
                // the update step.
                LogMessager.WriteInfo("----error----:copy system plist to device error." + ex.StackTrace.ToString());
            }
            // Runs whether or not the copy loop finished, with the list as it was left above.
            UpdateTargetBackupItemMBDBFiles(targetBackupPath, plists);
        }
    }
}
