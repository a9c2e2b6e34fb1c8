/*
 * Copies call history, category, chat and contact tables from a source SQLite database into a
 * target one, one table at a time. Each transfer method points the shared source command at a
 * SELECT and the target command at a parameterized INSERT. It then reads the source rows with a
 * data reader and runs the insert once per row inside one transaction on the target connection,
 * which is committed after the reader is exhausted. Most methods first empty the target table with
 * ClearTable, so the copy replaces the target's rows rather than merging with them. Call history
 * is reshaped between the "call" layout and the ZCALLRECORD layout, depending on whether the
 * source and target version strings have major version 8. Column lists are chosen by comparing
 * minIosVersion with the version constants.
 */
using System;
using System.Linq;
using Mono.Data.Sqlite;
using ICSharpCode.SharpZipLib.Zip;
using FMLog = BriviTec.SysLog;

namespace GarbeVex
{
    public partial class DBCloneTool
    {
        /// <summary>
        /// Source call table to target call table
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void TransferCallTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion, string sourceIOSVersion, string targetIOSVersion)
        {
            // Copies call history, mapping between the "call" and ZCALLRECORD layouts by the major
            // versions of source and target; the ZCALLRECORD part at the end runs independently of
            // the first two branches.
            FMLog.LogMessager.WriteInfo("----Step----:Clone Transfer call table");
            // The "call" table is emptied only when minIosVersion is not MIN_IOS8_VERSION, and
            // ZCALLRECORD only when the target's major version is 8, so each table is cleared just
            // in the cases where it is later refilled.
            if (minIosVersion != MIN_IOS8_VERSION)
            {
                ClearTable(targetCmd, "call");
            }
            // Split('.')[0] takes the text before the first dot as the major version, e.g. "8.4.1"
            // gives "8" and matches, while "10.3" gives "10" and does not.
            if (targetIOSVersion.Split('.')[0].ToString() == "8")
            {
                ClearTable(targetCmd, "ZCALLRECORD");
            }
	    
            // Source keeps calls in ZCALLRECORD but the target does not: ZCALLRECORD columns are
            // mapped onto the "call" table's columns.
            if (sourceIOSVersion.Split('.')[0].ToString() == "8" && targetIOSVersion.Split('.')[0].ToString()!="8")
            {
		// The date handling below reads ZDATE by ordinal 2, so it must stay the third column of
		// this SELECT.
		string sourceCmdSelect1 = "select Z_PK,ZADDRESS,ZDATE,ZDURATION,ZCALLTYPE,ZORIGINATED,ZNAME,ZISO_COUNTRY_CODE,ZREAD,ZANSWERED from ZCALLRECORD;";
                string targetCmdInsert1 = "insert into call(ROWID, address, date, duration, flags, id, name,  network_code, read, assisted, answered) \r\n"
												  + "                                        values(@ROWID, @address, @date, @duration, @flags, @id, @name,  @network_code, @read, @assisted,  @answered )";

                // Same insert without the answered column; both variants read the same source
                // query.
                string targetCmdInsert6 = "insert into call(ROWID, address, date, duration, flags, id, name,  network_code, read, assisted) \r\n"
                                    + "                                        values(@ROWID, @address, @date, @duration, @flags, @id, @name,  @network_code, @read, @assisted)";

                // MIN_IOS7_VERSION uses the insert with answered, and MIN_IOS6_VERSION the one
                // without it.
                if (minIosVersion == MIN_IOS7_VERSION)
                {
                    sourceCmd.CommandText = sourceCmdSelect1;
                    targetCmd.CommandText = targetCmdInsert1;
                }
                if (minIosVersion == MIN_IOS6_VERSION)
                {
                    sourceCmd.CommandText = sourceCmdSelect1;
                    targetCmd.CommandText = targetCmdInsert6;
                }

                // This flag persists across rows: once reading ordinal 2 with GetValue has thrown,
                // later rows skip GetValue and go straight to the GetDouble path.
                bool isFindDatTimeIsNull = false;
                using (SqliteTransaction sqlTransaction = targetCmd.Connection.BeginTransaction())
                {
                    using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            targetCmd.Parameters.AddWithValue("@ROWID", reader["Z_PK"]);
                            targetCmd.Parameters.AddWithValue("@address", reader["ZADDRESS"]);
                            // datTime stays null when GetValue is skipped or throws, and null is
                            // not DBNull, so such rows also take the numeric branch below.
                            object datTime = null;
			    try
                            {
                               if(!isFindDatTimeIsNull)
                               {
                                     datTime = reader.GetValue(2);
                               }
			    }
			     catch (Exception) 
			    {
			        datTime=null;
				isFindDatTimeIsNull=true;
			    }

                             // A real NULL date is copied as NULL; any other value is converted to
                             // a whole number below.
                             if (!isFindDatTimeIsNull&&datTime == DBNull.Value)
                                {
                                   targetCmd.Parameters.AddWithValue("@date", DBNull.Value);
                                }
                                else
                                {
				   // Convert.ToInt64 rounds the double to the nearest integer, ties to even, e.g.
				   // 412345678.6 becomes 412345679; if GetDouble throws, the date is written as
				   // -1.
				   Int64 time =-1;
				try
				{
				time=Convert.ToInt64( reader.GetDouble(2) );
				}
				catch
				{
				time=-1;
				}
                      targetCmd.Parameters.AddWithValue("@date",time);
                    }
			    
                                // ZORIGINATED is written into the flags column.
                                targetCmd.Parameters.AddWithValue("@duration", reader["ZDURATION"]);
                                targetCmd.Parameters.AddWithValue("@flags", reader["ZORIGINATED"]);
                                // id, network_code and assisted have no counterpart in the
                                // ZCALLRECORD query, so fixed values -1, "00" and 0 are written
                                // for every row.
                                targetCmd.Parameters.AddWithValue("@id", -1);
                                targetCmd.Parameters.AddWithValue("@name", reader["ZNAME"]);
                                targetCmd.Parameters.AddWithValue("@network_code", "00");
                                targetCmd.Parameters.AddWithValue("@read", reader["ZREAD"]);
                                targetCmd.Parameters.AddWithValue("@assisted", 0);

                                // @answered is bound only for MIN_IOS7_VERSION, because only
                                // targetCmdInsert1 contains that placeholder.
                                if (minIosVersion == MIN_IOS7_VERSION)
                                {
                                    targetCmd.Parameters.AddWithValue("@answered", reader["ZANSWERED"]);
                                }
                                // Rows whose ZADDRESS is NULL are read and bound but never
                                // inserted.
                                if (reader["ZADDRESS"] != DBNull.Value)
                                {
                                    targetCmd.ExecuteNonQuery();
                                }
                        }
                    }
                    // One commit covers every inserted row; an exception before this point leaves
                    // the transaction uncommitted when the using block disposes it.
                    sqlTransaction.Commit();
                }
                // Runs on the target only after the rows are committed, and is skipped when
                // minIosVersion is MIN_IOS8_VERSION.
                if (minIosVersion != MIN_IOS8_VERSION)
                {
                    UpdateCallHistoryContact(targetCmd);
                }

            }
            else if (sourceIOSVersion.Split('.')[0].ToString() != "8" && targetIOSVersion.Split('.')[0].ToString()!="8")
            {
            // Neither side has major version 8: the "call" table is copied column for column,
            // including ROWID.
            string sourceCmdSelect1 = "select ROWID, address, date, duration, flags, id, name, country_code, network_code, read, assisted, face_time_data, originalAddress, answered FROM call";
            string targetCmdInsert1 = "insert into call(ROWID, address, date, duration, flags, id, name,country_code, network_code, read, assisted, face_time_data,originalAddress,answered) \r\n"
                                    + "                                        values(@ROWID, @address, @date, @duration, @flags, @id, @name, @country_code, @network_code, @read, @assisted, @face_time_data,@originalAddress,@answered)";

            // The MIN_IOS6_VERSION SELECT still reads originalAddress, but its insert has no
            // originalAddress or answered columns.
            string sourceCmdSelect6 = "SELECT ROWID, address, date, duration, flags, id, name, country_code, network_code, read, assisted, face_time_data, originalAddress FROM call;";
            string targetCmdInsert6 = "insert into call(ROWID, address, date, duration, flags, id, name,country_code, network_code, read, assisted, face_time_data) \r\n"
                                    + "                                        values(@ROWID, @address, @date, @duration, @flags, @id, @name, @country_code, @network_code, @read, @assisted, @face_time_data)";

            if (minIosVersion == MIN_IOS7_VERSION)
            {
                sourceCmd.CommandText = sourceCmdSelect1;
                targetCmd.CommandText = targetCmdInsert1;
            }
            if (minIosVersion == MIN_IOS6_VERSION)
            {
                sourceCmd.CommandText = sourceCmdSelect6;
                targetCmd.CommandText = targetCmdInsert6;
            }

            using (SqliteTransaction sqlTransaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@ROWID", reader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@address", reader["address"]);
                        // A NULL date is passed through unchanged; any other value is read as a
                        // double and kept unrounded, unlike the ZCALLRECORD path above.
                        targetCmd.Parameters.AddWithValue("@date", DBNull.Value == reader.GetValue(2) ? reader.GetValue(2) : reader.GetDouble(2));
                        targetCmd.Parameters.AddWithValue("@duration", reader["duration"]);
                        targetCmd.Parameters.AddWithValue("@flags", reader["flags"]);
                        targetCmd.Parameters.AddWithValue("@id", reader["id"]);
                        targetCmd.Parameters.AddWithValue("@name", reader["name"]);
                        targetCmd.Parameters.AddWithValue("@country_code", reader["country_code"]);
                        targetCmd.Parameters.AddWithValue("@network_code", reader["network_code"]);
                        targetCmd.Parameters.AddWithValue("@read", reader["read"]);
                        targetCmd.Parameters.AddWithValue("@assisted", reader["assisted"]);
                        targetCmd.Parameters.AddWithValue("@face_time_data", reader["face_time_data"]);

                        // originalAddress and answered are bound only for MIN_IOS7_VERSION,
                        // matching the placeholders in targetCmdInsert1.
                        if (minIosVersion == MIN_IOS7_VERSION)
                        {
                            targetCmd.Parameters.AddWithValue("@originalAddress", reader["originalAddress"]);
                            targetCmd.Parameters.AddWithValue("@answered", reader["answered"]);
                        }
                        // A failing insert is ignored, so that row is dropped while the loop
                        // continues and the transaction is still committed.
                        try
                        {
                            targetCmd.ExecuteNonQuery();
                        }
                        catch(Exception) { }
                    }
                }
                sqlTransaction.Commit();
            }
	  }
	    
	    // The target uses ZCALLRECORD: it is filled from the source's "call" table, or from the
	    // source's own ZCALLRECORD when the source is also major version 8.
	    if (targetIOSVersion.Split('.')[0].ToString() == "8") {
                string sourceCmdSelect6 = "SELECT ROWID, address, date, duration, flags, id, name, country_code, network_code, read, assisted, face_time_data, originalAddress FROM call;";

                // Only six call fields are carried into ZCALLRECORD; neither query reads Z_PK, so
                // the target's primary keys are not copied.
                string sourceCmdSelect8 = "select ZADDRESS,ZDATE,ZDURATION,ZORIGINATED,ZNAME,ZREAD from ZCALLRECORD";
                string targetCmdInsert = "insert into ZCALLRECORD(ZADDRESS,ZDATE,ZDURATION,ZORIGINATED,ZNAME,ZREAD)\r\n"
                        + "                                             values(@ZADDRESS,@ZDATE,@ZDURATION,@ZORIGINATED,@ZNAME,@ZREAD)";
                if (sourceIOSVersion.Split('.')[0].ToString() != "8")
                {

                    sourceCmd.CommandText = sourceCmdSelect6;
                    targetCmd.CommandText = targetCmdInsert;
                    using (SqliteTransaction sqlTransaction = targetCmd.Connection.BeginTransaction())
                    {
                        using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                targetCmd.Parameters.AddWithValue("@ZADDRESS", reader["address"]);
				// dateTime stays 0 when GetDouble throws, e.g. on a NULL date; values of 0 or
				// below are then written as NULL, while a positive value such as 3.9e8 is written
				// as is.
				double dateTime=0;
				try
				{
				// Ordinal 2 is the date column of sourceCmdSelect6.
				dateTime = reader.GetDouble(2);
				}
				catch{
				}
			        if (dateTime>0)
                                {
				    targetCmd.Parameters.AddWithValue("@ZDATE", dateTime);
				}
				else
				{
				    targetCmd.Parameters.AddWithValue("@ZDATE", DBNull.Value);
				}
                                targetCmd.Parameters.AddWithValue("@ZDURATION", reader["duration"]);
                                // The "call" table's flags value is written into ZORIGINATED.
                                targetCmd.Parameters.AddWithValue("@ZORIGINATED", reader["flags"]);
                                targetCmd.Parameters.AddWithValue("@ZNAME", reader["name"]);
                                targetCmd.Parameters.AddWithValue("@ZREAD", reader["read"]);
                                // There is no try here, so a failing insert ends the method and
                                // the uncommitted transaction is discarded when its using block
                                // disposes it.
                                targetCmd.ExecuteNonQuery();
                            }
                        }
                        sqlTransaction.Commit();
                    }
                } else {
                    // Both sides have major version 8: ZCALLRECORD is copied into ZCALLRECORD.
                    sourceCmd.CommandText = sourceCmdSelect8;
                    targetCmd.CommandText = targetCmdInsert;
                    using (SqliteTransaction sqlTransaction = targetCmd.Connection.BeginTransaction())
                    {
                        using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                targetCmd.Parameters.AddWithValue("@ZADDRESS", reader["ZADDRESS"]);
				double dateTime=0;
				try
				{
				// Ordinal 1 is ZDATE in sourceCmdSelect8, unlike ordinal 2 in the branch above.
				dateTime = reader.GetDouble(1);
				}
				catch{
				}
			        // Same rule as above: a date of zero or below, or one that could not be read,
			        // becomes NULL.
			        if (dateTime>0)
                                {
				    targetCmd.Parameters.AddWithValue("@ZDATE", dateTime);
				}
				else
				{
				    targetCmd.Parameters.AddWithValue("@ZDATE", DBNull.Value);
				}
                                targetCmd.Parameters.AddWithValue("@ZDURATION", reader["ZDURATION"]);
                                targetCmd.Parameters.AddWithValue("@ZORIGINATED", reader["ZORIGINATED"]);
                                targetCmd.Parameters.AddWithValue("@ZNAME", reader["ZNAME"]);
                                targetCmd.Parameters.AddWithValue("@ZREAD", reader["ZREAD"]);
                                targetCmd.ExecuteNonQuery();
                            }
                        }
                        sqlTransaction.Commit();
                    }
                }
            }

        }

        /// <summary>
        /// Transfer Category link table
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void TransferCategoryLinkTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            // Replaces the target's CategoryLink rows with the source's, keeping ROWIDs so
            // owner_id and category_id values line up with the copied rows.
            FMLog.LogMessager.WriteInfo("----Step----:Clone Transfer CategoryLink table");
            ClearTable(targetCmd, "CategoryLink");

            // Any failing insert throws out of the method before the commit.
            sourceCmd.CommandText = "SELECT ROWID, owner_id, category_id FROM CategoryLink;";
            targetCmd.CommandText = "insert into CategoryLink(ROWID, owner_id, category_id) values(@ROWID, @owner_id, @category_id )";
            using (SqliteTransaction sqlTransaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@ROWID", reader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@owner_id", reader["owner_id"]);
                        targetCmd.Parameters.AddWithValue("@category_id", reader["category_id"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                sqlTransaction.Commit();
            }
        }

        /// <summary>
        /// Transfer Category table
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void TransferCategoryTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            // Replaces the target's Category rows with the source's, with the same ROWIDs.
            FMLog.LogMessager.WriteInfo("----Step----:Clone Transfer Category table");
            ClearTable(targetCmd, "Category");

            // The same four columns are used whatever minIosVersion is; the parameter is not read
            // in this method.
            sourceCmd.CommandText = "SELECT ROWID, name, entity_type, hidden FROM Category;";
            targetCmd.CommandText = "insert into Category(ROWID, name, entity_type, hidden) values(@ROWID, @name, @entity_type, @hidden )";
            using (SqliteTransaction sqlTransaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@ROWID", reader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@name", reader["name"]);
                        targetCmd.Parameters.AddWithValue("@entity_type", reader["entity_type"]);
                        targetCmd.Parameters.AddWithValue("@hidden", reader["hidden"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                sqlTransaction.Commit();
            }
        }

        /// <summary>
        /// Transfer Chat_handle_joinTable
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void TransferChat_handle_joinTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            // Replaces the target's chat_handle_join rows with the source's pairs.
            FMLog.LogMessager.WriteInfo("-----Step-----:Clone Message DB chat_handle_join table");
            ClearTable(targetCmd, "chat_handle_join");

            sourceCmd.CommandText = "SELECT chat_id, handle_id FROM chat_handle_join;";
            targetCmd.CommandText = "insert into chat_handle_join(chat_id, handle_id) values(@chat_id, @handle_id)";
            using (SqliteTransaction sqlTransaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@chat_id", reader["chat_id"]);
                        targetCmd.Parameters.AddWithValue("@handle_id", reader["handle_id"]);
                        // A pair that fails to insert with a SqliteException is logged with its
                        // stack trace and skipped, and the remaining pairs are still committed;
                        // other exception types propagate.
                        try
                        {
                            targetCmd.ExecuteNonQuery();
                        }
                        catch (SqliteException ex)
                        {
                            FMLog.LogMessager.WriteInfo("insert to chat_handle_join table fail:" + ex.StackTrace.ToString());
                        }

                    }
                }
                sqlTransaction.Commit();
            }
        }

        /// <summary>
        /// Transfer chat_messgage_join table
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void TransferChat_message_joinTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            // Replaces the target's chat_message_join rows with the source's pairs.
            FMLog.LogMessager.WriteInfo("-----Step-----:Clone Message DB Chat_message_join table");
            ClearTable(targetCmd, "chat_message_join");

            sourceCmd.CommandText = "SELECT chat_id, message_id FROM chat_message_join;";
            targetCmd.CommandText = "insert into chat_message_join(chat_id, message_id ) values(@chat_id, @message_id)";
            using (SqliteTransaction sqlTransaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@chat_id", reader["chat_id"]);
                        targetCmd.Parameters.AddWithValue("@message_id", reader["message_id"]);
                        // As with chat_handle_join, a SqliteException on one pair is logged and
                        // skipped, so the rest of the pairs still commit.
                        try
                        {
                            targetCmd.ExecuteNonQuery();
                        }
                        catch (SqliteException ex)
                        {
                            FMLog.LogMessager.WriteInfo("insert to chat_message_join table fail:" + ex.StackTrace.ToString());
                        }
                    }
                }
                sqlTransaction.Commit();
            }
        }

        /// <summary>
        /// Transfer chat table
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void TransferChatTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            FMLog.LogMessager.WriteInfo("-----Step-----:Clone Message DB handle table");

            // The "1" query pair includes display_name and serves MIN_IOS7_VERSION and
            // MIN_IOS8_VERSION; the "6" pair omits it for MIN_IOS6_VERSION.
            string selectTableSql1 = "SELECT ROWID, guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle, display_name FROM chat;";
            string selectTableSql6 = "SELECT ROWID, guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle FROM chat;";
            string insertTableSql1 = "insert into chat(ROWID, guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle, display_name) \r\n"
                                                    + "                                                    values(@ROWID, @guid, @style, @state, @account_id, @properties, @chat_identifier, @service_name, @room_name, @account_login, @is_archived, @last_addressed_handle, @display_name)";
            string insertTableSql6 = "insert into chat(ROWID, guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle) \r\n"
                                                    + "                                                    values(@ROWID, @guid, @style, @state, @account_id, @properties, @chat_identifier, @service_name, @room_name, @account_login, @is_archived, @last_addressed_handle)";
            // The table is emptied and its autoincrement value is reset to 0 before the copy; each
            // row's ROWID is then set explicitly from the source.
            ClearTable(targetCmd, "chat");
            ResetAutoIncrementValue(targetCmd, "chat", 0);
            if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
            {
                sourceCmd.CommandText = selectTableSql1;
                targetCmd.CommandText = insertTableSql1;
            }
            if (minIosVersion == MIN_IOS6_VERSION)
            {
                sourceCmd.CommandText = selectTableSql6;
                targetCmd.CommandText = insertTableSql6;
            }
            using (SqliteTransaction sqlTransaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@ROWID", reader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@guid", reader["guid"]);
                        targetCmd.Parameters.AddWithValue("@style", reader["style"]);
                        targetCmd.Parameters.AddWithValue("@state", reader["state"]);
                        targetCmd.Parameters.AddWithValue("@account_id", reader["account_id"]);
                        targetCmd.Parameters.AddWithValue("@properties", reader["properties"]);
                        targetCmd.Parameters.AddWithValue("@chat_identifier", reader["chat_identifier"]);
                        targetCmd.Parameters.AddWithValue("@service_name", reader["service_name"]);
                        targetCmd.Parameters.AddWithValue("@room_name", reader["room_name"]);
                        targetCmd.Parameters.AddWithValue("@account_login", reader["account_login"]);
                        targetCmd.Parameters.AddWithValue("@is_archived", reader["is_archived"]);
                        targetCmd.Parameters.AddWithValue("@last_addressed_handle", reader["last_addressed_handle"]);
                        // @display_name is bound only when insertTableSql1 was chosen, since only
                        // that statement has the placeholder.
                        if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
                        {
                            targetCmd.Parameters.AddWithValue("@display_name", reader["display_name"]);
                        }

                        // A SqliteException on one chat row is logged and that row skipped; the
                        // other rows are still committed.
                        try
                        {
                            targetCmd.ExecuteNonQuery();
                        }
                        catch (SqliteException ex)
                        {
                            FMLog.LogMessager.WriteInfo("insert to chat table fail:" + ex.StackTrace.ToString());
                        }
                    }
                }
                sqlTransaction.Commit();
            }
        }

        #region Contect

        /// <summary>
        /// Transfer the tables in the contact database
        /// </summary>
        /// <param name="sourceConn"></param>
        /// <param name="targetConn"></param>
        private void TransferContactDbTables(SqliteConnection sourceConn, SqliteConnection targetConn, string minIosVersion, ref int success, ref int failed)
        {
            // Runs every contact-database table transfer in a fixed order on one pair of commands,
            // both disposed when it returns.
            FMLog.LogMessager.WriteInfo("----Step----:Clone Transfer Contact DB");
            using (SqliteCommand sourceCmd = new SqliteCommand(sourceConn))
            {
                // All calls below reuse these two commands and reassign their CommandText, so each
                // transfer must finish before the next starts.
                using (SqliteCommand targetCmd = new SqliteCommand(targetConn))
                {
                    TransferABAcountTable(sourceCmd, targetCmd, minIosVersion);
                    TransferABGroupTable(sourceCmd, targetCmd, minIosVersion);
                    transferABGroupChanges(sourceCmd, targetCmd, minIosVersion);
                    TransferABGroupMembers(sourceCmd, targetCmd, minIosVersion);
                    TransferABMutiValueTable(sourceCmd, targetCmd, minIosVersion);
                    TransferABMutiValueEntryTable(sourceCmd, targetCmd, minIosVersion);
                    TransferABMutiValueEntryKey(sourceCmd, targetCmd, minIosVersion);
                    TransferabMutiValueLabelTable(sourceCmd, targetCmd, minIosVersion);
                    // Only the person-table transfer receives the success and failed counters, by
                    // reference, so the caller sees the counts it produced.
                    TransferABPersonTable(sourceCmd, targetCmd, minIosVersion, ref success, ref failed);
                    TransferABPersonBasicChangesTable(sourceCmd, targetCmd, minIosVersion);
                    TransferABPersonChangesTable(sourceCmd, targetCmd, minIosVersion);
                    TransferABPersonFullTextSearch_ContentTable(sourceCmd, targetCmd, minIosVersion);
                    TransferABPersonFullTextSearch_docsizeTable(sourceCmd, targetCmd, minIosVersion);
                    TransferABPersonFullTextSearch_segdirTable(sourceCmd, targetCmd, minIosVersion);
                    TransferABPersonFullTextSearch_segmentsTable(sourceCmd, targetCmd, minIosVersion);
                    TransferABPersonFullTextSearch_statTable(sourceCmd, targetCmd, minIosVersion);
                    TransferABPersonLinkTable(sourceCmd, targetCmd, minIosVersion);
                    TransferABPersonMutivalueDeletesTable(sourceCmd, targetCmd, minIosVersion);
                    TransferABPersonSearchKeyTable(sourceCmd, targetCmd, minIosVersion);
                    TransferABPhoneLastFour(sourceCmd, targetCmd, minIosVersion);
                    TransferABRecentTable(sourceCmd, targetCmd, minIosVersion);
                    TransferABStoreTable(sourceCmd, targetCmd, minIosVersion);
                    // Copying sqlite_sequence last means the source's autoincrement counters
                    // replace any that SQLite updated while the earlier inserts ran.
                    TransferContactSqlite_sequenceTable(sourceCmd, targetCmd, minIosVersion);
                }
            }
        }

        /// <summary>
        /// Transfer hader tables
        /// </summary>
        /// <param name="sourceConn"></param>
        /// <param name="targetConn"></param>
        private void TransferContactHeaderTables(SqliteConnection sourceConn, SqliteConnection targetConn, string minIosVersion)
        {
            // Copies only the full-size and thumbnail image tables, on their own pair of commands;
            // TransferContactDbTables does not call it.
            using (SqliteCommand sourceCmd = new SqliteCommand(sourceConn))
            {
                using (SqliteCommand targetCmd = new SqliteCommand(targetConn))
                {
                    //Transfer ABFullSizeImageTable
                    TransferABFullSizeImage(sourceCmd, targetCmd, minIosVersion);
                    //Transfer ABThumbnailImageTable
                    TransferABThumbnailImage(sourceCmd, targetCmd, minIosVersion);
                }
            }
        }
        /// <summary>
        /// Transfer ContactSqlite_sequenceTable
        /// </summary>
        /// <param name="sourceCmd"></param>
        /// <param name="targetCmd"></param>
        private void TransferContactSqlite_sequenceTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            FMLog.LogMessager.WriteInfo("----Step----:Clone Contact sqlite_sequence table");
            // SQLite allows rows in sqlite_sequence to be deleted and inserted directly; clearing
            // and refilling it makes the target's counters equal the source's.
            ClearTable(targetCmd, "sqlite_sequence");

            // Each row pairs a table name with its highest autoincrement value, and is copied
            // unchanged.
            sourceCmd.CommandText = "SELECT name, seq FROM sqlite_sequence;";
            targetCmd.CommandText = "insert into sqlite_sequence(name, seq) values(@name, @seq )";
            using (SqliteTransaction sqlTransaction = targetCmd.Connection.BeginTransaction())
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
                sqlTransaction.Commit();
            }
        }
        #endregion

    }
}
