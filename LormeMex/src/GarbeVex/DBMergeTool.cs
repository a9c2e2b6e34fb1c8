/*
 * Copies SQLite rows from a source database into a target database: attachments linked to
 * messages, and bookmarks with their title words. Column lists are chosen per version from the
 * minIOSVersion string, which is matched against "5" to "8". Each method points sourceCmd at a
 * SELECT and targetCmd at an INSERT, then binds each source column to a target parameter of the
 * same name. After each insert, targetCmd's text is switched to a lookup by guid or external_uuid
 * to find the row id the target assigned. New attachment ROWIDs are mapped to target message ids
 * in a caller-supplied dictionary, and a new bookmark id is returned to the caller.
 */
using GarbeVex;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;

namespace GarbeVex
{
    public partial class DBMergeTool
    {
        /// <summary>
        /// 插入消息附件表
        /// </summary>
        static List<string> InsertAttachmentTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, Dictionary<int, int> sourceTargetMsgDic, Dictionary<int, int> attachmentMessageIDDict, string minIOSVersion)
        {
            // Collects the non-empty filename of every copied attachment across all messages, in
            // the order rows are read, so the same name can appear more than once.
            List<string> filenameArray = new List<string>();
            // Keys are source message ROWIDs and values are the matching target message ROWIDs;
            // each source message is queried on its own, so a message with no attachments adds
            // nothing.
            foreach (int sourceMsgID in sourceTargetMsgDic.Keys)
            {
                // The subquery goes through message_attachment_join, so every attachment linked to
                // the message is selected by ROWID; the iOS 7 form also reads user_info,
                // transfer_name and total_bytes.
                string attachmentSourceCmdTextIos7 = @"SELECT ROWID, guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing, user_info, transfer_name, total_bytes FROM attachment where ROWID in(select attachment_id from message_attachment_join where message_id=@messageid);";
                string attachmentSourceCmdTextIos6 = @"SELECT ROWID, guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing FROM attachment where ROWID in(select attachment_id from message_attachment_join where message_id=@messageid);";

                // Neither insert lists ROWID, so the target database assigns a fresh one, which is
                // read back afterwards by guid.
                string attachmentTargetCmdTextIos7 = @"Insert into attachment(guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing, user_info, transfer_name, total_bytes) 
                                                        values(@guid,@created_date,@start_date,@filename,@uti,@mime_type,@transfer_state,@is_outgoing,@user_info,@transfer_name,@total_bytes)";
                string attachmentTargetCmdTextIos6 = @"Insert into attachment(guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing) 
                                                        values(@guid,@created_date,@start_date,@filename,@uti,@mime_type,@transfer_state,@is_outgoing)";

                // Only "7", "8" and "6" choose a query pair here; for any other value both commands
                // keep whatever CommandText they already held.
                if (minIOSVersion == "7" || minIOSVersion == "8")
                {
                    sourceCmd.CommandText = attachmentSourceCmdTextIos7;
                    targetCmd.CommandText = attachmentTargetCmdTextIos7;
                }
                if (minIOSVersion == "6")
                {
                    sourceCmd.CommandText = attachmentSourceCmdTextIos6;
                    targetCmd.CommandText = attachmentTargetCmdTextIos6;
                }
                // Saved because each inserted row overwrites targetCmd.CommandText with the ROWID
                // lookup below; without restoring it at the top of the row loop, a message's
                // second attachment would run the lookup instead of an insert.
                string attachmentInsertCmdText = targetCmd.CommandText;

                // Binds the current source message id for the subquery's message_id filter.
                sourceCmd.Parameters.AddWithValue("@messageid", sourceMsgID);

                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.CommandText = attachmentInsertCmdText;

                        targetCmd.Parameters.AddWithValue("@guid", reader["guid"]);
                        targetCmd.Parameters.AddWithValue("@created_date", reader["created_date"]);
                        targetCmd.Parameters.AddWithValue("@start_date", reader["start_date"]);
                        targetCmd.Parameters.AddWithValue("@filename", reader["filename"]);
                        // DBNull converts to an empty string, so an attachment with a NULL
                        // filename is still copied but left out of the returned list.
                        string fileName = reader["filename"].ToString();
                        if (!string.IsNullOrEmpty(fileName))
                            filenameArray.Add(fileName);
                        targetCmd.Parameters.AddWithValue("@uti", reader["uti"]);
                        targetCmd.Parameters.AddWithValue("@mime_type", reader["mime_type"]);
                        targetCmd.Parameters.AddWithValue("@transfer_state", reader["transfer_state"]);
                        targetCmd.Parameters.AddWithValue("@is_outgoing", reader["is_outgoing"]);
                        // These three parameters belong only to the longer iOS 7 insert chosen
                        // above, so this test must match the one that picked the command text.
                        if (minIOSVersion == "7" || minIOSVersion == "8")
                        {
                            targetCmd.Parameters.AddWithValue("@user_info", reader["user_info"]);
                            targetCmd.Parameters.AddWithValue("@transfer_name", reader["transfer_name"]);
                            targetCmd.Parameters.AddWithValue("@total_bytes", reader["total_bytes"]);
                        }

                        targetCmd.ExecuteNonQuery();

                        // The inserted guid identifies the new row because the target chose its
                        // ROWID; if several target rows share the guid, ExecuteScalar returns the
                        // ROWID from the first result row.
                        targetCmd.CommandText = "select ROWID from attachment where guid=@guid";
                        targetCmd.Parameters.AddWithValue("@guid", reader["guid"]);

                        // ExecuteScalar gives null when no row matches, and then no mapping is
                        // recorded for this attachment.
                        object newData = targetCmd.ExecuteScalar();
                        if (newData != null)
                        {
                            // Maps new attachment ROWID to target message ROWID: for source
                            // message 12 mapped to target 40, an attachment landing at ROWID 7
                            // stores 7 → 40. Dictionary.Add throws if that ROWID is already a key.
                            attachmentMessageIDDict.Add(Convert.ToInt32(newData), sourceTargetMsgDic[sourceMsgID]);
                        }

                    }
                }
            }

            // Names are returned exactly as stored in the source attachment rows.
            return filenameArray;
        }

        /// <summary>
        /// 插入书签记录
        /// </summary>
        static int InsertBookmarkRecord(int item, SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIOSVersion)
        {

            // Stays -1 when the source bookmark is missing or the new id cannot be read back.
            int bookmarkID = -1;

            // All three selects begin with the same fifteen columns, id through last_modified,
            // which keeps last_modified at ordinal 14 for the read below.
            string sourceCmdTextIos7 = @"SELECT id, special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status, syncable, web_filter_status FROM bookmarks where id=@id;";
            string sourceCmdTextIos6 = @"SELECT id, special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status FROM bookmarks where id=@id;";
            string sourceCmdTextIos5 = @"SELECT id, special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, fetched_icon, icon, dav_generation FROM bookmarks where id=@id;";

            // id is left out of every insert so the target picks the new bookmark id.
            string targetCmdTextIos7 = @"insert into bookmarks( special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status, syncable, web_filter_status )
                                        values( @special_id, @parent, @type, @title, @url, @num_children, @editable, @deletable, @hidden, 
                                        @hidden_ancestor_count, @order_index, @external_uuid, @read, @last_modified, @server_id, @sync_key, 
                                        @sync_data, @added, @deleted, @extra_attributes, @local_attributes, @fetched_icon, @icon, 
                                        @dav_generation, @locally_added, @archive_status, @syncable, @web_filter_status )";

            string targetCmdTextIos6 = @"insert into bookmarks( special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes, local_attributes, fetched_icon, icon, dav_generation, locally_added, archive_status )
                                        values( @special_id, @parent, @type, @title, @url, @num_children, @editable, @deletable, @hidden, 
                                        @hidden_ancestor_count, @order_index, @external_uuid, @read, @last_modified, @server_id, @sync_key, 
                                        @sync_data, @added, @deleted, @extra_attributes, @local_attributes, @fetched_icon, @icon, 
                                        @dav_generation, @locally_added, @archive_status)";

            string targetCmdTextIos5 = @"insert into bookmarks( special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, read, last_modified, server_id, sync_key, sync_data, added, deleted, extra_attributes,fetched_icon, icon, dav_generation)
                                        values( @special_id, @parent, @type, @title, @url, @num_children, @editable, @deletable, @hidden, 
                                        @hidden_ancestor_count, @order_index, @external_uuid, @read, @last_modified, @server_id, @sync_key, 
                                        @sync_data, @added, @deleted, @extra_attributes, @fetched_icon, @icon, @dav_generation)";

            // Each version has its own column list because the bookmarks table gains columns over
            // versions: iOS 5 lacks local_attributes, locally_added and archive_status, and only
            // iOS 7 and 8 have syncable and web_filter_status.
            if (minIOSVersion == "6")
            {
                sourceCmd.CommandText = sourceCmdTextIos6;
                targetCmd.CommandText = targetCmdTextIos6;

            }
            if (minIOSVersion == "7" || minIOSVersion == "8")
            {
                sourceCmd.CommandText = sourceCmdTextIos7;
                targetCmd.CommandText = targetCmdTextIos7;

            }
            if (minIOSVersion == "5")
            {
                sourceCmd.CommandText = sourceCmdTextIos5;
                targetCmd.CommandText = targetCmdTextIos5;

            }

            // item is the source bookmark id; since id is matched exactly, only the first returned
            // row is used.
            sourceCmd.Parameters.AddWithValue("@id", item);

            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                // Returns before any insert when the source has no bookmark with this id.
                if (!reader.Read())
                {
                    return bookmarkID;
                }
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
                // Ordinal 14 is last_modified in each select list; a NULL is passed on as DBNull,
                // and any other value is read through GetDouble and bound as a double.
                targetCmd.Parameters.AddWithValue("@last_modified", reader.GetValue(14) == DBNull.Value ? reader.GetValue(14) : (object)reader.GetDouble(14));
                targetCmd.Parameters.AddWithValue("@server_id", reader["server_id"]);
                targetCmd.Parameters.AddWithValue("@sync_key", reader["sync_key"]);
                targetCmd.Parameters.AddWithValue("@sync_data", reader["sync_data"]);
                targetCmd.Parameters.AddWithValue("@added", reader["added"]);
                targetCmd.Parameters.AddWithValue("@deleted", reader["deleted"]);
                targetCmd.Parameters.AddWithValue("@extra_attributes", reader["extra_attributes"]);
                // local_attributes, locally_added and archive_status are bound for every version
                // string except "5", which matches the iOS 6 and iOS 7 inserts.
                if (minIOSVersion != "5")
                    targetCmd.Parameters.AddWithValue("@local_attributes", reader["local_attributes"]);
                targetCmd.Parameters.AddWithValue("@fetched_icon", reader["fetched_icon"]);
                targetCmd.Parameters.AddWithValue("@icon", reader["icon"]);
                targetCmd.Parameters.AddWithValue("@dav_generation", reader["dav_generation"]);
                if (minIOSVersion != "5")
                {
                    targetCmd.Parameters.AddWithValue("@locally_added", reader["locally_added"]);
                    targetCmd.Parameters.AddWithValue("@archive_status", reader["archive_status"]);
                }
                if (minIOSVersion == "7" || minIOSVersion == "8")
                {
                    targetCmd.Parameters.AddWithValue("@syncable", reader["syncable"]);
                    targetCmd.Parameters.AddWithValue("@web_filter_status", reader["web_filter_status"]);
                }
                // Runs the insert chosen above while the reader is still open, so the row's
                // external_uuid is still available for the lookup parameter.
                targetCmd.ExecuteNonQuery();

                // The new row is found by external_uuid; if the target already held rows with that
                // uuid, ExecuteScalar returns the id from the first result row, which need not be
                // the row just inserted.
                targetCmd.CommandText = "select id from bookmarks where external_uuid=@external_uuid";
                targetCmd.Parameters.AddWithValue("@external_uuid", reader["external_uuid"]);

                object newData = targetCmd.ExecuteScalar();
                // Null means no row matched and DBNull means a NULL id; in either case bookmarkID
                // stays -1.
                if (newData != null && newData != DBNull.Value)
                {
                    bookmarkID = Convert.ToInt32(newData);
                }
            }

            return bookmarkID;
        }

        /// <summary>
        /// 插入书签标题词
        /// </summary>
        static void InsertBookmarkTitleWordsRecord(int item, int newID, SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            // Copies every title word of one source bookmark, keeping word and word_index but
            // replacing the bookmark id.
            sourceCmd.CommandText = "SELECT word, word_index FROM bookmark_title_words where bookmark_id=@bookmark_id;";
            targetCmd.CommandText = "insert into bookmark_title_words(bookmark_id,word,word_index)values(@bookmark_id,@word,@word_index)";

            // item selects the source bookmark's words; a bookmark with no words inserts nothing.
            sourceCmd.Parameters.AddWithValue("@bookmark_id", item);

            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {

                    // newID is bound for each word, so all copied words point at the bookmark id
                    // passed in; for example, words of source bookmark 5 are stored under 31.
                    targetCmd.Parameters.AddWithValue("@bookmark_id", newID);
                    targetCmd.Parameters.AddWithValue("@word", reader["word"]);
                    targetCmd.Parameters.AddWithValue("@word_index", reader["word_index"]);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }
    }
}
