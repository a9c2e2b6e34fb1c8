/*
 * Copies rows from a source SQLite database into a target one: categories and their links,
 * handles, chats and their join rows, identities, exception dates, bookmark folder ancestors, and
 * attachments and bulk SMS into an older message layout. The methods share one pattern. They look
 * up a row in the target by a natural key (name and entity_type, id and service, chat_identifier,
 * address). They reuse the target ROWID if the row is found; otherwise they insert it and query
 * the new id back. The two SqliteCommand objects are passed in and reused, so each method
 * overwrites CommandText before it runs. Callers must keep the order: InsertCategoryTable builds
 * the id map that InsertCategoryLinkRecord needs, and the handle and chat ids must exist before
 * the join rows are written.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace GarbeVex
{
    public partial class DBMergeTool
    {
        /// <summary>
        /// Copies every category link of a source item onto its new target item id. The category_id
        /// is mapped through sourceTargetCategoryIDs to the target category id.
        /// </summary>
        private static void InsertCategoryLinkRecord(int item, int newItemID, SqliteCommand sourceCmd, SqliteCommand targetCmd, Dictionary<int, int> sourceTargetCategoryIDs)
        {
            // Reads every link row owned by the source item; the source ROWID is selected but not
            // used here.
            sourceCmd.CommandText = "SELECT ROWID, owner_id, category_id FROM CategoryLink where owner_id=@owner_id;";
            sourceCmd.Parameters.AddWithValue("@owner_id", item);
            // The reader is disposed at the end of the block, which frees sourceCmd for the
            // caller's next query. Rows are inserted through the separate targetCmd while this
            // reader stays open.
            using (SqliteDataReader categoryLinkReader = sourceCmd.ExecuteReader())
            {
                while (categoryLinkReader.Read())
                {
                    targetCmd.CommandText = "insert into CategoryLink( owner_id, category_id) values( @owner_id, @category_id )";
                    targetCmd.Parameters.AddWithValue("@owner_id", newItemID);
                    // The source category_id is a key into the map returned by
                    // InsertCategoryTable, so that method must run first. An id missing from the
                    // map makes the dictionary indexer throw KeyNotFoundException. Example: source
                    // category 4 mapped to target 17 writes (newItemID, 17).
                    targetCmd.Parameters.AddWithValue("@category_id", sourceTargetCategoryIDs[Convert.ToInt32(categoryLinkReader["category_id"])]);

                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns a map from source Category ROWID to target Category ROWID. A category that
        /// already exists in the target, matched on both name and entity_type, is reused instead of
        /// duplicated. The hidden flag is copied only when a new row is inserted.
        /// </summary>
        private static Dictionary<int, int> InsertCategoryTable(SqliteCommand sourceCmd, SqliteCommand targetCmd)
        {
            // Add is used on this map, so two source rows with the same ROWID would throw
            // ArgumentException. ROWIDs of one table are unique, so each key is added once.
            Dictionary<int, int> sourceTargetCategoryIDs = new Dictionary<int, int>();

            sourceCmd.CommandText = "SELECT ROWID, name, entity_type, hidden FROM Category;";

            using (SqliteDataReader categoryReader = sourceCmd.ExecuteReader())
            {
                while (categoryReader.Read())
                {
                    targetCmd.CommandText = "select rowid from category where name=@name and entity_type=@entity_type";
                    targetCmd.Parameters.AddWithValue("@name", categoryReader["name"]);
                    targetCmd.Parameters.AddWithValue("@entity_type", categoryReader["entity_type"]);
                    // ExecuteScalar returns null when no target row matches, and that null selects
                    // the insert branch below.
                    object dbNewItemID = targetCmd.ExecuteScalar();

                    if (dbNewItemID != null)
                    {
                        // The category already exists in the target. Example: source rowid 3
                        // ("Work", type 1) matching target rowid 8 records 3 -> 8.
                        sourceTargetCategoryIDs.Add(Convert.ToInt32(categoryReader["rowid"]), Convert.ToInt32(dbNewItemID));
                    }
                    else
                    {
                        targetCmd.CommandText = "insert into Category( name, entity_type, hidden) values( @name, @entity_type, @hidden )";
                        targetCmd.Parameters.AddWithValue("@name", categoryReader["name"]);
                        targetCmd.Parameters.AddWithValue("@entity_type", categoryReader["entity_type"]);
                        targetCmd.Parameters.AddWithValue("@hidden", categoryReader["hidden"]);
                        // After the insert, the new rowid is found again with the same name and
                        // entity_type lookup rather than taken from the insert itself.
                        targetCmd.ExecuteNonQuery();

                        targetCmd.CommandText = "select rowid from Category where name=@name and entity_type=@entity_type";
                        targetCmd.Parameters.AddWithValue("@name", categoryReader["name"]);
                        targetCmd.Parameters.AddWithValue("entity_type", categoryReader["entity_type"]);
                        object categoryNewID = targetCmd.ExecuteScalar();

                        // Records the id of the newly inserted category, so later links to this
                        // source category point at the target copy.
                        sourceTargetCategoryIDs.Add(Convert.ToInt32(categoryReader["rowid"]), Convert.ToInt32(categoryNewID));
                    }
                }
            }

            return sourceTargetCategoryIDs;
        }
        /// <summary>
        /// The insert has no column list, so the two values fill chat_handle_join in its declared
        /// column order. Both ids must already be target ROWIDs, from InsertChatTable and
        /// InsertHandleTable.
        /// </summary>
        private static void InsertChat_Handle_JoinTable(int targetChatROWID, int targetHandleROWID, SqliteCommand targetCmd)
        {
            targetCmd.CommandText = "insert into chat_handle_join values(@chat_id,@handle_id)";
            targetCmd.Parameters.AddWithValue("@chat_id", targetChatROWID);
            targetCmd.Parameters.AddWithValue("@handle_id", targetHandleROWID);
            targetCmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Writes one join row for each message id, all pointing at the same target chat. An empty
        /// list inserts nothing.
        /// </summary>
        private static void InsertChat_Message_JoinTable(int targetChatROWID, List<int> targetMessageIDs, SqliteCommand targetCmd)
        {
            // Example: chat 5 with messages [10, 11] produces the rows (5,10) and (5,11).
            foreach (int targetMessageID in targetMessageIDs)
            {

                targetCmd.CommandText = "insert into chat_message_join values(@chat_id,@message_id)";
                targetCmd.Parameters.AddWithValue("@chat_id", targetChatROWID);
                targetCmd.Parameters.AddWithValue("@message_id", targetMessageID);
                targetCmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Returns the target ROWIDs of every source chat linked to the given source handle. A chat
        /// whose chat_identifier already exists in the target is reused rather than inserted again.
        /// </summary>
        private static List<int> InsertChatTable(int sourceHandleROWID, SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIOSVersion)
        {
            List<int> targetChatIDArray = new List<int>();

            // Full column set, used when minIOSVersion is "8". It includes display_name and
            // group_id.
            string commandText = "SELECT ROWID, guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle, display_name,group_id \r\n                                      FROM chat where ROWID in(select chat_id from chat_handle_join where handle_id=@ROWID)";

            // The "7" variant has display_name but not group_id. The "6" variant on the next line
            // has neither, matching a chat table without those columns.
            string commandText7 = "SELECT ROWID, guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle, display_name \r\n                                      FROM chat where ROWID in(select chat_id from chat_handle_join where handle_id=@ROWID)";
            string commandText6 = "SELECT ROWID, guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle  \r\n                                      FROM chat where ROWID in(select chat_id from chat_handle_join where handle_id=@ROWID)";

            #region chatIOS8

            // Exactly one of the three version checks sets the SELECT. For any other string,
            // sourceCmd keeps whatever CommandText it had before.
            if (minIOSVersion == "8")
            {

                sourceCmd.CommandText = commandText;
            }
            #endregion

            #region chatIOS7

            if (minIOSVersion == "7")
            {

                sourceCmd.CommandText = commandText7;
            }

            #endregion

            #region chatIOS6

            if (minIOSVersion == "6")
            {

                sourceCmd.CommandText = commandText6;
            }

            #endregion chat6

            // The chat rows are chosen through chat_handle_join with the source handle's ROWID, so
            // they are the chats that handle takes part in.
            sourceCmd.Parameters.AddWithValue("@ROWID", sourceHandleROWID);

            string commandTarget = "insert into chat( guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle, display_name,group_id) \r\n                                                    values(@guid, @style, @state, @account_id, @properties, @chat_identifier, @service_name, @room_name, @account_login, @is_archived, @last_addressed_handle, @display_name,@group_id)";
            string commandTarget7 = "insert into chat( guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle, display_name) \r\n                                                    values(@guid, @style, @state, @account_id, @properties, @chat_identifier, @service_name, @room_name, @account_login, @is_archived, @last_addressed_handle, @display_name)";
            string commandTarget6 = "insert into chat( guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle) \r\n                                                    values(@guid, @style, @state, @account_id, @properties, @chat_identifier, @service_name, @room_name, @account_login, @is_archived, @last_addressed_handle)";

            // The INSERT text chosen below has to match the SELECT chosen above. Both depend on
            // the same minIOSVersion, so the reader has every column that the insert binds.
            using (SqliteDataReader sourceChatReader = sourceCmd.ExecuteReader())
            {
                while (sourceChatReader.Read())
                {
                    // De-duplication is by chat_identifier alone. An existing target chat with
                    // that identifier is reused, even if its other columns differ.
                    targetCmd.CommandText = "select ROWID from chat where chat_identifier=@chat_identifier";
                    targetCmd.Parameters.AddWithValue("@chat_identifier", sourceChatReader["chat_identifier"]);
                    object targetChatROWID = targetCmd.ExecuteScalar();

                    if (targetChatROWID != null)
                    {
                        targetChatIDArray.Add(Convert.ToInt32(targetChatROWID));
                    }
                    else
                    {
                        #region ios8
                        if (minIOSVersion == "8")
                        {
                            targetCmd.CommandText = commandTarget;

                        }
                        #endregion

                        #region ios7
                        if (minIOSVersion == "7")
                        {
                            targetCmd.CommandText = commandTarget7;

                        }
                        #endregion

                        #region ios6
                        if (minIOSVersion == "6")
                        {
                            targetCmd.CommandText = commandTarget6;

                        }
                        #endregion
                        targetCmd.Parameters.AddWithValue("@guid", sourceChatReader["guid"]);
                        targetCmd.Parameters.AddWithValue("@style", sourceChatReader["style"]);
                        targetCmd.Parameters.AddWithValue("@state", sourceChatReader["state"]);
                        targetCmd.Parameters.AddWithValue("@account_id", sourceChatReader["account_id"]);
                        targetCmd.Parameters.AddWithValue("@properties", sourceChatReader["properties"]);
                        targetCmd.Parameters.AddWithValue("@chat_identifier", sourceChatReader["chat_identifier"]);
                        targetCmd.Parameters.AddWithValue("@service_name", sourceChatReader["service_name"]);
                        targetCmd.Parameters.AddWithValue("@room_name", sourceChatReader["room_name"]);
                        targetCmd.Parameters.AddWithValue("@account_login", sourceChatReader["account_login"]);
                        targetCmd.Parameters.AddWithValue("@is_archived", sourceChatReader["is_archived"]);
                        targetCmd.Parameters.AddWithValue("@last_addressed_handle", sourceChatReader["last_addressed_handle"]);

                        // display_name is bound only for versions "7" and "8", and group_id only
                        // for "8". This matches which columns each SELECT read and each INSERT
                        // names.
                        if ((minIOSVersion == "7") || (minIOSVersion == "8"))
                        {
                            targetCmd.Parameters.AddWithValue("@display_name", sourceChatReader["display_name"]);
                            if (minIOSVersion == "8")
                            {
                                targetCmd.Parameters.AddWithValue("@group_id", sourceChatReader["group_id"]);
                            }

                        }
                        targetCmd.ExecuteNonQuery();

                        // The @chat_identifier parameter bound before the insert is still on
                        // targetCmd, so this re-query finds the chat just inserted.
                        targetCmd.CommandText = "select ROWID from chat where chat_identifier=@chat_identifier";
                        targetChatROWID = targetCmd.ExecuteScalar();

                        // If the re-query finds nothing, this chat adds no id to the result list.
                        if (targetChatROWID != null)
                        {
                            targetChatIDArray.Add(Convert.ToInt32(targetChatROWID));
                        }
                    }
                }
            }
            return targetChatIDArray;
        }
        /// <summary>
        /// Copies only the first ExceptionDate row owned by the source item, attached to the new
        /// item id.
        /// </summary>
        private static void InsertExceptionDateRecord(int item, int newItemID, SqliteCommand sourceCmd, SqliteCommand targetCmd)
        {

            sourceCmd.CommandText = "SELECT date, sync_order FROM ExceptionDate where owner_id=@owner_id;";
            sourceCmd.Parameters.AddWithValue("@owner_id", item);

            using (SqliteDataReader exceptionDateReader = sourceCmd.ExecuteReader())
            {

                // The check is an if, not a loop, so any further rows for the same owner are not
                // copied.
                if (exceptionDateReader.Read())
                {

                    targetCmd.CommandText = "insert into ExceptionDate (owner_id,date, sync_order)values(@owner_id,@date, @sync_order)";
                    targetCmd.Parameters.AddWithValue("@owner_id", newItemID);

                    // The date is read as a double from column 0.
                    double exceptionDate = exceptionDateReader.GetDouble(0);
                    // Only a positive date is copied. A date of zero or less returns before
                    // ExecuteNonQuery, so no row is inserted.
                    if (exceptionDate > 0)
                    {
                        targetCmd.Parameters.AddWithValue("@date", exceptionDate);
                        targetCmd.Parameters.AddWithValue("@sync_order", exceptionDateReader["sync_order"]);
                    }
                    else
                    {
                        return;
                    }

                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Uses only the target bookmark ids, the dictionary values. It writes one folder_ancestors
        /// row per bookmark whose parent is not 0, and a null or empty map does nothing.
        /// </summary>
        private static void InsertFolder_ancestorRecords(Dictionary<int, int> sourceTargetBookmarkIDs, SqliteCommand targetCmd)
        {
            if ((sourceTargetBookmarkIDs != null) && (sourceTargetBookmarkIDs.Count != 0))
            {

                foreach (KeyValuePair<int, int> idPair in sourceTargetBookmarkIDs)
                {

                    // The id and parent are read back from the target, so the parent is a target
                    // id.
                    targetCmd.CommandText = "select id,parent from bookmarks where id=@id";
                    targetCmd.Parameters.AddWithValue("@id", idPair.Value);

                    // Both stay -1 when the target has no bookmark with this id.
                    int ownerID = -1;
                    int parentID = -1;


                    using (SqliteDataReader ownerCheckReader = targetCmd.ExecuteReader())
                    {
                        if (ownerCheckReader.Read())
                        {
                            ownerID = ownerCheckReader.GetInt32(0);
                            parentID = ownerCheckReader.GetInt32(1);
                        }
                    }


                    // A parent of 0 is skipped. Otherwise the parent's own parent becomes
                    // ancestor_id. Example: bookmark 12 with parent 5, where bookmark 5 has parent
                    // 1, writes (12, 5, 1).
                    if (parentID != 0)
                    {

                        targetCmd.CommandText = "select parent from bookmarks where id=@id";
                        targetCmd.Parameters.AddWithValue("@id", parentID);

                        int ancestorID = Convert.ToInt32(targetCmd.ExecuteScalar());

                        targetCmd.CommandText = "insert into folder_ancestors(id,folder_id,ancestor_id)values(@id,@folder_id,@ancestor_id)";
                        targetCmd.Parameters.AddWithValue("@id", idPair.Value);
                        targetCmd.Parameters.AddWithValue("@folder_id", parentID);
                        targetCmd.Parameters.AddWithValue("@ancestor_id", ancestorID);
                        targetCmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the target handle ROWID for the source handle with the given ROWID, or -1 when
        /// the source has no such row. A target handle with the same id and service is reused;
        /// otherwise a new one is inserted.
        /// </summary>
        private static int InsertHandleTable(int maintableID, SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            int targetHandleROWID = -1;

            object targetIDObj = null;

            sourceCmd.CommandText = "SELECT id, country, service, uncanonicalized_id FROM handle where ROWID=@ROWID";
            sourceCmd.Parameters.AddWithValue("@ROWID", maintableID);

            using (SqliteDataReader handleReader = sourceCmd.ExecuteReader())
            {
                if (!handleReader.Read())
                {
                    return targetHandleROWID;
                }

                // ToString turns a DBNull column into an empty string, so a null id or service is
                // matched as "".
                string id = handleReader["id"].ToString();
                string service = handleReader["service"].ToString();


                targetCmd.CommandText = "select rowid from handle where id=@id and service=@service";
                targetCmd.Parameters.AddWithValue("@id", id);
                targetCmd.Parameters.AddWithValue("@service", service);

                targetIDObj = targetCmd.ExecuteScalar();


                // Found in the target: the existing rowid is returned and nothing is inserted.
                if (targetIDObj != null)
                {
                    return Convert.ToInt32(targetIDObj);
                }

                //target db ,insert new handle
                targetCmd.CommandText = "insert into handle(id,country, service, uncanonicalized_id)\r\n                                                                                values(@id,@country, @service, @uncanonicalized_id)";
                targetCmd.Parameters.AddWithValue("@id", handleReader["id"]);
                targetCmd.Parameters.AddWithValue("@country", handleReader["country"]);
                targetCmd.Parameters.AddWithValue("@service", handleReader["service"]);
                targetCmd.Parameters.AddWithValue("@uncanonicalized_id", handleReader["uncanonicalized_id"]);
                // country and uncanonicalized_id are copied only for a new handle. An existing one
                // keeps its own values.
                targetCmd.ExecuteNonQuery();

                // The new handle's rowid is taken as the largest ROWID in the table, not looked up
                // by id and service.
                targetCmd.CommandText = "select max(ROWID) FROM handle";
                targetIDObj = targetCmd.ExecuteScalar();


                return targetIDObj != null ? Convert.ToInt32(targetIDObj) : -1;
            }

        }

        /// <summary>
        /// Copies each source Identity whose address has no row in the target. display_name,
        /// first_name and last_name are copied only for new addresses, not merged into existing
        /// ones.
        /// </summary>
        private static void InsertIdentityTable(SqliteCommand sourceCmd, SqliteCommand targetCmd)
        {
            sourceCmd.CommandText = "SELECT display_name, address, first_name, last_name FROM Identity;";

            using (SqliteDataReader identityReader = sourceCmd.ExecuteReader())
            {

                while (identityReader.Read())
                {

                    targetCmd.CommandText = "SELECT count(address) FROM Identity where address=@address;";

                    targetCmd.Parameters.AddWithValue("@address", identityReader["address"]);
                    object dbIdentityCount = targetCmd.ExecuteScalar();

                    // A count of zero means the address is new. A null scalar skips the insert.
                    if ((dbIdentityCount != null) && (Convert.ToInt32(dbIdentityCount) <= 0))
                    {

                        targetCmd.CommandText = "insert into Identity( display_name, address, first_name, last_name) values(@display_name, @address, @first_name, @last_name)";

                        targetCmd.Parameters.AddWithValue("@display_name", identityReader["display_name"]);
                        targetCmd.Parameters.AddWithValue("@address", identityReader["address"]);
                        targetCmd.Parameters.AddWithValue("@first_name", identityReader["first_name"]);
                        targetCmd.Parameters.AddWithValue("@last_name", identityReader["last_name"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
            }
        }



        /// <summary>
        /// For each message id in attachmentItems, copies the first attachment joined to that
        /// source message into madrid_attachment. It also appends the resolved file path to
        /// attachmentFiles.
        /// </summary>
        private static void InsertIOS5Attachment(SqliteCommand sourceCmd, SqliteCommand targetCmd, List<int> attachmentItems, List<string> attachmentFiles)
        {
            foreach (int messageID in attachmentItems)
            {
                // The join through message_attachment_join can match several attachments, but only
                // the first row read is copied.
                sourceCmd.CommandText = "SELECT  guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing, user_info, transfer_name, total_bytes FROM attachment where rowid in(select attachment_id from message_attachment_join where message_id=@message_id) ;";
                sourceCmd.Parameters.AddWithValue("@message_id", messageID);


                // The insert text is set before the reader opens and is reused for this message's
                // single insert.
                targetCmd.CommandText = "insert into madrid_attachment( attachment_guid, created_date, start_date, filename, uti_type, mime_type, transfer_state, is_incoming, message_id)\r\n                                                                  values(@attachment_guid, @created_date, @start_date, @filename, @uti_type, @mime_type, @transfer_state, @is_incoming, @message_id)";

                using (SqliteDataReader attachmentReader = sourceCmd.ExecuteReader())
                {

                    if (attachmentReader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@attachment_guid", attachmentReader["guid"]);
                        targetCmd.Parameters.AddWithValue("@created_date", attachmentReader["created_date"]);
                        targetCmd.Parameters.AddWithValue("@start_date", attachmentReader["start_date"]);
                        // A DBNull filename becomes null here, so the prefix checks below can tell
                        // a missing name from a real one.
                        string attachmentFilename = attachmentReader["filename"] != (object)System.DBNull.Value ? attachmentReader["filename"].ToString() : null;
                        string filename = null;
                        if ((attachmentFilename != null) && (attachmentFilename.StartsWith("~/")))
                        {

                            // A home-relative path is rewritten to an absolute one. Substring(1)
                            // drops only the tilde, so "~/Library/x.jpg" becomes
                            // "/var/mobile/Library/x.jpg".
                            filename = "/var/mobile" + attachmentFilename.Substring(1);
                        }

                        if ((attachmentFilename != null) && (!attachmentFilename.StartsWith("~/")))
                        {
                            filename = attachmentFilename;
                        }
                        // When there is no filename, the column gets an empty string.
                        if (filename != null)
                        {
                            targetCmd.Parameters.AddWithValue("@filename", filename);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@filename", "");
                        }
                        // The list gets the resolved path, or null when there is no filename. This
                        // differs from the empty string written to the column.
                        attachmentFiles.Add(filename);
                        targetCmd.Parameters.AddWithValue("@uti_type", attachmentReader["uti"]);
                        targetCmd.Parameters.AddWithValue("@mime_type", attachmentReader["mime_type"]);
                        targetCmd.Parameters.AddWithValue("@transfer_state", attachmentReader["transfer_state"]);
                        // The source is_outgoing value is inverted into is_incoming; NULL stays NULL.
                        targetCmd.Parameters.AddWithValue("@is_incoming", attachmentReader["is_outgoing"] == (object)System.DBNull.Value ? attachmentReader["is_outgoing"] : (object)(Convert.ToInt32(attachmentReader["is_outgoing"]) == 0 ? 1 : 0));
                        // Every attachment is inserted with message_id -1 rather than a real
                        // message id.
                        targetCmd.Parameters.AddWithValue("@message_id", -1);

                        targetCmd.ExecuteNonQuery(); // insert attachment
                    }
                }
            }
        }

        /// <summary>
        /// Writes one message row per participant, all with the same content taken from the current
        /// row of messageReader. The caller must have positioned the reader on a row with a
        /// successful Read.
        /// </summary>
        private static void InsertIOS5BulkSMS(SqliteCommand targetCmd, List<string> participants, int groupId, SqliteDataReader messageReader)
        {
            targetCmd.CommandText = @"insert into message(address, date, text, flags, replace, svc_center, group_id, association_id, height, UIFlags, version, subject, country,read)
                                                                        values(@address, @date, @text, @flags, @replace, @svc_center, @group_id, @association_id, @height, 
                                                                            @UIFlags, @version, @subject, @country, @read);";

            //Add SMS
            if (participants.Count > 0)
            {
                // Each participant gets its own row with the same date, text and subject and the
                // same groupId. Two participants give two rows.
                foreach (string phonenumber in participants)
                {
                    targetCmd.Parameters.AddWithValue("@address", phonenumber);
                    targetCmd.Parameters.AddWithValue("@date", messageReader["date"]);
                    targetCmd.Parameters.AddWithValue("@text", messageReader["text"]);
                    // flags and UIFlags are fixed at 3 and 4 for every row, and height and version
                    // at 0. None of them come from the source row.
                    targetCmd.Parameters.AddWithValue("@flags", 3);
                    targetCmd.Parameters.AddWithValue("@replace", messageReader["replace"]);
                    targetCmd.Parameters.AddWithValue("@svc_center", messageReader["service_center"]);
                    targetCmd.Parameters.AddWithValue("@group_id", groupId);
                    // association_id is the source date cast to long. The explicit cast needs the
                    // reader to return date as a boxed Int64, or it throws InvalidCastException.
                    targetCmd.Parameters.AddWithValue("@association_id", (long)messageReader["date"]);
                    targetCmd.Parameters.AddWithValue("@height", 0);
                    targetCmd.Parameters.AddWithValue("@UIFlags", 4);
                    targetCmd.Parameters.AddWithValue("@version", 0);
                    targetCmd.Parameters.AddWithValue("@subject", messageReader["subject"]);
                    targetCmd.Parameters.AddWithValue("@country", messageReader["country"]);
                    // The source is_read value is stored in the target read column.
                    targetCmd.Parameters.AddWithValue("@read", messageReader["is_read"]);
                    targetCmd.ExecuteNonQuery(); // insert each sms
                }
            }
        }
    }
}
