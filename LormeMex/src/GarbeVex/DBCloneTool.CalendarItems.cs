/*
 * Copies six SQLite tables from a source database to a target one: CalendarItemChanges,
 * CalendarItem, Calendar, ABAccount, ABFullSizeImage and ABGroupChanges. Each method follows the
 * same path. It clears the target table, puts a SELECT on sourceCmd and a parameterised INSERT on
 * targetCmd, then streams the source rows through a reader and inserts them one at a time inside a
 * single transaction on the target connection. CalendarItem and Calendar pick shorter or longer
 * column lists from minIosVersion. Both commands are shared across all the methods, and each
 * method overwrites their CommandText, so the text left on them after a call is that call's.
 */
using BriviTec.SysLog;
using System;
using System.Data;
using System.Windows.Forms;

namespace GarbeVex
{
    public partial class DBCloneTool
    {
         /// <summary>
         /// Copies CalendarItemChanges row by row using the same eleven-column list for every
         /// minIosVersion. Only the record column serves as a key, and no ROWID is read or written.
         /// </summary>
         private void TransCalendarItemChangesTable(Mono.Data.Sqlite.SqliteCommand sourceCmd, Mono.Data.Sqlite.SqliteCommand targetCmd, string minIosVersion)
        {
            // The step marker is logged before any table work, so a failure during the copy shows
            // up in the log after this line.
            LogMessager.WriteInfo("----Step----:Clone Transfer CalendarItemChanges table");
            // The target table is cleared before the transaction below begins. If a later insert
            // throws, the rollback undoes the inserts but not this clearing. The copy replaces the
            // target's content rather than merging with it.
            ClearTable(targetCmd, "CalendarItemChanges");

            // Every column is named explicitly, and the loop below reads each one back by this
            // name. Any column bound later must therefore appear in this list.
            sourceCmd.CommandText = "SELECT record, type, calendar_id, external_id, " +
                            @"unique_identifier, UUID, entity_type, store_id, has_dirty_instance_attributes, 
                            old_calendar_id, old_external_id FROM CalendarItemChanges;";

            // The parameter names match the column names one to one, and each row fills all eleven
            // before the insert runs.
            targetCmd.CommandText = @"insert into CalendarItemChanges(record, type, calendar_id, external_id, 
                                    unique_identifier, UUID, entity_type, store_id,
                                    has_dirty_instance_attributes, old_calendar_id,
                                    old_external_id) 
                                    values(@record, @type, @calendar_id, @external_id, 
                                    @unique_identifier, @UUID, @entity_type, @store_id,
                                    @has_dirty_instance_attributes, @old_calendar_id,
                                    @old_external_id)";

            // The transaction is begun on the target connection, which is the connection the
            // inserts run on. They all commit together, and if any step throws, disposing the
            // uncommitted transaction rolls them back.
            using (Mono.Data.Sqlite.SqliteTransaction tran = targetCmd.Connection.BeginTransaction())
            {
                // Rows are streamed one at a time rather than loaded in full. An empty source
                // table skips the loop and commits an empty target table.
                using (Mono.Data.Sqlite.SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Values pass through exactly as the reader returns them, DBNull included,
                        // so NULL columns stay NULL in the target.
                        targetCmd.Parameters.AddWithValue("@record", reader["record"]);
                        targetCmd.Parameters.AddWithValue("@type", reader["type"]);
                        targetCmd.Parameters.AddWithValue("@calendar_id", reader["calendar_id"]);
                        targetCmd.Parameters.AddWithValue("@external_id", reader["external_id"]);
                        targetCmd.Parameters.AddWithValue("@unique_identifier", reader["unique_identifier"]);
                        targetCmd.Parameters.AddWithValue("@UUID", reader["UUID"]);
                        targetCmd.Parameters.AddWithValue("@entity_type", reader["entity_type"]);
                        targetCmd.Parameters.AddWithValue("@store_id", reader["store_id"]);
                        targetCmd.Parameters.AddWithValue("@has_dirty_instance_attributes", reader["has_dirty_instance_attributes"]);
                        targetCmd.Parameters.AddWithValue("@old_calendar_id", reader["old_calendar_id"]);
                        targetCmd.Parameters.AddWithValue("@old_external_id", reader["old_external_id"]);
                        // One insert runs per source row. A constraint failure here throws out of
                        // both using blocks before Commit is reached.
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // Commit runs only after the reader block has closed, so every source row has
                // already been inserted.
                tran.Commit();
            }
        }

        /// <summary>
        /// Copies CalendarItem. When minIosVersion is MIN_IOS7_VERSION or "8", all 52 columns are
        /// copied. When it is MIN_IOS6_VERSION, the last column is dropped. Dates are read by
        /// ordinal and forced to doubles, and every other column is copied by name.
        /// </summary>
        private void TransCalendarItemTable(Mono.Data.Sqlite.SqliteCommand sourceCmd, Mono.Data.Sqlite.SqliteCommand targetCmd, string minIosVersion)        {
            // The step is logged before the command texts are built or the target is touched.
            LogMessager.WriteInfo("----Step----:Clone Transfer CalendarItem table");

            // Full select for versions 7 and 8, with 52 columns from ROWID at ordinal 0 to
            // participation_status_modified_date at ordinal 51. The date columns in the loop are
            // read by ordinal, so adding or reordering a column here shifts them.
            string sqliteCommandText1 = "SELECT ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, " +
                            @"calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, 
                            status, invitation_status, availability, privacy_level, 
                            url, last_modified, sequence_num, birthday_id, 
                            modified_properties, external_tracking_status, external_id, 
                            external_mod_tag, unique_identifier, external_schedule_id, 
                            external_rep, response_comment, hidden, has_recurrences, 
                            has_attendees, UUID, entity_type, priority, 
                            due_date, due_tz, due_all_day, completion_date, creation_date, 
                            conference, display_order, created_by_id, modified_by_id, 
                            shared_item_created_date, shared_item_created_tz, 
                            shared_item_modified_date, shared_item_modified_tz, 
                            invitation_changed_properties, default_alarm_removed, 
                            phantom_master, 
                            participation_status_modified_date FROM CalendarItem;";

            // Select used for version "6": the one above up to phantom_master, as a version 6 table
            // has no participation_status_modified_date.
            string sqliteCommandText2 = sqliteCommandText1.Substring(0, sqliteCommandText1.IndexOf("phantom_master") + "phantom_master".Length) + " FROM CalendarItem;";

            // Insert for versions 7 and 8. It lists the same 52 columns in the same order as the
            // full select, each bound from a parameter of the same name.
            string targeSqliteCommandText1 = @"insert into CalendarItem (ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, 
                                        calendar_id, orig_item_id,
                                        orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, 
                                        url, last_modified, sequence_num, 
                                        birthday_id, modified_properties, external_tracking_status, external_id, 
                                        external_mod_tag, unique_identifier, external_schedule_id, external_rep, 
                                        response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, 
                                        creation_date, conference, display_order, created_by_id, modified_by_id, 
                                        shared_item_created_date, shared_item_created_tz, 
                                        shared_item_modified_date, shared_item_modified_tz, 
                                        invitation_changed_properties, default_alarm_removed, 
                                        phantom_master, 
                                        participation_status_modified_date)
                                        values(@ROWID, @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, 
                                        @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, 
                                        @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, 
                                        @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date, @conference, @display_order, @created_by_id, @modified_by_id, 
                                        @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, 
                                        @invitation_changed_properties, @default_alarm_removed, 
                                        @phantom_master, 
                                        @participation_status_modified_date)";

            // Insert for version 6. It matches the insert above but stops at phantom_master,
            // giving 51 columns that fit the shortened select.
            string targeSqliteCommandText2 = @"insert into CalendarItem (ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, 
                                        calendar_id, orig_item_id,
                                        orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, 
                                        url, last_modified, sequence_num, 
                                        birthday_id, modified_properties, external_tracking_status, external_id, 
                                        external_mod_tag, unique_identifier, external_schedule_id, external_rep, 
                                        response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, 
                                        creation_date, conference, display_order, created_by_id, modified_by_id, 
                                        shared_item_created_date, shared_item_created_tz, 
                                        shared_item_modified_date, shared_item_modified_tz, 
                                        invitation_changed_properties, default_alarm_removed, 
                                        phantom_master)
                                        values(@ROWID, @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, 
                                        @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, 
                                        @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, 
                                        @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date, @conference, @display_order, @created_by_id, @modified_by_id, 
                                        @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, 
                                        @invitation_changed_properties, @default_alarm_removed, 
                                        @phantom_master)";




            // The table is cleared before the version check, so it is emptied whichever branch
            // runs.
            ClearTable(targetCmd, "CalendarItem");
            // MIN_IOS7_VERSION and the literal "8" both choose the 52-column select and insert
            // pair.
            if (minIosVersion == MIN_IOS7_VERSION || minIosVersion=="8")
            {
                sourceCmd.CommandText = sqliteCommandText1;
                targetCmd.CommandText = targeSqliteCommandText1;
            }
            // Version "6" reads without participation_status_modified_date, as it writes.
            if (minIosVersion == MIN_IOS6_VERSION)
            {
                // The shortened select is cut from the full one just after the first occurrence of
                // phantom_master. For example, "..., default_alarm_removed, phantom_master,
                // participation_status_modified_date FROM CalendarItem;" becomes "...,
                // default_alarm_removed, phantom_master FROM CalendarItem;". Ordinals 0 to 50 stay
                // the same, so the ordinal reads below still line up.
                sourceCmd.CommandText = sqliteCommandText2;
                targetCmd.CommandText = targeSqliteCommandText2;
            }

            // All CalendarItem inserts share this one transaction and commit together after the
            // last source row.
            using (Mono.Data.Sqlite.SqliteTransaction tran = targetCmd.Connection.BeginTransaction())
            {
                using (Mono.Data.Sqlite.SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    // Each pass binds one source row's values and runs one insert.
                    while (reader.Read())
                    {
                        // Columns without special handling are read by name and passed through as
                        // the reader's object values, NULLs included.
                        targetCmd.Parameters.AddWithValue("@ROWID", reader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@summary", reader["summary"]);
                        targetCmd.Parameters.AddWithValue("@location_id", reader["location_id"]);
                        targetCmd.Parameters.AddWithValue("@description", reader["description"]);
                        // Date columns are read by ordinal. A DBNull value passes through
                        // unchanged, because GetDouble on a NULL column would throw. Any other
                        // value is turned into a double, so the parameter is bound as a real
                        // number. Ordinal 4 is start_date in both selects.
                        targetCmd.Parameters.AddWithValue("@start_date", (DBNull.Value == reader.GetValue(4)) ? reader.GetValue(4) : reader.GetDouble(4));
                        targetCmd.Parameters.AddWithValue("@start_tz", reader["start_tz"]);
                        // Ordinal 6 is end_date in both selects, and the same NULL-or-double rule
                        // applies.
                        targetCmd.Parameters.AddWithValue("@end_date", (DBNull.Value == reader.GetValue(6)) ? reader.GetValue(6) : reader.GetDouble(6));
                        targetCmd.Parameters.AddWithValue("@all_day", reader["all_day"]);
                        targetCmd.Parameters.AddWithValue("@calendar_id", reader["calendar_id"]);
                        targetCmd.Parameters.AddWithValue("@orig_item_id", reader["orig_item_id"]);
                        // Ordinal 10 is orig_date, handled with the same NULL-or-double rule.
                        targetCmd.Parameters.AddWithValue("@orig_date", (DBNull.Value == reader.GetValue(10)) ? reader.GetValue(10) : reader.GetDouble(10));
                        targetCmd.Parameters.AddWithValue("@organizer_id", reader["organizer_id"]);
                        targetCmd.Parameters.AddWithValue("@self_attendee_id", reader["self_attendee_id"]);
                        targetCmd.Parameters.AddWithValue("@status", reader["status"]);
                        targetCmd.Parameters.AddWithValue("@invitation_status", reader["invitation_status"]);
                        targetCmd.Parameters.AddWithValue("@availability", reader["availability"]);
                        targetCmd.Parameters.AddWithValue("@privacy_level", reader["privacy_level"]);
                        targetCmd.Parameters.AddWithValue("@url", reader["url"]);
                        // Ordinal 18 is last_modified, handled with the same NULL-or-double rule.
                        targetCmd.Parameters.AddWithValue("@last_modified", (DBNull.Value == reader.GetValue(18)) ? reader.GetValue(18) : reader.GetDouble(18));
                        targetCmd.Parameters.AddWithValue("@sequence_num", reader["sequence_num"]);
                        targetCmd.Parameters.AddWithValue("@birthday_id", reader["birthday_id"]);
                        targetCmd.Parameters.AddWithValue("@modified_properties", reader["modified_properties"]);
                        targetCmd.Parameters.AddWithValue("@external_tracking_status", reader["external_tracking_status"]);
                        targetCmd.Parameters.AddWithValue("@external_id", reader["external_id"]);
                        targetCmd.Parameters.AddWithValue("@external_mod_tag", reader["external_mod_tag"]);
                        targetCmd.Parameters.AddWithValue("@unique_identifier", reader["unique_identifier"]);
                        targetCmd.Parameters.AddWithValue("@external_schedule_id", reader["external_schedule_id"]);
                        targetCmd.Parameters.AddWithValue("@external_rep", reader["external_rep"]);
                        targetCmd.Parameters.AddWithValue("@response_comment", reader["response_comment"]);
                        targetCmd.Parameters.AddWithValue("@hidden", reader["hidden"]);
                        targetCmd.Parameters.AddWithValue("@has_recurrences", reader["has_recurrences"]);
                        targetCmd.Parameters.AddWithValue("@has_attendees", reader["has_attendees"]);
                        targetCmd.Parameters.AddWithValue("@UUID", reader["UUID"]);
                        targetCmd.Parameters.AddWithValue("@entity_type", reader["entity_type"]);
                        targetCmd.Parameters.AddWithValue("@priority", reader["priority"]);
                        // Ordinal 35 is due_date, handled with the same NULL-or-double rule.
                        targetCmd.Parameters.AddWithValue("@due_date", (DBNull.Value == reader.GetValue(35)) ? reader.GetValue(35) : reader.GetDouble(35));
                        targetCmd.Parameters.AddWithValue("@due_tz", reader["due_tz"]);
                        targetCmd.Parameters.AddWithValue("@due_all_day", reader["due_all_day"]);
                        // Ordinal 38 is completion_date, handled with the same NULL-or-double
                        // rule.
                        targetCmd.Parameters.AddWithValue("@completion_date", (DBNull.Value == reader.GetValue(38)) ? reader.GetValue(38) : reader.GetDouble(38));
                        // Ordinal 39 is creation_date, handled with the same NULL-or-double rule.
                        targetCmd.Parameters.AddWithValue("@creation_date", (DBNull.Value == reader.GetValue(39)) ? reader.GetValue(39) : reader.GetDouble(39));
                        targetCmd.Parameters.AddWithValue("@conference", reader["conference"]);
                        targetCmd.Parameters.AddWithValue("@display_order", reader["display_order"]);
                        targetCmd.Parameters.AddWithValue("@created_by_id", reader["created_by_id"]);
                        targetCmd.Parameters.AddWithValue("@modified_by_id", reader["modified_by_id"]);
                        // Ordinal 44 is shared_item_created_date, handled with the same
                        // NULL-or-double rule.
                        targetCmd.Parameters.AddWithValue("@shared_item_created_date", (DBNull.Value == reader.GetValue(44)) ? reader.GetValue(44) : reader.GetDouble(44));
                        targetCmd.Parameters.AddWithValue("@shared_item_created_tz", reader["shared_item_created_tz"]);
                        // Ordinal 46 is shared_item_modified_date, handled with the same
                        // NULL-or-double rule.
                        targetCmd.Parameters.AddWithValue("@shared_item_modified_date", (DBNull.Value == reader.GetValue(46)) ? reader.GetValue(46) : reader.GetDouble(46));
                        targetCmd.Parameters.AddWithValue("@shared_item_modified_tz", reader["shared_item_modified_tz"]);
                        targetCmd.Parameters.AddWithValue("@invitation_changed_properties", reader["invitation_changed_properties"]);
                        targetCmd.Parameters.AddWithValue("@default_alarm_removed", reader["default_alarm_removed"]);
                        // phantom_master is the last column the two selects share, and it is the
                        // final parameter of the version-6 insert.
                        targetCmd.Parameters.AddWithValue("@phantom_master", reader["phantom_master"]);
                        // Ordinal 51 exists only in the 52-column select. A version-6 reader has
                        // ordinals 0 to 50 only, and its insert has no matching parameter, so this
                        // bind is limited to versions 7 and 8.
                        if (minIosVersion == MIN_IOS7_VERSION||minIosVersion=="8")
                        {
                            // participation_status_modified_date follows the same NULL-or-double
                            // rule as the other dates.
                            targetCmd.Parameters.AddWithValue("@participation_status_modified_date", (DBNull.Value == reader.GetValue(51)) ? reader.GetValue(51) : reader.GetDouble(51));
                        }
                        // The insert runs with whichever column list was chosen above.
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // Committing here makes the whole CalendarItem copy visible at once.
                tran.Commit();
            }
        }

        /// <summary>
        /// Copies Calendar. Versions 7 and 8 copy 32 columns, and version 6 copies 26. Unlike
        /// CalendarItem, every read is by column name, so column order in the selects does not
        /// affect the reads.
        /// </summary>
        private void TransCalendarTable(Mono.Data.Sqlite.SqliteCommand sourceCmd, Mono.Data.Sqlite.SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer Calendar table");

            // The table is cleared first, before the column lists are chosen.
            ClearTable(targetCmd, "Calendar");
            // Select for versions 7 and 8. Compared with the version-6 list, it adds
            // symbolic_color_name after color and five trailing columns: notes, bulk_requests,
            // subcal_account_id, push_key and digest, for 32 in all.
            string sourceSqliteCommandText_1 = "SELECT ROWID, store_id, title, flags, color, symbolic_color_name, " +
                @"color_is_display, type, supported_entity_types, external_id, 
                external_mod_tag, external_id_tag, external_rep, display_order, 
                UUID, shared_owner_name, shared_owner_email, sharing_status, 
                sharing_invitation_response, published_URL, is_published, 
                invitation_status, sync_token, self_identity_id, self_identity_email, 
                owner_identity_id, owner_identity_email, 
                notes, bulk_requests, subcal_account_id, push_key, digest FROM Calendar;";

            // Insert matching the 32-column select, with one parameter per column of the same
            // name.
            string targetSqliteCommandText_1 = @"insert into Calendar (ROWID, store_id, title, flags, color, symbolic_color_name, 
                                                color_is_display, type, supported_entity_types, external_id, 
                                                external_mod_tag, external_id_tag, external_rep, display_order, 
                                                UUID, shared_owner_name, shared_owner_email, sharing_status, 
                                                sharing_invitation_response, published_URL, is_published, 
                                                invitation_status, sync_token, self_identity_id, self_identity_email, 
                                                owner_identity_id, owner_identity_email, notes, bulk_requests , subcal_account_id, push_key, digest)
                                        values(@ROWID, @store_id, @title, @flags, @color, @symbolic_color_name, 
                                        @color_is_display, @type, @supported_entity_types, 
                                        @external_id, @external_mod_tag, @external_id_tag, @external_rep, @display_order, @UUID, @shared_owner_name, @shared_owner_email, @sharing_status, 
                                        @sharing_invitation_response, @published_URL, @is_published, 
                                        @invitation_status, @sync_token, @self_identity_id, @self_identity_email, @owner_identity_id, 
                                        @owner_identity_email, @notes, @bulk_requests, @subcal_account_id, @push_key, @digest)";
            // Select for version 6, with 26 columns and neither symbolic_color_name nor the five
            // trailing columns.
            string sourceSqliteCommandText_2 = @"SELECT ROWID, store_id, title, flags, color, " +
            @"color_is_display, type, supported_entity_types, external_id, 
                external_mod_tag, external_id_tag, external_rep, display_order, 
                UUID, shared_owner_name, shared_owner_email, sharing_status, 
                sharing_invitation_response, published_URL, is_published, 
                invitation_status, sync_token, self_identity_id, self_identity_email, 
                owner_identity_id, owner_identity_email FROM Calendar;";

            // Insert matching the 26-column select.
            string targetSqliteCommandText_2 = @"insert into Calendar (ROWID, store_id, title, flags, color, 
                                                color_is_display, type, supported_entity_types, external_id, 
                                                external_mod_tag, external_id_tag, external_rep, display_order, 
                                                UUID, shared_owner_name, shared_owner_email, sharing_status, 
                                                sharing_invitation_response, published_URL, is_published, 
                                                invitation_status, sync_token, self_identity_id, self_identity_email, 
                                                owner_identity_id, owner_identity_email)
                                        values(@ROWID, @store_id, @title, @flags, @color, @color_is_display, @type, @supported_entity_types, 
                                        @external_id, @external_mod_tag, @external_id_tag, @external_rep, @display_order, @UUID, @shared_owner_name, @shared_owner_email, @sharing_status, 
                                        @sharing_invitation_response, @published_URL, @is_published, 
                                        @invitation_status, @sync_token, @self_identity_id, @self_identity_email, @owner_identity_id, 
                                        @owner_identity_email)";

            // MIN_IOS7_VERSION and the literal "8" choose the 32-column pair.
            if (minIosVersion == MIN_IOS7_VERSION || minIosVersion=="8")
            {
                sourceCmd.CommandText = sourceSqliteCommandText_1;
                targetCmd.CommandText = targetSqliteCommandText_1;
            }

            // MIN_IOS6_VERSION chooses the 26-column pair.
            if (minIosVersion == MIN_IOS6_VERSION )
            {
                sourceCmd.CommandText = sourceSqliteCommandText_2;
                targetCmd.CommandText = targetSqliteCommandText_2;
            }


            // All Calendar inserts run inside this one transaction on the target connection.
            using (Mono.Data.Sqlite.SqliteTransaction tran = targetCmd.Connection.BeginTransaction())
            {
                using (Mono.Data.Sqlite.SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Reads here are by name, so the position of a column in the select does
                        // not matter.
                        targetCmd.Parameters.AddWithValue("@ROWID", reader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@store_id", reader["store_id"]);
                        targetCmd.Parameters.AddWithValue("@title", reader["title"]);
                        targetCmd.Parameters.AddWithValue("@flags", reader["flags"]);
                        targetCmd.Parameters.AddWithValue("@color", reader["color"]);
                        // symbolic_color_name is bound only for versions 7 and 8. The version-6
                        // select does not return it, so reading it by name would fail, and the
                        // version-6 insert has no parameter for it.
                        if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
                        {
                            targetCmd.Parameters.AddWithValue("@symbolic_color_name", reader["symbolic_color_name"]);
                        }
                        targetCmd.Parameters.AddWithValue("@color_is_display", reader["color_is_display"]);
                        targetCmd.Parameters.AddWithValue("@type", reader["type"]);
                        targetCmd.Parameters.AddWithValue("@supported_entity_types", reader["supported_entity_types"]);
                        targetCmd.Parameters.AddWithValue("@external_id", reader["external_id"]);
                        targetCmd.Parameters.AddWithValue("@external_mod_tag", reader["external_mod_tag"]);
                        targetCmd.Parameters.AddWithValue("@external_id_tag", reader["external_id_tag"]);
                        targetCmd.Parameters.AddWithValue("@external_rep", reader["external_rep"]);
                        targetCmd.Parameters.AddWithValue("@display_order", reader["display_order"]);
                        targetCmd.Parameters.AddWithValue("@UUID", reader["UUID"]);
                        targetCmd.Parameters.AddWithValue("@shared_owner_name", reader["shared_owner_name"]);
                        targetCmd.Parameters.AddWithValue("@shared_owner_email", reader["shared_owner_email"]);
                        targetCmd.Parameters.AddWithValue("@sharing_status", reader["sharing_status"]);
                        targetCmd.Parameters.AddWithValue("@sharing_invitation_response", reader["sharing_invitation_response"]);
                        targetCmd.Parameters.AddWithValue("@published_URL", reader["published_URL"]);
                        targetCmd.Parameters.AddWithValue("@is_published", reader["is_published"]);
                        targetCmd.Parameters.AddWithValue("@invitation_status", reader["invitation_status"]);
                        targetCmd.Parameters.AddWithValue("@sync_token", reader["sync_token"]);
                        targetCmd.Parameters.AddWithValue("@self_identity_id", reader["self_identity_id"]);
                        targetCmd.Parameters.AddWithValue("@self_identity_email", reader["self_identity_email"]);
                        targetCmd.Parameters.AddWithValue("@owner_identity_id", reader["owner_identity_id"]);
                        targetCmd.Parameters.AddWithValue("@owner_identity_email", reader["owner_identity_email"]);
                        // The same rule covers the five trailing columns: they exist only in the
                        // 32-column select and insert.
                        if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
                        {
                            targetCmd.Parameters.AddWithValue("@notes", reader["notes"]);
                            targetCmd.Parameters.AddWithValue("@bulk_requests", reader["bulk_requests"]);
                            targetCmd.Parameters.AddWithValue("@subcal_account_id", reader["subcal_account_id"]);
                            targetCmd.Parameters.AddWithValue("@push_key", reader["push_key"]);
                            targetCmd.Parameters.AddWithValue("@digest", reader["digest"]);
                        }
                        // One insert runs per source row, using the column list chosen above.
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // The commit makes the whole Calendar copy take effect together.
                tran.Commit();
            }
        }

        #region Clone ABAcount

        /// <summary>
        /// Copies ABAccount's four columns, ROWID included, so the target keeps the source's row
        /// ids. The column list does not depend on minIosVersion.
        /// </summary>
        private void TransferABAcountTable(Mono.Data.Sqlite.SqliteCommand sourceCmd, Mono.Data.Sqlite.SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Contact ABAcount table");
            // The target table is emptied before copying and outside the transaction opened below.
            ClearTable(targetCmd, "ABAccount");

            // All four columns are read back by name in the loop.
            sourceCmd.CommandText = @"SELECT ROWID, AccountIdentifier, 
                                    Flags, DefaultSourceID FROM ABAccount;";

            // Each parameter name matches its column.
            targetCmd.CommandText = @"insert into ABAccount(ROWID, AccountIdentifier, Flags, DefaultSourceID) 
                                                    values(@ROWID, @AccountIdentifier, @Flags, @DefaultSourceID )";

            // The inserts share one transaction on the target connection and commit together.
            using (Mono.Data.Sqlite.SqliteTransaction tran = targetCmd.Connection.BeginTransaction())
            {
                using (Mono.Data.Sqlite.SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Values pass through unchanged, NULLs included.
                        targetCmd.Parameters.AddWithValue("@ROWID", reader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@AccountIdentifier", reader["AccountIdentifier"]);
                        targetCmd.Parameters.AddWithValue("@Flags", reader["Flags"]);
                        targetCmd.Parameters.AddWithValue("@DefaultSourceID", reader["DefaultSourceID"]);
                        // A failing insert throws before Commit, and disposing the transaction
                        // then rolls back every row inserted so far.
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // Commit runs once, after all rows have been read.
                tran.Commit();
            }
        }
        #endregion


        #region transfer ABFullSizeImage
        /// <summary>
        /// Copies ABFullSizeImage, including the data column, with a fixed six-column list for
        /// every minIosVersion. Unlike the other methods, it writes no step marker to the log.
        /// </summary>
        private void TransferABFullSizeImage(Mono.Data.Sqlite.SqliteCommand sourceCmd, Mono.Data.Sqlite.SqliteCommand targetCmd, string minIosVersion)
        {
            // Clearing comes first, outside the transaction.
            ClearTable(targetCmd, "ABFullSizeImage");
            // All six selected columns are read back by name below.
            sourceCmd.CommandText = @"SELECT ROWID, record_id, crop_x, 
                                            crop_y, crop_width, data FROM ABFullSizeImage;";

            // The insert's columns and parameters match the select one to one.
            targetCmd.CommandText = "insert into ABFullSizeImage(ROWID, record_id, crop_x, crop_y, crop_width, data) values(@ROWID, @record_id, @crop_x, @crop_y, @crop_width, @data)";

            // Every image row is inserted within this single transaction.
            using (Mono.Data.Sqlite.SqliteTransaction tran = targetCmd.Connection.BeginTransaction())
            {
                using (Mono.Data.Sqlite.SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // ROWID is copied, so the target keeps the source's row ids and record_id
                        // values.
                        targetCmd.Parameters.AddWithValue("@ROWID", reader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@record_id", reader["record_id"]);
                        targetCmd.Parameters.AddWithValue("@crop_x", reader["crop_x"]);
                        targetCmd.Parameters.AddWithValue("@crop_y", reader["crop_y"]);
                        targetCmd.Parameters.AddWithValue("@crop_width", reader["crop_width"]);
                        // data is passed on as whatever object the reader returns for it, a byte
                        // array for a blob, so the image bytes are copied without conversion.
                        targetCmd.Parameters.AddWithValue("@data", reader["data"]);
                        // One insert runs per source row.
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // The commit makes all copied images take effect at once.
                tran.Commit();
            }
        }
        #endregion

        #region transfer ABGroupChanges
        /// <summary>
        /// Copies ABGroupChanges row by row with the same four columns for every minIosVersion,
        /// using the same clear, select, insert and commit sequence as the other tables.
        /// </summary>
        private void transferABGroupChanges(Mono.Data.Sqlite.SqliteCommand sourceCmd, Mono.Data.Sqlite.SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Contact ABGroupChanges table");

            // The target table is emptied before the transaction below begins.
            ClearTable(targetCmd, "ABGroupChanges");
            // All four columns are read back by name in the loop.
            sourceCmd.CommandText = @"SELECT record, type, 
                                    ExternalIdentifier, StoreID FROM ABGroupChanges;";

            // The insert text is joined from two literals, and its parameter names match the
            // columns.
            targetCmd.CommandText = "insert into ABGroupChanges(record, type, ExternalIdentifier, StoreID) " +
                                                            @"values(@record, @type, @ExternalIdentifier, @StoreID )";


            // All group-change inserts share one transaction on the target connection.
            using (Mono.Data.Sqlite.SqliteTransaction tran = targetCmd.Connection.BeginTransaction())
            {
                using (Mono.Data.Sqlite.SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Values pass through unchanged, NULLs included.
                        targetCmd.Parameters.AddWithValue("@record", reader["record"]);
                        targetCmd.Parameters.AddWithValue("@type", reader["type"]);
                        targetCmd.Parameters.AddWithValue("@ExternalIdentifier", reader["ExternalIdentifier"]);
                        targetCmd.Parameters.AddWithValue("@StoreID", reader["StoreID"]);
                        // One insert runs per source row, and a failure here skips the commit.
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // The commit makes the copied group changes take effect together.
                tran.Commit();
            }


        }
        #endregion



    }
}
