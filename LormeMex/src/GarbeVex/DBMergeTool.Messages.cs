/*
 * Copies message, chat and location records from one SQLite messaging database into another during
 * a backup merge, going from the newer message/handle/chat/chat_message_join layout into the older
 * layout for iOS 5 targets, or between like layouts picked by a version string from "5" to "8".
 * Each method follows the same pattern: run a query on sourceCmd, then for each row bind values on
 * targetCmd and execute an insert. The same two command objects are reused throughout, and
 * CommandText is swapped many times in a row. Parameters added with AddWithValue stay on the
 * command object across those swaps. Results go back to the caller through a returned group id and
 * through sourceTargetDic, which maps source message ROWIDs to the ROWIDs the target assigned.
 */
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace GarbeVex
{
    #region iOS 6，iOS 7，iOS 8短信备份转移工具类
    /// <summary>
    /// iOS 6，iOS 7，iOS 8短信备份转移工具。
    /// </summary>
    public partial class DBMergeTool
    {
        /// <summary>
        /// 插入ios5短信记录。
        /// </summary>
        /// <param name="sourceCmd">The source command.</param>
        /// <param name="targetCmd">The target command.</param>
        /// <param name="sourceHandleROWID">The source handle ROWID.</param>
        /// <param name="participants">The participants.</param>
        /// <param name="groupId">The group id.</param>
        /// <param name="attachmentFiles">The attachment files.</param>
        private static void InsertIOS5SMS(SqliteCommand sourceCmd, SqliteCommand targetCmd, int sourceHandleROWID, List<string> participants, int groupId, List<string> attachmentFiles)
        {
            // Picks every message linked through chat_message_join to the chat whose id is
            // sourceHandleROWID; the value is matched against chat_id, not against a handle. The
            // left join keeps messages that have no handle row, and for those h.id comes back as
            // DBNull.
            string selectStr = "select h.id,m.rowid ,m.guid, m.text, m.replace, m.service_center, m.handle_id, m.subject, m.country, m.attributedBody, m.version, m.type, m.service, m.account, m.account_guid, m.error, m.date, m.date_read, m.date_delivered, m.is_delivered, m.is_finished, m.is_emote, m.is_from_me, m.is_empty, m.is_delayed, m.is_auto_reply, m.is_prepared, m.is_read, m.is_system_message, m.is_sent, m.has_dd_results, m.is_service_message, m.is_forward, m.was_downgraded, m.is_archive, m.cache_has_attachments, m.cache_roomnames, m.was_data_detected, m.was_deduplicated, m.is_audio_message, m.is_played, m.date_played, m.item_type, m.other_handle, m.group_title, m.group_action_type, m.share_status, m.share_direction, m.is_expirable, m.expire_state, m.message_action_type, m.message_source \r\n"
                + " from message as m left join handle as h on m.handle_id=h.rowid \r\n"
                + " where m.rowid in(select message_id from chat_message_join where chat_id=" + "@rowid)";
            sourceCmd.CommandText = selectStr;
            // The same value fills @rowid in the subquery, so only that one chat's messages are
            // read.
            sourceCmd.Parameters.AddWithValue("@rowid", sourceHandleROWID);
            // Holds source message ROWIDs, not target ones, for messages flagged with attachments.
            // They are handled only after the reader is disposed, because sourceCmd is reused by
            // the attachment steps below.
            List<int> rowidList = new List<int>();
            using (SqliteDataReader sdr = sourceCmd.ExecuteReader())
            {
                while (sdr.Read())
                {
                    // A NULL handle_id skips the whole row: no insert runs and the attachment flag
                    // is not checked.
                    object objHandleID = sdr["handle_id"] != DBNull.Value ? sdr["handle_id"] : null;
                    if (null != objHandleID)
                    {
                        //群发短信记录单独处理
                        if (Convert.ToInt64(objHandleID) == 0)
                        {
                            // handle_id 0 marks a group broadcast message. It goes to
                            // InsertIOS5BulkSMS with the current reader row, and the
                            // single-message insert below is not run for it, though its attachment
                            // flag is still checked afterwards.
                            InsertIOS5BulkSMS(targetCmd, participants, groupId, sdr);
                        }
                        else
                        {
                            //插入短信数据，id是表自动生成的
                            string insertStr = "insert into message( date, text, flags, replace, svc_center, group_id, association_id, height,\r\n"
                                + " UIFlags, version, country,read, madrid_attributedBody, madrid_handle, madrid_version, \r\n"
                                + " madrid_guid, madrid_type, madrid_roomname, madrid_service, madrid_account, madrid_account_guid, madrid_flags, \r\n"
                                + " madrid_error, is_madrid, madrid_date_read, madrid_date_delivered)\r\n"
                                + " values( @date, @text, @flags, @replace, @svc_center, @group_id, @association_id, @height, \r\n"
                                + " @UIFlags, @version, @country,@read, @madrid_attributedBody, @madrid_handle, @madrid_version,\r\n"
                                + " @madrid_guid, @madrid_type, @madrid_roomname, @madrid_service, @madrid_account, @madrid_account_guid, @madrid_flags, \r\n"
                                + " @madrid_error, @is_madrid, @madrid_date_read, @madrid_date_delivered);";
                            // The target uses the older message layout: a flags column and
                            // madrid_* columns instead of separate is_* fields. ROWID is left out
                            // so the target assigns it.
                            targetCmd.CommandText = insertStr;
                            targetCmd.Parameters.AddWithValue("@date", sdr["date"]);
                            targetCmd.Parameters.AddWithValue("@text", sdr["text"] == DBNull.Value ? "" : sdr["text"]);
                            // Maps is_from_me to the older flags value. For example, 0 gives 2, 1
                            // gives 3, and NULL or any other value such as 5 leaves -1, which the
                            // check below turns into 0.
                            int flag = -1;
                            if (sdr["is_from_me"] != DBNull.Value)
                            {
                                int isFromMe = Convert.ToInt32(sdr["is_from_me"]);
                                //接收
                                if (0 == isFromMe)
                                {
                                    flag = 2;
                                }
                                else if (1 == isFromMe)//发送
                                {
                                    flag = 3;
                                }
                            }
                            // Any flag that is not exactly 2 or 3 ends up as 0, so -1 is never
                            // written.
                            if (flag != 2 && flag != 3)
                            {
                                flag = 0;
                            }
                            targetCmd.Parameters.AddWithValue("@flags", flag);
                            // NULL source values are replaced with defaults here and below: 0 for
                            // numbers and "" for strings.
                            targetCmd.Parameters.AddWithValue("@replace", sdr["replace"] == DBNull.Value ? 0 : sdr["replace"]);
                            targetCmd.Parameters.AddWithValue("@svc_center", sdr["service_center"] == DBNull.Value ? "" : sdr["service_center"]);
                            targetCmd.Parameters.AddWithValue("@group_id", 0);//db中改列无数据，加也没意义。
                            targetCmd.Parameters.AddWithValue("@association_id", 0);//db中改列无数据，加也没意义。
                            targetCmd.Parameters.AddWithValue("@height", 0);//db中改列无数据，加也没意义。
                            targetCmd.Parameters.AddWithValue("@UIFlags", 0);//db中改列无数据，加也没意义。
                            targetCmd.Parameters.AddWithValue("@version", 0);//db中改列无数据，加也没意义。
                            targetCmd.Parameters.AddWithValue("@country", sdr["country"] == DBNull.Value ? "" : sdr["country"]);
                            // A missing is_read counts as read (1), so such rows are not stored as
                            // unread.
                            targetCmd.Parameters.AddWithValue("@read", sdr["is_read"] == DBNull.Value ? 1 : sdr["is_read"]);
                            // attributedBody is passed through as is, including DBNull, with no
                            // default.
                            targetCmd.Parameters.AddWithValue("@madrid_attributedBody", sdr["attributedBody"]);
                            // h.id comes from the joined handle row; "" is used when the left join
                            // found no handle.
                            targetCmd.Parameters.AddWithValue("@madrid_handle", sdr["id"] == DBNull.Value ? "" : sdr["id"]);
                            targetCmd.Parameters.AddWithValue("@madrid_version", 0);//db中改列无数据，加也没意义。
                            targetCmd.Parameters.AddWithValue("@madrid_guid", sdr["guid"] == DBNull.Value ? "" : sdr["guid"]);
                            // Every copied row gets madrid_type 1 and madrid_service "Madrid",
                            // whatever the source service column holds.
                            targetCmd.Parameters.AddWithValue("@madrid_type", 1);//iOS6，7，8短信均为1
                            targetCmd.Parameters.AddWithValue("@madrid_roomname", sdr["cache_roomnames"] == DBNull.Value ? "" : sdr["cache_roomnames"]);
                            targetCmd.Parameters.AddWithValue("@madrid_service", "Madrid");
                            targetCmd.Parameters.AddWithValue("@madrid_account", sdr["account"] == DBNull.Value ? "" : sdr["account"]);
                            targetCmd.Parameters.AddWithValue("@madrid_account_guid", sdr["account_guid"] == DBNull.Value ? "" : sdr["account_guid"]);
                            targetCmd.Parameters.AddWithValue("@madrid_flags", 12289);//db中改列无数据，加也没意义。
                            targetCmd.Parameters.AddWithValue("@madrid_error", 0);//db中改列无数据，加也没意义。
                            targetCmd.Parameters.AddWithValue("@is_madrid", 1);//db中改列无数据，加也没意义。
                            // Missing read and delivered dates become 0 rather than NULL.
                            targetCmd.Parameters.AddWithValue("@madrid_date_read", sdr["date_read"] == DBNull.Value ? 0 : sdr["date_read"]);
                            targetCmd.Parameters.AddWithValue("@madrid_date_delivered", sdr["date_delivered"] == DBNull.Value ? 0 : sdr["date_delivered"]);
                            // Runs one insert per source row. InsertMsgGroup then runs on the same
                            // targetCmd right after each insert.
                            targetCmd.ExecuteNonQuery();
                            //插入短信索引记录
                            InsertMsgGroup(targetCmd);
                        }
                        ////将是附件的rowid保存在附件列表中，以便后面处理
                        if (Convert.ToInt32(sdr["cache_has_attachments"] == DBNull.Value ? 0 : sdr["cache_has_attachments"]) == 1)
                        {
                            // Records the source ROWID. This also happens for the bulk rows from
                            // the handle_id 0 branch.
                            rowidList.Add(Convert.ToInt32(sdr["rowid"]));
                        }
                    }
                }
            }
            //处理附件
            if (rowidList.Count > 0)
            {
                //插入附件
                InsertIOS5Attachment(sourceCmd, targetCmd, rowidList, attachmentFiles);
                //删除相关触发器，以方便进行更新操作
                targetCmd.CommandText = "drop trigger mark_message_read;";
                // The triggers recreated below change msg_group.unread_count whenever an UPDATE on
                // message flips read(flags), so they are dropped before
                // UpdateIOS5MessageAttachmentInfo updates message rows. "drop trigger" has no IF
                // EXISTS, so a missing trigger throws here, before the try block starts.
                targetCmd.ExecuteNonQuery();
                targetCmd.CommandText = "drop trigger mark_message_unread";
                targetCmd.ExecuteNonQuery();
                try
                {
                    // The try/finally puts both triggers back even if the update throws; the
                    // exception still propagates to the caller.
                    UpdateIOS5MessageAttachmentInfo(sourceCmd, targetCmd, rowidList);
                }
                finally
                {
                    //重新创建短信相关触发器
                    targetCmd.CommandText = "CREATE TRIGGER mark_message_read AFTER UPDATE ON message WHEN NOT read(old.flags) AND read(new.flags) BEGIN UPDATE msg_group SET unread_count = (SELECT unread_count FROM msg_group WHERE ROWID = new.group_id) - 1 WHERE ROWID = new.group_id; END;";
                    // Fires when a message goes from unread to read and lowers by one the
                    // unread_count of the msg_group row whose ROWID equals the message's group_id.
                    targetCmd.ExecuteNonQuery();
                    targetCmd.CommandText = "CREATE TRIGGER mark_message_unread AFTER UPDATE ON message WHEN read(old.flags) AND NOT read(new.flags) BEGIN UPDATE msg_group SET unread_count = (SELECT unread_count FROM msg_group WHERE ROWID = new.group_id) + 1 WHERE ROWID = new.group_id; END;";
                    // The mirror case: a read-to-unread change raises that group's unread_count by
                    // one.
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// IOS 6，iOS 7，iOS 8短信SMS记录
        /// </summary>
        /// <param name="sourceCmd">The source command.</param>
        /// <param name="targetCmd">The target command.</param>
        /// <param name="sourceHandleROWID">The source handle ROWID.</param>
        /// <param name="groupMemberDict">Dictionary of group member IDs (address) and corresponding countries.</param>
        /// <param name="participantBytes">The filtered BLOB of group's participants for insertion into madrid_chat table.</param>
        /// <returns>return -1 即非iOS6/7/8 group sms. return >0,是group sms及其group id.</returns>
        private static int InsertIOS5SMSChat(SqliteCommand sourceCmd, SqliteCommand targetCmd, int sourceHandleROWID, Dictionary<string, string> groupMemberDict, Byte[] participantBytes)
        {
            // ROWID is unique in SQLite, so this returns at most one chat row.
            string selectSql = "SELECT ROWID, guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle  \r\n"
                + " FROM chat where ROWID=@ROWID";
            sourceCmd.CommandText = selectSql;
            sourceCmd.Parameters.AddWithValue("@ROWID", sourceHandleROWID);
            // Stays -1 unless the row is an SMS group chat; callers use the sign to tell a group
            // SMS from a plain chat.
            int groupID = -1;
            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // NULL room_name and service_name become "", so the group test below only
                    // needs an emptiness check.
                    String roomName = reader["room_name"] == DBNull.Value ? "" : reader["room_name"].ToString();
                    String serviceName = reader["service_name"] == DBNull.Value ? "" : reader["service_name"].ToString();
                    int groupID_SMS = -1;
                    //如果是群组 SMS,需要更新group_member表和聊天记录的group_id.
                    if ("SMS" == serviceName && !string.IsNullOrEmpty(roomName))
                    {
                        // Next group id is MAX(group_id) + 1; for example, a max of 4 gives 5. On
                        // an empty table MAX returns NULL, which shows up as DBNull, and the id
                        // starts at 1.
                        targetCmd.CommandText = "select max(group_id) from group_member";
                        object maxRowIDObj = targetCmd.ExecuteScalar();
                        if (maxRowIDObj != DBNull.Value)
                        {
                            groupID_SMS = Convert.ToInt32(maxRowIDObj) + 1;
                            groupID = groupID_SMS;
                        }
                        else
                        {
                            groupID_SMS = 1;
                            groupID = 1;
                        }
                        // Each member address not yet in group_member is inserted under the new
                        // group id.
                        foreach (KeyValuePair<string, string> pair in groupMemberDict)
                        {
                            targetCmd.CommandText = "select rowid from group_member where address=@address";
                            targetCmd.Parameters.AddWithValue("@address", pair.Key);
                            // ExecuteScalar returns null when no row matches, which is the "not
                            // yet present" case. An address already in any group keeps its
                            // existing row and is not added to this group.
                            object rowIDObject = targetCmd.ExecuteScalar();
                            // groupID_SMS is at least 1 in this branch, so only the null test
                            // decides.
                            if (null == rowIDObject && groupID_SMS > 0)
                            {
                                string group_member_sql = "insert into group_member(group_id, address, country) values(@group_id,@address,@country) ;";
                                targetCmd.CommandText = group_member_sql;
                                targetCmd.Parameters.AddWithValue("@group_id", groupID_SMS);
                                targetCmd.Parameters.AddWithValue("@address", pair.Key);
                                targetCmd.Parameters.AddWithValue("@country", pair.Value);
                                targetCmd.ExecuteNonQuery();
                            }
                        }
                        // Group SMS chats stop here; no madrid_chat row is written for them.
                        continue;
                    }

                    // Every other chat, including SMS chats with an empty room name, gets a
                    // madrid_chat row.
                    string insertSql = "insert into madrid_chat(style, state, account_id, properties, chat_identifier, service_name, guid, room_name, account_login, participants)\r\n"
                        + " values(@style, @state, @account_id, @properties, @chat_identifier, @service_name, @guid, @room_name, @account_login, @participants);";
                    targetCmd.CommandText = insertSql;
                    targetCmd.Parameters.AddWithValue("style", reader["style"]);
                    targetCmd.Parameters.AddWithValue("state", reader["state"]);
                    targetCmd.Parameters.AddWithValue("account_id", reader["account_id"]);
                    targetCmd.Parameters.AddWithValue("properties", reader["properties"]);
                    targetCmd.Parameters.AddWithValue("chat_identifier", reader["chat_identifier"]);
                    // service_name is forced to "Madrid" rather than copied from the source.
                    targetCmd.Parameters.AddWithValue("service_name", "Madrid");
                    //guid是以"SMS;-;号码"或"iMessage;-;XXX"的形式给出的，需要剥离掉SMS和iMessage部分。
                    string guid = null;
                    if (reader["guid"] != DBNull.Value)
                    {
                        // Removes every ";", "SMS" and "iMessage" anywhere in the string. For
                        // example, "SMS;-;123" becomes "-123", and "iMessage;-;abc" becomes
                        // "-abc".
                        guid = reader["guid"].ToString().Replace(";", "").Replace("SMS", "").Replace("iMessage", "");
                    }
                    // The guid is bound only when it was present and non-empty after stripping.
                    if (!string.IsNullOrEmpty(guid))
                    {
                        targetCmd.Parameters.AddWithValue("guid", guid);
                    }
                    targetCmd.Parameters.AddWithValue("room_name", reader["room_name"]);
                    targetCmd.Parameters.AddWithValue("account_login", reader["account_login"]);
                    // participants is bound only when the caller supplied a BLOB.
                    if (null != participantBytes)
                    {
                        targetCmd.Parameters.AddWithValue("participants", participantBytes);
                    }
                    targetCmd.ExecuteNonQuery();
                }
            }
            // Returns -1 for a plain chat or when no chat row was found, and the new group id for
            // an SMS group chat.
            return groupID;
        }

        /// <summary>
        /// 插入 ios7中的Location信息
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="newItemID">The new item ID.</param>
        /// <param name="sourceCmd">The source command.</param>
        /// <param name="targetCmd">The target command.</param>
        /// <param name="minIOSVersion">The target iOS version.</param>
        private static void InsertLocationRecord(int item, int newItemID, SqliteCommand sourceCmd, SqliteCommand targetCmd, String minIOSVersion)
        {
            //source
            //Location表结构可能会有变
            string selectSql8 = "SELECT ROWID, title, address, latitude, longitude, address_book_id, radius,routing, item_owner_id, alarm_owner_id "
                + " FROM Location where item_owner_id=@item_owner_id;";
            // The Location column lists differ by version: 5 and 6 are identical, 7 adds address,
            // and 8 adds both address and routing.
            string selectSql7 = "SELECT ROWID, title, address, latitude, longitude, address_book_id, radius, item_owner_id, alarm_owner_id "
                + " FROM Location where item_owner_id=@item_owner_id;";
            string selectSql6 = "SELECT ROWID, title, latitude, longitude, address_book_id, radius, item_owner_id, alarm_owner_id "
                + " FROM Location where item_owner_id=@item_owner_id;";
            string selectSql5 = "SELECT ROWID, title, latitude, longitude, address_book_id, radius, item_owner_id, alarm_owner_id "
                + " FROM Location where item_owner_id=@item_owner_id;";
            // Only "5" to "8" choose a query. Any other string leaves sourceCmd with whatever
            // CommandText it held before.
            if (minIOSVersion == "8")
            {
                sourceCmd.CommandText = selectSql8;
            }
            if (minIOSVersion == "7")
            {
                sourceCmd.CommandText = selectSql7;
            }
            if (minIOSVersion == "6")
            {
                sourceCmd.CommandText = selectSql6;
            }
            if (minIOSVersion == "5")
            {
                sourceCmd.CommandText = selectSql5;
            }
            //target
            string insertSql8 = "insert into Location( title, address, latitude, longitude, address_book_id, radius,routing, item_owner_id, alarm_owner_id) values( @title, @address, @latitude, @longitude, @address_book_id, @radius,@routing, @item_owner_id, @alarm_owner_id)";
            string insertSql7 = "insert into Location( title, address, latitude, longitude, address_book_id, radius, item_owner_id, alarm_owner_id) values( @title, @address, @latitude, @longitude, @address_book_id, @radius, @item_owner_id, @alarm_owner_id)";
            string insertSql6 = "insert into Location( title,  latitude, longitude, address_book_id, radius, item_owner_id, alarm_owner_id) values( @title, @latitude, @longitude, @address_book_id, @radius, @item_owner_id, @alarm_owner_id)";
            string insertSql5 = "insert into Location( title,  latitude, longitude, address_book_id, radius, item_owner_id, alarm_owner_id) values( @title, @latitude, @longitude, @address_book_id, @radius, @item_owner_id, @alarm_owner_id)";
            sourceCmd.Parameters.AddWithValue("@item_owner_id", item);//参数要放在if之前，不然有的cmd没有该参数
            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                //注意：此处需要是if，因为重置之后可能查询集为空，用while去进行下面的读取该时会抛"无效操作"异常。
                if (reader.Read())
                {
                    // The insert text is chosen only after a source row was found, using the same
                    // version rules as the select.
                    if (minIOSVersion == "8")
                    {
                        targetCmd.CommandText = insertSql8;
                    }
                    if (minIOSVersion == "7")
                    {
                        targetCmd.CommandText = insertSql7;
                    }
                    if (minIOSVersion == "6")
                    {
                        targetCmd.CommandText = insertSql6;
                    }
                    if (minIOSVersion == "5")
                    {
                        targetCmd.CommandText = insertSql5;
                    }
                    targetCmd.Parameters.AddWithValue("@title", reader["title"]);
                    // address is bound only for the versions whose insert names that column.
                    if (minIOSVersion == "7" || minIOSVersion == "8")
                    {
                        targetCmd.Parameters.AddWithValue("@address", reader["address"]);
                    }
                    targetCmd.Parameters.AddWithValue("@latitude", reader["latitude"]);
                    targetCmd.Parameters.AddWithValue("@longitude", reader["longitude"]);
                    targetCmd.Parameters.AddWithValue("@address_book_id", reader["address_book_id"]);
                    targetCmd.Parameters.AddWithValue("@radius", reader["radius"]);
                    // routing exists only in the iOS 8 layout.
                    if (minIOSVersion == "8")
                    {
                        targetCmd.Parameters.AddWithValue("@routing", reader["routing"]);
                    }
                    // Replaces the source owner id with newItemID so the copied location points at
                    // the item's new row in the target. The source ROWID is not copied, so the
                    // target assigns a new one.
                    targetCmd.Parameters.AddWithValue("@item_owner_id", newItemID);
                    // alarm_owner_id is copied unchanged, without remapping.
                    targetCmd.Parameters.AddWithValue("@alarm_owner_id", reader["alarm_owner_id"]);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 插入Message_Attachment_Join表记录。
        /// </summary>
        /// <param name="AttachmentMessageIDDict">Dictionary of attachment and message IDs in destination iOS device</param>
        /// <param name="targetCmd">The target command.</param>
        private static void InsertMessage_attachment_JoinTable(Dictionary<int, int> AttachmentMessageIDDict, SqliteCommand targetCmd)
        {
            // An empty dictionary writes nothing.
            if (AttachmentMessageIDDict.Count != 0)
            {
                //插入joinTable数据
                foreach (KeyValuePair<int, int> pair in AttachmentMessageIDDict)
                {
                    // The insert has no column list, so it depends on the target table having
                    // exactly two columns, message_id first and attachment_id second.
                    targetCmd.CommandText = "insert into message_attachment_join values(@message_id,@attachment_id)";
                    // The dictionary key is the attachment id and the value is the message id. For
                    // example, the entry {7: 42} inserts the row (42, 7).
                    targetCmd.Parameters.AddWithValue("@message_id", pair.Value);
                    targetCmd.Parameters.AddWithValue("@attachment_id", pair.Key);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 插入Message数据
        /// </summary>
        /// <param name="sourceHandleROWID">The source handle ROWID.</param>
        /// <param name="sourceCmd">The source command.</param>
        /// <param name="targetCmd">The target command.</param>
        /// <param name="sourceBackupPath">The source backup path.</param>
        /// <param name="targetBackupPath">The target backup path.</param>
        /// <param name="handleROWID">The handle ROWID.</param>
        /// <param name="sourceTargetDic">Dictionary of source and target IDs.</param>
        /// <param name="minIOSVersion">The minimum iOS version.</param>
        private static void InsertMessageTable(int sourceHandleROWID, SqliteCommand sourceCmd, SqliteCommand targetCmd, String sourceBackupPath, String targetBackupPath, int handleROWID, Dictionary<int, int> sourceTargetDic, String minIOSVersion)
        {
            // Source queries by version: iOS 8 adds the audio, share, expiry and message_source
            // columns. The iOS 6 and iOS 7 texts are the same.
            string selectSql8 = "SELECT ROWID, guid, text, replace, service_center, handle_id, subject, country, attributedBody, version, type, \r\n"
                + " service, account, account_guid, error, date, date_read, date_delivered, is_delivered, is_finished, is_emote, is_from_me, is_empty, \r\n"
                + " is_delayed, is_auto_reply, is_prepared, is_read, is_system_message, is_sent, has_dd_results, is_service_message, is_forward, was_downgraded, \r\n"
                + " is_archive, cache_has_attachments, cache_roomnames, was_data_detected, was_deduplicated,is_audio_message, is_played, date_played, item_type, other_handle, group_title, group_action_type, share_status, share_direction, is_expirable, expire_state, message_action_type, message_source FROM message where handle_id=@handle_id";
            string selectSql7 = "SELECT ROWID, guid, text, replace, service_center, handle_id, subject, country, attributedBody, version, type, \r\n"
                + " service, account, account_guid, error, date, date_read, date_delivered, is_delivered, is_finished, is_emote, is_from_me, is_empty, \r\n"
                + " is_delayed, is_auto_reply, is_prepared, is_read, is_system_message, is_sent, has_dd_results, is_service_message, is_forward, was_downgraded, \r\n"
                + " is_archive, cache_has_attachments, cache_roomnames, was_data_detected, was_deduplicated FROM message where handle_id=@handle_id";
            string selectSql6 = "SELECT ROWID, guid, text, replace, service_center, handle_id, subject, country, attributedBody, version, type, \r\n"
                + " service, account, account_guid, error, date, date_read, date_delivered, is_delivered, is_finished, is_emote, is_from_me, is_empty, \r\n"
                + " is_delayed, is_auto_reply, is_prepared, is_read, is_system_message, is_sent, has_dd_results, is_service_message, is_forward, was_downgraded, \r\n"
                + " is_archive, cache_has_attachments, cache_roomnames, was_data_detected, was_deduplicated FROM message where handle_id=@handle_id";

            //目标库的Message表结构可能会有变
            string insertSql8 = "insert into message ( guid, text, replace, service_center, handle_id, subject, country, attributedBody, version, type, \r\n"
                + " service, account, account_guid, error, date, date_read, date_delivered, is_delivered, is_finished, is_emote, is_from_me, is_empty, \r\n"
                + " is_delayed, is_auto_reply, is_prepared, is_read, is_system_message, is_sent, has_dd_results, is_service_message, is_forward, was_downgraded, \r\n"
                + " is_archive, cache_has_attachments, cache_roomnames, was_data_detected, was_deduplicated,is_audio_message, is_played, date_played, item_type, other_handle, group_title, group_action_type, share_status, share_direction, is_expirable, expire_state, message_action_type, message_source)\r\n"
                + " values( @guid, @text, @replace, @service_center, @handle_id, @subject, @country, @attributedBody, @version, @type,\r\n"
                + " @service, @account, @account_guid, @error, @date, @date_read, @date_delivered, @is_delivered, @is_finished,@is_emote, @is_from_me, @is_empty,\r\n"
                + " @is_delayed, @is_auto_reply, @is_prepared, @is_read, @is_system_message, @is_sent, @has_dd_results, @is_service_message, @is_forward, @was_downgraded, \r\n"
                + " @is_archive, @cache_has_attachments, @cache_roomnames, @was_data_detected, @was_deduplicated,@is_audio_message, @is_played, @date_played, @item_type, @other_handle, @group_title, @group_action_type, @share_status, @share_direction, @is_expirable, @expire_state, @message_action_type, @message_source)";
            string insertSql7 = "insert into message ( guid, text, replace, service_center, handle_id, subject, country, attributedBody, version, type, \r\n"
                + " service, account, account_guid, error, date, date_read, date_delivered, is_delivered, is_finished, is_emote, is_from_me, is_empty, \r\n"
                + " is_delayed, is_auto_reply, is_prepared, is_read, is_system_message, is_sent, has_dd_results, is_service_message, is_forward, was_downgraded, \r\n"
                + " is_archive, cache_has_attachments, cache_roomnames, was_data_detected, was_deduplicated)\r\n"
                + " values( @guid, @text, @replace, @service_center, @handle_id, @subject, @country, @attributedBody, @version, @type,\r\n"
                + " @service, @account, @account_guid, @error, @date, @date_read, @date_delivered, @is_delivered, @is_finished,@is_emote, @is_from_me, @is_empty,\r\n"
                + " @is_delayed, @is_auto_reply, @is_prepared, @is_read, @is_system_message, @is_sent, @has_dd_results, @is_service_message, @is_forward, @was_downgraded, \r\n"
                + " @is_archive, @cache_has_attachments, @cache_roomnames, @was_data_detected, @was_deduplicated)";
            // An iOS 6 target uses the iOS 7 insert text, since the two message layouts match
            // here.
            string insertSql6 = insertSql7;

            //iOS 5/6/7/8
            if (minIOSVersion == "8")
            {
                sourceCmd.CommandText = selectSql8;
                targetCmd.CommandText = insertSql8;
            }
            //iOS 5/6/7
            if (minIOSVersion == "7")
            {
                sourceCmd.CommandText = selectSql7;
                targetCmd.CommandText = insertSql7;
            }
            //iOS 5/6
            if (minIOSVersion == "6")
            {
                sourceCmd.CommandText = selectSql6;
                targetCmd.CommandText = insertSql6;
            }
            // Saved before the loop, because each pass switches targetCmd to the ROWID lookup and
            // must switch back before the next insert.
            string insertCommandText = targetCmd.CommandText;
            sourceCmd.Parameters.AddWithValue("@handle_id", sourceHandleROWID);
            using (SqliteDataReader sourceSDR = sourceCmd.ExecuteReader())
            {
                while (sourceSDR.Read())
                {
                    // Restores the insert text that the guid lookup at the end of the previous
                    // pass replaced.
                    targetCmd.CommandText = insertCommandText;
                    targetCmd.Parameters.AddWithValue("@guid", sourceSDR["guid"]);
                    targetCmd.Parameters.AddWithValue("@text", sourceSDR["text"]);
                    targetCmd.Parameters.AddWithValue("@replace", sourceSDR["replace"]);
                    targetCmd.Parameters.AddWithValue("@service_center", sourceSDR["service_center"]);
                    // handle_id is rebound to the target handle's ROWID rather than copied from
                    // the source row.
                    targetCmd.Parameters.AddWithValue("@handle_id", handleROWID);
                    targetCmd.Parameters.AddWithValue("@subject", sourceSDR["subject"]);
                    targetCmd.Parameters.AddWithValue("@country", sourceSDR["country"]);
                    targetCmd.Parameters.AddWithValue("@attributedBody", sourceSDR["attributedBody"]);
                    targetCmd.Parameters.AddWithValue("@version", sourceSDR["version"]);
                    targetCmd.Parameters.AddWithValue("@type", sourceSDR["type"]);
                    targetCmd.Parameters.AddWithValue("@service", sourceSDR["service"]);
                    targetCmd.Parameters.AddWithValue("@account", sourceSDR["account"]);
                    targetCmd.Parameters.AddWithValue("@account_guid", sourceSDR["account_guid"]);
                    targetCmd.Parameters.AddWithValue("@error", sourceSDR["error"]);
                    targetCmd.Parameters.AddWithValue("@date", sourceSDR["date"]);
                    targetCmd.Parameters.AddWithValue("@date_read", sourceSDR["date_read"]);
                    targetCmd.Parameters.AddWithValue("@date_delivered", sourceSDR["date_delivered"]);
                    targetCmd.Parameters.AddWithValue("@is_delivered", sourceSDR["is_delivered"]);
                    targetCmd.Parameters.AddWithValue("@is_finished", sourceSDR["is_finished"]);
                    targetCmd.Parameters.AddWithValue("@is_emote", sourceSDR["is_emote"]);
                    targetCmd.Parameters.AddWithValue("@is_from_me", sourceSDR["is_from_me"]);
                    targetCmd.Parameters.AddWithValue("@is_empty", sourceSDR["is_empty"]);
                    targetCmd.Parameters.AddWithValue("@is_delayed", sourceSDR["is_delayed"]);
                    targetCmd.Parameters.AddWithValue("@is_auto_reply", sourceSDR["is_auto_reply"]);
                    targetCmd.Parameters.AddWithValue("@is_prepared", sourceSDR["is_prepared"]);
                    targetCmd.Parameters.AddWithValue("@is_read", sourceSDR["is_read"]);
                    targetCmd.Parameters.AddWithValue("@is_system_message", sourceSDR["is_system_message"]);
                    targetCmd.Parameters.AddWithValue("@is_sent", sourceSDR["is_sent"]);
                    targetCmd.Parameters.AddWithValue("@has_dd_results", sourceSDR["has_dd_results"]);
                    targetCmd.Parameters.AddWithValue("@is_service_message", sourceSDR["is_service_message"]);
                    targetCmd.Parameters.AddWithValue("@is_forward", sourceSDR["is_forward"]);
                    targetCmd.Parameters.AddWithValue("@was_downgraded", sourceSDR["was_downgraded"]);
                    targetCmd.Parameters.AddWithValue("@is_archive", sourceSDR["is_archive"]);
                    targetCmd.Parameters.AddWithValue("@cache_has_attachments", sourceSDR["cache_has_attachments"]);
                    targetCmd.Parameters.AddWithValue("@cache_roomnames", sourceSDR["cache_roomnames"]);
                    targetCmd.Parameters.AddWithValue("@was_data_detected", sourceSDR["was_data_detected"]);
                    targetCmd.Parameters.AddWithValue("@was_deduplicated", sourceSDR["was_deduplicated"]);
                    // The extra columns are bound only for "8", matching the longer insert text
                    // chosen above.
                    if (minIOSVersion == "8")
                    {
                        targetCmd.Parameters.AddWithValue("@is_audio_message", sourceSDR["is_audio_message"]);
                        targetCmd.Parameters.AddWithValue("@is_played", sourceSDR["is_played"]);
                        targetCmd.Parameters.AddWithValue("@date_played", sourceSDR["date_played"]);
                        targetCmd.Parameters.AddWithValue("@item_type", sourceSDR["item_type"]);
                        targetCmd.Parameters.AddWithValue("@other_handle", sourceSDR["other_handle"]);
                        targetCmd.Parameters.AddWithValue("@group_title", sourceSDR["group_title"]);
                        targetCmd.Parameters.AddWithValue("@group_action_type", sourceSDR["group_action_type"]);
                        targetCmd.Parameters.AddWithValue("@share_status", sourceSDR["share_status"]);
                        targetCmd.Parameters.AddWithValue("@share_direction", sourceSDR["share_direction"]);
                        targetCmd.Parameters.AddWithValue("@is_expirable", sourceSDR["is_expirable"]);
                        targetCmd.Parameters.AddWithValue("@expire_state", sourceSDR["expire_state"]);
                        targetCmd.Parameters.AddWithValue("@message_action_type", sourceSDR["message_action_type"]);
                        targetCmd.Parameters.AddWithValue("@message_source", sourceSDR["message_source"]);
                    }
                    targetCmd.ExecuteNonQuery();
                    //根据guid查ROWID
                    string selectRowidSql = "select ROWID from message where guid=@guid";
                    // The new row is found by guid, since the insert does not return the assigned
                    // ROWID. If several rows share the guid, ExecuteScalar returns the first one's
                    // ROWID.
                    targetCmd.CommandText = selectRowidSql;
                    targetCmd.Parameters.AddWithValue("@guid", sourceSDR["guid"]);
                    object rowIDobject = targetCmd.ExecuteScalar();
                    // Records the source ROWID against the target ROWID. Convert.ToInt32(null)
                    // gives 0 when the lookup finds nothing. Dictionary.Add throws if
                    // sourceTargetDic already holds that source ROWID from an earlier call.
                    sourceTargetDic.Add(Convert.ToInt32(sourceSDR["ROWID"]), Convert.ToInt32(rowIDobject));
                }
            }
        }
    }
    #endregion
}
