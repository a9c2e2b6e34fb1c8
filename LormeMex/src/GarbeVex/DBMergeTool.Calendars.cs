/*
 * Copies calendar data from a source SQLite database into a target one, choosing among four schema
 * variants by the version string minIOSVersion ("5" to "8"). InsertCalendarTable reads every
 * source Calendar row. For each one it either reuses a target calendar with the same title and
 * flags or inserts a copy, and it returns a map from source calendar rowid to target rowid.
 * InsertCalendarItemRecord copies one CalendarItem row, rewrites its calendar_id through such a
 * map, and returns the target rowid of the copy. Both methods reuse the SqliteCommand objects the
 * caller passes in, replacing their CommandText and adding parameters. The store-ID map must
 * therefore exist before InsertCalendarTable runs, and the calendar map before items are copied.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Mono.Data.Sqlite;
using System.Data;

namespace GarbeVex
{
    public partial class DBMergeTool 
    {

        /// <summary>
        /// Copies the source CalendarItem row whose ROWID equals item into the target and returns
        /// the rowid the copy received, or -1 when the source has no such row. minIOSVersion
        /// selects both the column list that is read and the list that is written. Only calendar_id
        /// is translated, through sourceTargetCalendarIDs; every other column, including
        /// location_id, organizer_id and the other id columns, is copied as stored. Parameters are
        /// added to both commands here without first being cleared.
        /// </summary>
        private static int InsertCalendarItemRecord(int item, Dictionary<int, int> sourceTargetCalendarIDs, SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIOSVersion)
        {
            // Returned only on the missing-row path; every other path returns the rowid looked up
            // at the end.
            int result = -1;
            // The four select lists share one leading column order, and each later list only
            // appends columns. The ordinals used below (4 for start_date up to 51 for
            // participation_status_modified_date) therefore point at the same column whichever
            // version is chosen. Counting ROWID as 0, this "8" list ends at suggestion_id, ordinal
            // 56.
            string ios8_selectCommandText = "SELECT ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, conference, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, participation_status_modified_date, calendar_scale, travel_time, travel_advisory_behavior, start_location_id, suggestion_id FROM CalendarItem where rowid=@rowid;";
            // The "8" list cut after participation_status_modified_date, ordinal 51.
            string ios7_selectCommandText = "SELECT ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, conference, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, participation_status_modified_date FROM CalendarItem where rowid=@rowid;";
            string ios6_selectCommandText = "SELECT ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, conference, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master FROM CalendarItem where rowid=@rowid;";
            // This list stops at conference (ordinal 40), so with "5" only ordinals up to 40 may
            // be read.
            string ios5_selectCommandText = "SELECT ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, conference FROM CalendarItem where rowid=@rowid;";

            // Each insert list is its select list without ROWID, so the target assigns its own
            // rowid. The lists hold 56, 51, 50 and 40 columns for "8", "7", "6" and "5". The
            // bindings below are split into the same tiers so that exactly these columns get
            // parameters.
            string ios8_insertCommadText = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, conference, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, participation_status_modified_date, calendar_scale, travel_time, travel_advisory_behavior, start_location_id, suggestion_id)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date, @conference, @display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master, 
                                        @participation_status_modified_date, @calendar_scale, @travel_time, @travel_advisory_behavior, @start_location_id, @suggestion_id)";
            string ios7_insertCommadText = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, conference, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, participation_status_modified_date)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date, @conference, @display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master, 
                                        @participation_status_modified_date)";
            string ios6_insertCommadText = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, conference, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date, @conference, @display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master)";
            string ios5_insertCommadText = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, conference)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date, @conference)";

            // Only the strings "5", "6", "7" and "8" set a query; any other value leaves sourceCmd
            // with whatever CommandText it already held.
            if (minIOSVersion == "8") { sourceCmd.CommandText = ios8_selectCommandText; }
            if (minIOSVersion == "7") { sourceCmd.CommandText = ios7_selectCommandText; }
            if (minIOSVersion == "6") { sourceCmd.CommandText = ios6_selectCommandText; }
            if (minIOSVersion == "5") { sourceCmd.CommandText = ios5_selectCommandText; }

            // @rowid is the only parameter the select texts use.
            sourceCmd.Parameters.AddWithValue("@rowid", item);
            // The reader stays open until the method returns, so every value bound below comes
            // from its single current row, including the UUID used in the final lookup.
            using (SqliteDataReader sourceCalendarReader = sourceCmd.ExecuteReader())
            {
                // With no source row for this id, nothing is inserted and the -1 sentinel goes
                // back to the caller.
                if (!sourceCalendarReader.Read()) { return result; }
                // The insert text is set only after a row is found, so a missing row leaves
                // targetCmd's text untouched.
                if (minIOSVersion == "8") { targetCmd.CommandText = ios8_insertCommadText; }
                if (minIOSVersion == "7") { targetCmd.CommandText = ios7_insertCommadText; }
                if (minIOSVersion == "6") { targetCmd.CommandText = ios6_insertCommadText; }
                if (minIOSVersion == "5") { targetCmd.CommandText = ios5_insertCommadText; }

                #region 这些字段不同的版本都这样取数据。
                // 字段值为null时，GetValue返回DBNull，需先判断再取double值。
                targetCmd.Parameters.AddWithValue("@summary", sourceCalendarReader["summary"]);
                targetCmd.Parameters.AddWithValue("@location_id", sourceCalendarReader["location_id"]);
                targetCmd.Parameters.AddWithValue("@description", sourceCalendarReader["description"]);
                // The date columns are read by ordinal and bound as doubles. For example, a
                // start_date of 4.5e8 is bound as 450000000.0, while a NULL is passed through as
                // DBNull so the target column stays NULL. The same pattern repeats for every date
                // column below.
                targetCmd.Parameters.AddWithValue("@start_date", (DBNull.Value == sourceCalendarReader.GetValue(4) ? sourceCalendarReader.GetValue(4) : (object)sourceCalendarReader.GetDouble(4)));
                targetCmd.Parameters.AddWithValue("@start_tz", sourceCalendarReader["start_tz"]);
                targetCmd.Parameters.AddWithValue("@end_date", (DBNull.Value == sourceCalendarReader.GetValue(6) ? sourceCalendarReader.GetValue(6) : (object)sourceCalendarReader.GetDouble(6)));
                targetCmd.Parameters.AddWithValue("@all_day", sourceCalendarReader["all_day"]);
                // Converts the source calendar rowid to int; a NULL calendar_id makes
                // Convert.ToInt32 throw here, before anything is inserted.
                int sourceTargetCalendarID = Convert.ToInt32(sourceCalendarReader["calendar_id"]);
                // Translates the calendar: with the map entry 3 -> 12, an item in source calendar
                // 3 is written with calendar_id 12. A calendar missing from the map raises
                // KeyNotFoundException, and the item is not copied.
                targetCmd.Parameters.AddWithValue("@calendar_id", sourceTargetCalendarIDs[sourceTargetCalendarID]);
                targetCmd.Parameters.AddWithValue("@orig_item_id", sourceCalendarReader["orig_item_id"]);
                targetCmd.Parameters.AddWithValue("@orig_date", ((DBNull.Value == sourceCalendarReader.GetValue(10)) ? sourceCalendarReader.GetValue(10) : (object)sourceCalendarReader.GetDouble(10)));
                targetCmd.Parameters.AddWithValue("@organizer_id", sourceCalendarReader["organizer_id"]);
                targetCmd.Parameters.AddWithValue("@self_attendee_id", sourceCalendarReader["self_attendee_id"]);
                targetCmd.Parameters.AddWithValue("@status", sourceCalendarReader["status"]);
                targetCmd.Parameters.AddWithValue("@invitation_status", sourceCalendarReader["invitation_status"]);
                targetCmd.Parameters.AddWithValue("@availability", sourceCalendarReader["availability"]);
                targetCmd.Parameters.AddWithValue("@privacy_level", sourceCalendarReader["privacy_level"]);
                targetCmd.Parameters.AddWithValue("@url", sourceCalendarReader["url"]);
                targetCmd.Parameters.AddWithValue("@last_modified", ((DBNull.Value == sourceCalendarReader.GetValue(18)) ? sourceCalendarReader.GetValue(18) : (object)sourceCalendarReader.GetDouble(18)));
                targetCmd.Parameters.AddWithValue("@sequence_num", sourceCalendarReader["sequence_num"]);
                targetCmd.Parameters.AddWithValue("@birthday_id", sourceCalendarReader["birthday_id"]);
                targetCmd.Parameters.AddWithValue("@modified_properties", sourceCalendarReader["modified_properties"]);
                targetCmd.Parameters.AddWithValue("@external_tracking_status", sourceCalendarReader["external_tracking_status"]);
                targetCmd.Parameters.AddWithValue("@external_id", sourceCalendarReader["external_id"]);
                targetCmd.Parameters.AddWithValue("@external_mod_tag", sourceCalendarReader["external_mod_tag"]);
                targetCmd.Parameters.AddWithValue("@unique_identifier", sourceCalendarReader["unique_identifier"]);
                targetCmd.Parameters.AddWithValue("@external_schedule_id", sourceCalendarReader["external_schedule_id"]);
                targetCmd.Parameters.AddWithValue("@external_rep", sourceCalendarReader["external_rep"]);
                targetCmd.Parameters.AddWithValue("@response_comment", sourceCalendarReader["response_comment"]);
                targetCmd.Parameters.AddWithValue("@hidden", sourceCalendarReader["hidden"]);
                targetCmd.Parameters.AddWithValue("@has_recurrences", sourceCalendarReader["has_recurrences"]);
                targetCmd.Parameters.AddWithValue("@has_attendees", sourceCalendarReader["has_attendees"]);
                // UUID is copied unchanged; the lookup after the insert relies on it to find the
                // new row.
                targetCmd.Parameters.AddWithValue("@UUID", sourceCalendarReader["UUID"]);
                targetCmd.Parameters.AddWithValue("@entity_type", sourceCalendarReader["entity_type"]);
                targetCmd.Parameters.AddWithValue("@priority", sourceCalendarReader["priority"]);
                // Ordinals 35, 38 and 39 lie in the prefix shared by all four select lists, so
                // these dates are read the same way in every version.
                targetCmd.Parameters.AddWithValue("@due_date", DBNull.Value == sourceCalendarReader.GetValue(35) ? sourceCalendarReader.GetValue(35) : (object)sourceCalendarReader.GetDouble(35));
                targetCmd.Parameters.AddWithValue("@due_tz", sourceCalendarReader["due_tz"]);
                targetCmd.Parameters.AddWithValue("@due_all_day", sourceCalendarReader["due_all_day"]);
                targetCmd.Parameters.AddWithValue("@completion_date", DBNull.Value == sourceCalendarReader.GetValue(38) ? sourceCalendarReader.GetValue(38) : (object)sourceCalendarReader.GetDouble(38));
                targetCmd.Parameters.AddWithValue("@creation_date", DBNull.Value == sourceCalendarReader.GetValue(39) ? sourceCalendarReader.GetValue(39) : (object)sourceCalendarReader.GetDouble(39));
                targetCmd.Parameters.AddWithValue("@conference", sourceCalendarReader["conference"]);
                #endregion

                #region ios6,7,8
                // The tiers add up: every version except "5" binds these ten columns, "7" and "8"
                // add one more, and "8" adds five on top. This matches the column lists above.
                if (minIOSVersion != "5")
                {
                    targetCmd.Parameters.AddWithValue("@display_order", sourceCalendarReader["display_order"]);
                    targetCmd.Parameters.AddWithValue("@created_by_id", sourceCalendarReader["created_by_id"]);
                    targetCmd.Parameters.AddWithValue("@modified_by_id", sourceCalendarReader["modified_by_id"]);
                    // Ordinals 44 and 46 exist only in the "6", "7" and "8" select lists, which is
                    // why these reads sit inside this tier.
                    targetCmd.Parameters.AddWithValue("@shared_item_created_date", DBNull.Value == sourceCalendarReader.GetValue(44) ? sourceCalendarReader.GetValue(44) : (object)sourceCalendarReader.GetDouble(44));
                    targetCmd.Parameters.AddWithValue("@shared_item_created_tz", sourceCalendarReader["shared_item_created_tz"]);
                    targetCmd.Parameters.AddWithValue("@shared_item_modified_date", DBNull.Value == sourceCalendarReader.GetValue(46) ? sourceCalendarReader.GetValue(46) : (object)sourceCalendarReader.GetDouble(46));
                    targetCmd.Parameters.AddWithValue("@shared_item_modified_tz", sourceCalendarReader["shared_item_modified_tz"]);
                    targetCmd.Parameters.AddWithValue("@invitation_changed_properties", sourceCalendarReader["invitation_changed_properties"]);
                    targetCmd.Parameters.AddWithValue("@default_alarm_removed", sourceCalendarReader["default_alarm_removed"]);
                    targetCmd.Parameters.AddWithValue("@phantom_master", sourceCalendarReader["phantom_master"]);
                }
                #endregion

                #region ios7 ios8
                if (minIOSVersion == "7" || minIOSVersion == "8")
                {
                    // Ordinal 51 is the last column of the "7" list and the 52nd column of the "8"
                    // list.
                    targetCmd.Parameters.AddWithValue("@participation_status_modified_date", DBNull.Value == sourceCalendarReader.GetValue(51) ? sourceCalendarReader.GetValue(51) : (object)sourceCalendarReader.GetDouble(51));

                    #region ios8
                    // These five columns exist only in the "8" lists; for "7" they are neither
                    // read nor bound.
                    if (minIOSVersion == "8")
                    {
                        targetCmd.Parameters.AddWithValue("@calendar_scale", sourceCalendarReader["calendar_scale"]);
                        targetCmd.Parameters.AddWithValue("@travel_time", sourceCalendarReader["travel_time"]);
                        targetCmd.Parameters.AddWithValue("@travel_advisory_behavior", sourceCalendarReader["travel_advisory_behavior"]);
                        targetCmd.Parameters.AddWithValue("@start_location_id", sourceCalendarReader["start_location_id"]);
                        targetCmd.Parameters.AddWithValue("@suggestion_id", sourceCalendarReader["suggestion_id"]);
                    }
                    #endregion
                }
                #endregion

                // The affected-row count is not used, and any SQLite error from the insert
                // propagates to the caller.
                targetCmd.ExecuteNonQuery();

                // The new rowid is found by UUID rather than with last_insert_rowid(), so the
                // result depends on the copied UUID. The insert parameters stay attached, and
                // @uuid is added alongside them.
                targetCmd.CommandText = "select rowid from CalendarItem where uuid=@uuid";
                targetCmd.Parameters.AddWithValue("@uuid", sourceCalendarReader["UUID"]);
                // If no row matches, for instance because UUID is NULL, ExecuteScalar gives null
                // and Convert.ToInt32 turns it into 0. If several target rows share the UUID, the
                // first rowid the query yields is returned.
                return Convert.ToInt32(targetCmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Walks every row of the source Calendar table and returns a map from each source calendar
        /// rowid to its target rowid, used later to translate CalendarItem.calendar_id. A source
        /// calendar whose title and flags equal those of an existing target calendar is mapped onto
        /// that calendar instead of being inserted. store_id is translated through
        /// sourceTagetStoreIDs, so that map must be complete before this runs.
        /// </summary>
        private static Dictionary<int, int> InsertCalendarTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, Dictionary<int, int> sourceTagetStoreIDs, string minIOSVersion)
        {
            // Keys are source ROWIDs and values are target ROWIDs; several keys may share one
            // value when calendars are merged.
            Dictionary<int, int> sourceTargetCalendarIDs = new Dictionary<int, int>();
            #region ios5,6,7,8
            // The "7" and "8" texts are identical. "6" and "5" omit symbolic_color_name, and each
            // trims further columns from the end. Columns are read by name below, so their
            // position in these lists does not matter here, unlike in InsertCalendarItemRecord.
            string ios8_selectCommandText = "SELECT ROWID, store_id, title, flags, color, symbolic_color_name, color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email, sharing_status, sharing_invitation_response, published_URL, is_published, invitation_status, sync_token, self_identity_id, self_identity_email, owner_identity_id, owner_identity_email, notes, bulk_requests, subcal_account_id, push_key, digest FROM Calendar;";
            string ios7_selectCommandText = "SELECT ROWID, store_id, title, flags, color, symbolic_color_name, color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email, sharing_status, sharing_invitation_response, published_URL, is_published, invitation_status, sync_token, self_identity_id, self_identity_email, owner_identity_id, owner_identity_email, notes, bulk_requests, subcal_account_id, push_key, digest FROM Calendar;";
            string ios6_selectCommandText = "SELECT ROWID, store_id, title, flags, color,  color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email, sharing_status, sharing_invitation_response, published_URL, is_published, invitation_status, sync_token, self_identity_id, self_identity_email, owner_identity_id, owner_identity_email FROM Calendar;";
            string ios5_selectCommandText = "SELECT ROWID, store_id, title, flags, color,  color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email, sharing_status FROM Calendar;";

            // As with the select, ROWID is left out so the target allocates new rowids; this list
            // has 31 columns.
            string ios8_insertCommandText = @"insert into Calendar ( store_id, title, flags, color, symbolic_color_name, color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email, sharing_status, sharing_invitation_response, published_URL, is_published, invitation_status, sync_token, self_identity_id, self_identity_email, owner_identity_id, owner_identity_email, notes, bulk_requests, subcal_account_id, push_key, digest)
                                        values( @store_id, @title, @flags, @color, @symbolic_color_name, @color_is_display, @type, @supported_entity_types, 
                                        @external_id, @external_mod_tag, @external_id_tag, @external_rep, @display_order, @UUID, @shared_owner_name, @shared_owner_email, @sharing_status, 
                                        @sharing_invitation_response, @published_URL, @is_published, @invitation_status, @sync_token, @self_identity_id, @self_identity_email, @owner_identity_id, 
                                        @owner_identity_email, @notes, @bulk_requests, @subcal_account_id, @push_key, @digest)";
            string ios7_insertCommandText = @"insert into Calendar ( store_id, title, flags, color, symbolic_color_name, color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email, sharing_status, sharing_invitation_response, published_URL, is_published, invitation_status, sync_token, self_identity_id, self_identity_email, owner_identity_id, owner_identity_email, notes, bulk_requests, subcal_account_id, push_key, digest)
                                        values( @store_id, @title, @flags, @color, @symbolic_color_name, @color_is_display, @type, @supported_entity_types, 
                                        @external_id, @external_mod_tag, @external_id_tag, @external_rep, @display_order, @UUID, @shared_owner_name, @shared_owner_email, @sharing_status, 
                                        @sharing_invitation_response, @published_URL, @is_published, @invitation_status, @sync_token, @self_identity_id, @self_identity_email, @owner_identity_id, 
                                        @owner_identity_email, @notes, @bulk_requests, @subcal_account_id, @push_key, @digest)";
            // This list has 25 columns: no symbolic_color_name, and it ends at
            // owner_identity_email. The "6" bindings below must cover exactly these.
            string ios6_insertCommandText = @"insert into Calendar ( store_id, title, flags, color, color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email, sharing_status, sharing_invitation_response, published_URL, is_published, invitation_status, sync_token, self_identity_id, self_identity_email, owner_identity_id, owner_identity_email)
                                        values( @store_id, @title, @flags, @color, @color_is_display, @type, @supported_entity_types, 
                                        @external_id, @external_mod_tag, @external_id_tag, @external_rep, @display_order, @UUID, @shared_owner_name, @shared_owner_email, @sharing_status, 
                                        @sharing_invitation_response, @published_URL, @is_published, @invitation_status, @sync_token, @self_identity_id, @self_identity_email, @owner_identity_id, 
                                        @owner_identity_email)";

            // Sixteen columns, the base set bound for every version.
            string ios5_insertCommandText = @"insert into Calendar ( store_id, title, flags, color, color_is_display, type, supported_entity_types, external_id, external_mod_tag, external_id_tag, external_rep, display_order, UUID, shared_owner_name, shared_owner_email, sharing_status)
                                        values( @store_id, @title, @flags, @color, @color_is_display, @type, @supported_entity_types, 
                                        @external_id, @external_mod_tag, @external_id_tag, @external_rep, @display_order, @UUID, @shared_owner_name, @shared_owner_email, @sharing_status)";

            #endregion
            #region 赋值语句
            // Any value other than the four known strings leaves sourceCmd's previous CommandText
            // in place.
            if (minIOSVersion == "8") { sourceCmd.CommandText = ios8_selectCommandText; }
            if (minIOSVersion == "7") { sourceCmd.CommandText = ios7_selectCommandText; }
            if (minIOSVersion == "6") { sourceCmd.CommandText = ios6_selectCommandText; }
            if (minIOSVersion == "5") { sourceCmd.CommandText = ios5_selectCommandText; }
            #endregion
            // The source reader stays open while targetCmd runs its lookup and, when needed, its
            // insert for each row.
            using (SqliteDataReader sourceCalendarReader = sourceCmd.ExecuteReader())
            {
                while (sourceCalendarReader.Read())
                {
                    // if title and flags are same, reuse the target calendar
                    targetCmd.CommandText = "select rowid from calendar where title=@title and flags=@flags ";
                    // Clears the parameters before each lookup so values bound for the previous
                    // row's insert do not carry over.
                    targetCmd.Parameters.Clear();
                    targetCmd.Parameters.AddWithValue("@title", sourceCalendarReader["title"]);
                    targetCmd.Parameters.AddWithValue("@flags", sourceCalendarReader["flags"]);

                    // Matching uses SQL equality, so a source calendar whose title or flags is
                    // NULL never matches and is always inserted as new. Calendars inserted earlier
                    // in this loop are visible too, so two source calendars with equal title and
                    // flags end up mapped to one target calendar.
                    object value = targetCmd.ExecuteScalar();
                    // ExecuteScalar returns null only when no target calendar matches; with
                    // several matches, the first rowid returned is used.
                    if (value != null)
                    {
                        // Dictionary.Add would throw on a repeated key, but each source ROWID is
                        // read only once in this loop.
                        sourceTargetCalendarIDs.Add(Convert.ToInt32(sourceCalendarReader["rowid"]), Convert.ToInt32(value));
                    }
                    else
                    {
                        #region 赋值语句
                        // The insert text is chosen inside the loop because the lookup just above
                        // replaced targetCmd's CommandText.
                        if (minIOSVersion == "8") { targetCmd.CommandText = ios8_insertCommandText; }
                        if (minIOSVersion == "7") { targetCmd.CommandText = ios7_insertCommandText; }
                        if (minIOSVersion == "6") { targetCmd.CommandText = ios6_insertCommandText; }
                        if (minIOSVersion == "5") { targetCmd.CommandText = ios5_insertCommandText; }
                        #endregion
                        // Removes the @title and @flags lookup parameters before the full insert
                        // set is bound.
                        targetCmd.Parameters.Clear();
                        // Holds the store_id read from the source row, which the dictionary below
                        // turns into the target store id; a NULL store_id makes Convert.ToInt32
                        // throw.
                        int targetStoreID = Convert.ToInt32(sourceCalendarReader["store_id"]);
                        // A source store_id with no entry in sourceTagetStoreIDs raises
                        // KeyNotFoundException and ends the whole table copy with no map returned.
                        targetCmd.Parameters.AddWithValue("@store_id", sourceTagetStoreIDs[targetStoreID]);
                        targetCmd.Parameters.AddWithValue("@title", sourceCalendarReader["title"]);
                        targetCmd.Parameters.AddWithValue("@flags", sourceCalendarReader["flags"]);
                        targetCmd.Parameters.AddWithValue("@color", sourceCalendarReader["color"]);
                        // symbolic_color_name exists only in the "7" and "8" lists, so for "5" and
                        // "6" it is neither read nor bound.
                        if (minIOSVersion == "7" || minIOSVersion == "8")
                        { targetCmd.Parameters.AddWithValue("@symbolic_color_name", sourceCalendarReader["symbolic_color_name"]); }

                        targetCmd.Parameters.AddWithValue("@color_is_display", sourceCalendarReader["color_is_display"]);
                        targetCmd.Parameters.AddWithValue("@type", sourceCalendarReader["type"]);
                        targetCmd.Parameters.AddWithValue("@supported_entity_types", sourceCalendarReader["supported_entity_types"]);
                        targetCmd.Parameters.AddWithValue("@external_id", sourceCalendarReader["external_id"]);
                        targetCmd.Parameters.AddWithValue("@external_mod_tag", sourceCalendarReader["external_mod_tag"]);
                        targetCmd.Parameters.AddWithValue("@external_id_tag", sourceCalendarReader["external_id_tag"]);
                        targetCmd.Parameters.AddWithValue("@external_rep", sourceCalendarReader["external_rep"]);
                        targetCmd.Parameters.AddWithValue("@display_order", sourceCalendarReader["display_order"]);
                        targetCmd.Parameters.AddWithValue("@UUID", sourceCalendarReader["UUID"]);
                        targetCmd.Parameters.AddWithValue("@shared_owner_name", sourceCalendarReader["shared_owner_name"]);
                        targetCmd.Parameters.AddWithValue("@shared_owner_email", sourceCalendarReader["shared_owner_email"]);
                        targetCmd.Parameters.AddWithValue("@sharing_status", sourceCalendarReader["sharing_status"]);

                        // These nine columns are shared by "6", "7" and "8"; the "5" lists stop at
                        // sharing_status.
                        if (minIOSVersion != "5")
                        {
                            targetCmd.Parameters.AddWithValue("@sharing_invitation_response", sourceCalendarReader["sharing_invitation_response"]);
                            targetCmd.Parameters.AddWithValue("@published_URL", sourceCalendarReader["published_URL"]);
                            targetCmd.Parameters.AddWithValue("@is_published", sourceCalendarReader["is_published"]);
                            targetCmd.Parameters.AddWithValue("@invitation_status", sourceCalendarReader["invitation_status"]);
                            targetCmd.Parameters.AddWithValue("@sync_token", sourceCalendarReader["sync_token"]);
                            targetCmd.Parameters.AddWithValue("@self_identity_id", sourceCalendarReader["self_identity_id"]);
                            targetCmd.Parameters.AddWithValue("@self_identity_email", sourceCalendarReader["self_identity_email"]);
                            targetCmd.Parameters.AddWithValue("@owner_identity_id", sourceCalendarReader["owner_identity_id"]);
                            targetCmd.Parameters.AddWithValue("@owner_identity_email", sourceCalendarReader["owner_identity_email"]);
                        }

                        // The five trailing columns of the "7" and "8" lists.
                        if (minIOSVersion == "7" || minIOSVersion == "8")
                        {
                            targetCmd.Parameters.AddWithValue("@notes", sourceCalendarReader["notes"]);
                            targetCmd.Parameters.AddWithValue("@bulk_requests", sourceCalendarReader["bulk_requests"]);
                            targetCmd.Parameters.AddWithValue("@subcal_account_id", sourceCalendarReader["subcal_account_id"]);
                            targetCmd.Parameters.AddWithValue("@push_key", sourceCalendarReader["push_key"]);
                            targetCmd.Parameters.AddWithValue("@digest", sourceCalendarReader["digest"]);
                        }

                        // Any SQLite error from the insert propagates out of the loop and out of
                        // the method.
                        targetCmd.ExecuteNonQuery();
                        // look up the rowid of the calendar just inserted
                        targetCmd.CommandText = "select last_insert_rowid()";
                        // Clears the insert parameters, since last_insert_rowid() takes none. The
                        // query reports the rowid of the latest insert on the target command's
                        // connection, which is the insert just run.
                        targetCmd.Parameters.Clear();
                        object targetValue = targetCmd.ExecuteScalar();
                        if (targetValue != null)
                        {
                            // Records the new calendar; for example, source calendar 5 inserted as
                            // target rowid 9 gives the entry 5 -> 9.
                            sourceTargetCalendarIDs.Add(Convert.ToInt32(sourceCalendarReader["rowid"]), Convert.ToInt32(targetValue));
                        }
                    }
                }
            }

            // Holds one entry for each source row processed; an empty source Calendar table gives
            // an empty map.
            return sourceTargetCalendarIDs;
        }

    }
}
