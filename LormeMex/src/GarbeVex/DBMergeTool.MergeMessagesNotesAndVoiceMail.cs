/*
 * Copies notes, SMS/iMessage rows and voicemail from a source backup's SQLite databases into a
 * target backup's databases, then copies the attachment files those messages reference into the
 * target backup folder. Notes and voicemail are inserted inside one target transaction each, which
 * is rolled back on the first failing row. SMS merging has no transaction of its own: it stops at
 * the first exception, keeps what was already inserted, and still transfers any attachment files
 * collected so far. File transfer reads Manifest.mbdb from both backups, copies missing files by
 * record key and rewrites the target manifest through a move-aside step. The remaining helpers fix
 * bookmark parent links, set the generations row, build iOS 5 attachment-info blobs and refresh
 * one database file's manifest hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;
using LormeMex.Parsers.Backup;
using System.IO;
using BriviTec.Plist;
using BriviTec;
using BriviTec.SysLog;
using VelraLixModel;
using System.Windows.Forms;
using GarbeVex;

namespace GarbeVex
{
    public partial class DBMergeTool
    {
        /// <summary>
        /// Fills the caller's list with every z_pk in the source znote table, then copies each note
        /// and its body into the target; either every note from this call is committed or none is.
        /// </summary>
        private static void MergeNoteRecords(List<int> sourceTableKeyList, SqliteConnection sourceConn, SqliteConnection targetConn, string minIosVersion)
        {
            using (SqliteCommand sourceCmd = new SqliteCommand(sourceConn))
            {
                sourceCmd.CommandText = "select z_pk from znote";
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        sourceTableKeyList.Add(reader.GetInt32(0));
                    }
                }
            }
            if (sourceTableKeyList != null)
            {
                LogMessager.WriteInfo("----Step----:Merge Note start");
                using (SqliteCommand sourceCmd = new SqliteCommand(sourceConn))
                {
                    using (SqliteCommand targetCmd = new SqliteCommand(targetConn))
                    {
                        // One transaction covers all notes, so a failure on any note discards the
                        // notes inserted before it in this call.
                        using (var transaction = targetCmd.Connection.BeginTransaction())
                        {
                            foreach (int i in sourceTableKeyList)
                            {
                                try
                                {
                                    // The value returned is the note's new key in the target, and
                                    // it is passed with the source key so the body row is read
                                    // from the source note but attached to the new target note.
                                    int z_pk = InsertZNOTERecords(i, sourceCmd, targetCmd, minIosVersion);
                                    {
                                        //note_body
                                        InsertZNOTEBODYRecords(i, z_pk, sourceCmd, targetCmd, minIosVersion);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogMessager.WriteInfo("----Error----:Merge insert note error:" + ex.StackTrace.ToString());
                                    // After rollback the method returns at once, so later keys are
                                    // not tried and nothing is committed.
                                    transaction.Rollback();
                                    return;
                                }
                            }
                            // Reached only when every key inserted without an exception.
                            transaction.Commit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends every source handle ROWID to the caller's list and merges each handle's chats,
        /// messages and attachments into the target, then copies the collected attachment files
        /// between the two backup folders.
        /// </summary>
        private static void MergeSMSRecords(List<int> sourceTableKeyList, SqliteConnection sourceConn, SqliteConnection targetConn, string minIosVersion, string sourceBackupPath, string targetBackupPath, string sourceIosVersion, string targetIosVersion)
        {
            if (sourceTableKeyList != null)
            {
                using (SqliteCommand sourceCmd = new SqliteCommand(sourceConn))
                {
                    sourceCmd.CommandText = "select ROWID from handle";
                    using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // These keys are appended after any already in the list, so a list
                            // that was not empty is processed with its earlier entries too.
                            sourceTableKeyList.Add(Convert.ToInt32(reader["ROWID"]));
                        }
                    }
                }
                LogMessager.WriteInfo("----Step----:Merge SMS start");
                List<string> transferAttachments = new List<string>();
                using (SqliteCommand sourceCmd = new SqliteCommand(sourceConn))
                {
                    using (SqliteCommand targetCmd = new SqliteCommand(targetConn))
                    {
                        #region
                        // One try surrounds the whole loop: the first exception ends the merge of
                        // all remaining handles, while rows already inserted in the target stay in
                        // place.
                        try
                        {
                            foreach (int i in sourceTableKeyList)
                            {
                                // When minIosVersion is "5", rows are converted only if the source
                                // is not iOS 5 and the target is; any other pairing under that
                                // value inserts nothing for this key.
                                if (minIosVersion == "5")
                                {
                                    if (sourceIosVersion != "5" && targetIosVersion == "5")
                                    {
                                        #region
                                        List<string> addressList = new List<string>();
                                        Dictionary<string, string> countryList = new Dictionary<string, string>();
                                        // The loop key is bound here as @chat_id, so the handles
                                        // read are the ones joined to the chat with that number.
                                        sourceCmd.CommandText = "select id,country from handle where rowid in(select handle_id from chat_handle_join where chat_id=@chat_id) ";
                                        sourceCmd.Parameters.AddWithValue("@chat_id", i);
                                        using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                                        {
                                            while (reader.Read())
                                            {
                                                addressList.Add(reader["id"].ToString());
                                                // Dictionary.Add throws on a repeated id, which
                                                // would end the whole SMS merge through the outer
                                                // catch.
                                                countryList.Add(reader["id"].ToString(), reader["country"].ToString());
                                            }
                                        }
                                        // The address list is serialized as a binary plist, and
                                        // the resulting bytes are passed to the chat insert
                                        // together with the id-to-country map.
                                        byte[] handlIDs = PListReadWrite.writeBinary(addressList);
                                        int targetcChat = InsertIOS5SMSChat(sourceCmd, targetCmd, i, countryList, handlIDs);

                                        // With the trigger dropped, the messages inserted next do
                                        // not fire the unread-count update on msg_group.
                                        targetCmd.CommandText = @"Drop trigger insert_unread_message;";
                                        targetCmd.ExecuteNonQuery();

                                        try
                                        {
                                            InsertIOS5SMS(sourceCmd, targetCmd, i, addressList, targetcChat, transferAttachments);
                                        }
                                        finally
                                        {
                                            // Run in finally so the trigger is restored in the
                                            // target even when the message insert throws; the
                                            // exception still goes on to the outer catch.
                                            targetCmd.CommandText = @"CREATE TRIGGER insert_unread_message AFTER INSERT ON message WHEN NOT read(new.flags) BEGIN UPDATE msg_group SET unread_count = (SELECT unread_count FROM msg_group WHERE ROWID = new.group_id) + 1 WHERE ROWID = new.group_id; END;";
                                            targetCmd.ExecuteNonQuery();
                                        }
                                        #endregion
                                    }
                                }
                                else
                                {
                                    int chat_messageID = -1;
                                    // Returns the handle's id in the target database, which is
                                    // then used for the chat joins and for the messages below.
                                    int handleID = InsertHandleTable(i, sourceCmd, targetCmd, minIosVersion);

                                    List<int> chatIDs = InsertChatTable(i, sourceCmd, targetCmd, minIosVersion);
                                    if (chatIDs == null || chatIDs.Count == 0)
                                    {
                                        LogMessager.WriteInfo("handle merge item is 0");
                                        // Only this handle is skipped; the remaining handles and the
                                        // attachment file transfer below still run.
                                        continue;
                                    }
                                    foreach (int j in chatIDs)
                                    {
                                        InsertChat_Handle_JoinTable(j, handleID, targetCmd);
                                    }

                                    //global ids
                                    Dictionary<int, int> msgIDs = new Dictionary<int, int>();

                                    // msgIDs is filled by this call; its values are the ids handed
                                    // to the chat-message join, and the whole map is used to find
                                    // attachments.
                                    InsertMessageTable(i, sourceCmd, targetCmd, sourceBackupPath, targetBackupPath, handleID, msgIDs, minIosVersion);

                                    if (msgIDs.Values.ToList().Count > 0)
                                    {
                                        InsertChat_Message_JoinTable(chat_messageID, msgIDs.Values.ToList(), targetCmd);
                                    }

                                    //global ids
                                    if (msgIDs.Keys.ToList() != null)
                                    {
                                        //global attachmentids
                                        Dictionary<int, int> attachmentIDs = new Dictionary<int, int>();
                                        // Returns attachment paths to copy later; attachmentIDs is
                                        // filled here and then used to build the
                                        // message-attachment join rows.
                                        List<string> transferItem = InsertAttachmentTable(sourceCmd, targetCmd, msgIDs, attachmentIDs, minIosVersion);
                                        if (transferItem != null && transferItem.Count > 0)
                                        {
                                            transferAttachments.AddRange(transferItem);
                                        }
                                        InsertMessage_attachment_JoinTable(attachmentIDs, targetCmd);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only the stack trace is logged, and execution continues to the
                            // attachment file transfer with whatever paths were gathered before
                            // the failure.
                            LogMessager.WriteInfo("insert message error in merge message:" + ex.StackTrace.ToString());
                        }
                        #endregion
                    }
                }
                // Files are copied only after all database work, so attachments from handles
                // merged before an error are still transferred.
                if (transferAttachments != null && transferAttachments.Count > 0)
                {
                    TransferAttachmentFiles(transferAttachments, sourceBackupPath, targetBackupPath);
                }
            }
        }

        /// <summary>
        /// Copies one voicemail row from source to target for each key in the caller's list; unlike
        /// the note and SMS merges, it does not read the keys itself.
        /// </summary>
        private static void MergeVoiceMailRecords(List<int> sourceTableKeyList, SqliteConnection sourceConn, SqliteConnection targetConn, string minIosVersion)
        {
            if (sourceTableKeyList != null)
            {
                LogMessager.WriteInfo("----Step----:Merge voice mail start");
                using (SqliteCommand sourceCmd = new SqliteCommand(sourceConn))
                {
                    using (SqliteCommand targetCmd = new SqliteCommand(targetConn))
                    {
                        using (var transaction = targetCmd.Connection.BeginTransaction())
                        {
                            foreach (int i in sourceTableKeyList)
                            {
                                try
                                {
                                    // A key with no matching source row makes Read return false,
                                    // and the key is skipped without an error.
                                    sourceCmd.CommandText = "SELECT ROWID, remote_uid, date, token, sender, callback_num, duration, expiration, trashed_date, flags FROM voicemail where rowid=@rowid;";
                                    sourceCmd.Parameters.AddWithValue("@rowid", i);
                                    using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                                    {
                                        if (reader.Read())
                                        {
                                            // ROWID is read but not inserted, so the target
                                            // assigns its own row id and cannot clash with
                                            // existing rows.
                                            targetCmd.CommandText = @"insert into voicemail( remote_uid, date, token, sender, callback_num, duration, expiration, trashed_date, flags )
                                        values( @remote_uid, @date, @token, @sender, @callback_num, @duration, @expiration, @trashed_date, @flags )";

                                            targetCmd.Parameters.AddWithValue("@remote_uid", reader["remote_uid"]);
                                            targetCmd.Parameters.AddWithValue("@date", reader["date"]);
                                            targetCmd.Parameters.AddWithValue("@token", reader["token"]);
                                            targetCmd.Parameters.AddWithValue("@sender", reader["sender"]);
                                            targetCmd.Parameters.AddWithValue("@callback_num", reader["callback_num"]);
                                            targetCmd.Parameters.AddWithValue("@duration", reader["duration"]);
                                            targetCmd.Parameters.AddWithValue("@expiration", reader["expiration"]);
                                            targetCmd.Parameters.AddWithValue("@trashed_date", reader["trashed_date"]);
                                            targetCmd.Parameters.AddWithValue("@flags", reader["flags"]);
                                            targetCmd.ExecuteNonQuery();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The first failing row rolls back every voicemail inserted in
                                    // this call, and the method returns without committing.
                                    LogMessager.WriteInfo("----error----:Merge voice mail error:" + ex.StackTrace.ToString());
                                    transaction.Rollback();
                                    return;
                                }
                            }
                            transaction.Commit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the backup files for the given attachment paths from the source backup folder to
        /// the target, matched through the Path of each Manifest.mbdb record and stored under the
        /// record's key, and rewrites the target manifest when any file was missing there.
        /// </summary>
        private static void TransferAttachmentFiles(List<string> attachmentFIles, string sourceBackupPath, string targetBackupPath)
        {
            List<string> transferKeys = new List<string>();
            List<MBFileRecord> sourceMbFileRecords = mbdb.ReadMBDB(Path.Combine(sourceBackupPath, "Manifest.mbdb"));
            List<MBFileRecord> targetMbFileRecords = mbdb.ReadMBDB(Path.Combine(targetBackupPath, "Manifest.mbdb"));
            if (sourceMbFileRecords != null)
            {
                List<string> sourceAttachmentPath = new List<string>();
                foreach (string attachmentFile in attachmentFIles)
                {
                    // Substring(2) drops the first two characters of each path, so a value of the
                    // form "~/X" becomes "X", which is the form compared against manifest record
                    // paths.
                    GetUniquePath(sourceAttachmentPath, attachmentFile.Substring(2));
                }
                List<string> sourceKey = new List<string>();
                foreach (MBFileRecord sourceItem in sourceMbFileRecords)
                {
                    sourceKey.Add(sourceItem.key);
                }
                foreach (string path in sourceAttachmentPath.OrderBy(p => p).ToList())
                {
                    // Every source record whose Path equals the path is handled, so a path listed
                    // more than once in the manifest is copied once per record.
                    List<MBFileRecord> mbFiles = sourceMbFileRecords.FindAll(p => path == p.Path); 
                    if (mbFiles != null)
                    {
                        foreach (MBFileRecord mbFile in mbFiles)
                        {
                            if (mbFile != null)
                            {
                                string sourceFile = Path.Combine(sourceBackupPath, mbFile.key);
                                string targetFile = Path.Combine(targetBackupPath, mbFile.key);
                                // The key and record are noted before the copy is tried, so a
                                // record is added to the target manifest even if its source file
                                // is missing or the copy fails.
                                if (!File.Exists(targetFile))
                                {
                                    if (!transferKeys.Contains(mbFile.key))
                                    {
                                        transferKeys.Add(mbFile.key);
                                    }
                                    // Keeps the same record from being added to the target
                                    // manifest twice when several attachment paths lead to it.
                                    if (!targetMbFileRecords.Contains(mbFile))
                                    {
                                        targetMbFileRecords.Add(mbFile);
                                    }
                                }
                                try
                                {
                                    // A target file that already exists is never overwritten.
                                    if (!File.Exists(targetFile))
                                    {
                                        if (File.Exists(sourceFile))
                                        {
                                            File.Copy(sourceFile, targetFile);
                                        }
                                        else
                                        {
                                            LogMessager.WriteInfo("File not found in folder:" + sourceFile);
                                        }
                                    }
                                }
                                catch (IOException iox)
                                {
                                    LogMessager.WriteInfo("copy message attachment fail:" + iox.StackTrace.ToString());
                                }
                            }
                        }
                    }
                }
                // The target manifest is rewritten only when at least one file was missing in the
                // target.
                if (transferKeys.Count > 0)
                {
                    List<MBFileRecord> addmrd = targetMbFileRecords.FindAll(p => transferKeys.Contains(p.key));
                    WriteNewBackupItemMbdbFiles(targetMbFileRecords, targetBackupPath);
                }
            }
        }

        /// <summary>
        /// For each source-to-target bookmark id pair, reads the bookmark's parent in the source
        /// and writes the matching target id as the parent in the target. The map must hold every
        /// copied bookmark, because parents are looked up through it.
        /// </summary>
        private static void UpDateBookmarkParentColumn(Dictionary<int, int> sourceTargetBookmarkIDs, SqliteCommand sourceCmd, SqliteCommand targetCmd)
        {
            if (sourceTargetBookmarkIDs != null && sourceTargetBookmarkIDs.Count != 0)
            {
                foreach (var k in sourceTargetBookmarkIDs)
                {
                    sourceCmd.CommandText = "select parent from bookmarks where id=@id";
                    sourceCmd.Parameters.AddWithValue("@id", k.Key);
                    // ExecuteScalar returns null when the source has no such bookmark, and
                    // Convert.ToInt32(null) gives 0, so a missing row is treated as having parent
                    // 0.
                    int source_parent = Convert.ToInt32(sourceCmd.ExecuteScalar());

                    targetCmd.CommandText = "update bookmarks set parent=@parent where id=@id";
                    targetCmd.Parameters.AddWithValue("@id", k.Value);
                    // Parent 0 is written unchanged; every other parent is translated through the
                    // map.
                    if (source_parent == 0)
                    {
                        targetCmd.Parameters.AddWithValue("@parent", 0);
                    }
                    else
                    {
                        // Example: with the map {5→12, 7→15}, source bookmark 7 whose parent is 5
                        // gets target row 15 updated to parent 12. A parent missing from the map
                        // throws KeyNotFoundException.
                        targetCmd.Parameters.AddWithValue("@parent", sourceTargetBookmarkIDs[source_parent]);
                    }
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sets generation in every row of the target's generations table to the largest bookmark
        /// id in the target.
        /// </summary>
        private static void UpdateGenerationTable(SqliteCommand targetCmd)
        {
            targetCmd.CommandText = "select max(id) from bookmarks";
            Object maxValue = targetCmd.ExecuteScalar();
            targetCmd.CommandText = "update generations set generation=@generation";
            // max(id) gives DBNull when bookmarks is empty, and then the update is skipped.
            // Example: if the largest id is 42, every generation becomes 42.
            if (maxValue != System.DBNull.Value)
            {
                targetCmd.Parameters.AddWithValue("@generation", Convert.ToInt32(maxValue));
                targetCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// For each message id, builds a blob from the source attachment GUIDs of that message and
        /// stores it in madrid_attachmentInfo of the target message row with the same rowid; the
        /// same number is used for the source lookup and the target update.
        /// </summary>
        private static void UpdateIOS5MessageAttachmentInfo(SqliteCommand sourceCmd, SqliteCommand targetCmd, List<int> attachmentItems)
        {
            // Fixed leading bytes, copied unchanged at the start of every blob.
            byte[] attachHeaderByte = new byte[] { 4, 11, 115, 116, 114, 101, 97, 109, 116, 121, 112, 101, 100, 129, 232, 3, 132, 1, 64, 132, 132, 132, 14,
                    78, 83, 77, 117, 116, 97, 98, 108, 101, 65, 114, 114, 97, 121, 0, 132, 132, 7, 78, 83, 65, 114, 114, 97, 121, 0, 132, 132, 8, 78, 83, 79, 98, 
                    106, 101, 99, 116, 0, 133, 132, 1, 105, 1, 146, 132, 132, 132, 15, 78, 83, 77, 117, 116, 97, 98, 108, 101, 83, 116, 114, 105, 110, 103, 1, 132
                    , 132, 8, 78, 83, 83, 116, 114, 105, 110, 103, 1, 149, 132, 1, 43 };
            byte[] attachSpac = new byte[4] { 146, 132, 151, 153 };
            byte[] attachF = new byte[1] { 143 };
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            foreach (int msgID in attachmentItems)
            {
                Dictionary<string, byte[]> attachdata = new Dictionary<string, byte[]>();
                sourceCmd.CommandText = "select guid from attachment where rowid in(select attachment_id from message_attachment_join where message_id=@message_id);";
                sourceCmd.Parameters.AddWithValue("@message_id", msgID);
                List<string> attachGUIDs = new List<string>();
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        attachGUIDs.Add(reader["guid"].ToString());
                    }
                }
                attachdata.Add("header", attachHeaderByte);
                // Example: GUIDs A and B give header, A, separator, B, then the final byte; one
                // GUID gives header, A, final byte; none gives header, final byte. A repeated GUID
                // makes Add throw.
                for (int i = 0; i < attachGUIDs.Count; i++)
                {
                    attachdata.Add(attachGUIDs[i], asciiEncoding.GetBytes(attachGUIDs[i]));
                    if (attachGUIDs.Count > 1 && i < attachGUIDs.Count - 1)
                    {
                        attachdata.Add("spac-" + attachGUIDs[i], attachSpac);
                    }
                }
                attachdata.Add("f", attachF);
                byte[] attachBytes = null;
                using (MemoryStream ms = new MemoryStream())
                {
                    // The entries' bytes are written one after another in entry order, so the
                    // stored blob is the concatenated typed-stream bytes.
                    foreach (byte[] part in attachdata.Values)
                    {
                        ms.Write(part, 0, part.Length);
                    }
                    attachBytes = ms.ToArray();
                }
                if (attachBytes != null)
                {
                    // Overwrites any existing value for that message in the target.
                    targetCmd.CommandText = "update message set madrid_attachmentInfo=@attachBytes where rowid=@rowid;";
                    targetCmd.Parameters.AddWithValue("@attachBytes", attachBytes);
                    targetCmd.Parameters.AddWithValue("@rowid", msgID);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Recomputes the content hash of one target backup file, given by its manifest key, and
        /// rewrites the target manifest with the new hash.
        /// </summary>
        private static void UpdateTargetBackupItemMBDBFile(string targetBackupPath, string dbKey)
        {
            List<MBFileRecord> tbackMbFiles = mbdb.ReadMBDB(Path.Combine(targetBackupPath, "Manifest.mbdb"));
            MBFileRecord tbackMbFile = tbackMbFiles.Find(p => p.key == dbKey);
            if (tbackMbFile != null)
            {
                // The new hash is computed from the file on disk at the backup path joined with
                // the key.
                string newdataHash = mbdb.UpdateMBDBContentFileInfo(Path.Combine(targetBackupPath, dbKey), tbackMbFile);
                tbackMbFile.DataHash = newdataHash;
            }
            // The manifest is rewritten even when no record has the key, in which case its records
            // are written unchanged.
            WriteNewBackupItemMbdbFiles(tbackMbFiles, targetBackupPath);
        }

        /// <summary>
        /// Writes the records as a new manifest under a free file name, moves the current
        /// Manifest.mbdb aside to a free copy name, then moves the new file into Manifest.mbdb.
        /// </summary>
        private static void WriteNewBackupItemMbdbFiles(List<MBFileRecord> targetMbFileRecords, string targetBackupItemFolder)
        {
            string ifmbdb = Path.Combine(targetBackupItemFolder, "Manifest.mbdb");
            int record_count = 1;
            // Example: if Manifest.mbdb and Manifest-1.mbdb both exist, the loop checks
            // Manifest.mbdb, then Manifest-1.mbdb, then stops at the free Manifest-2.mbdb.
            while (File.Exists(ifmbdb))
            {
                string fileMBDB = "Manifest-" + record_count.ToString() + ".mbdb";
                ifmbdb = Path.Combine(targetBackupItemFolder, fileMBDB);
                record_count++;
            }
            string outfile_path_mbdb = Path.Combine(targetBackupItemFolder, "Manifest.mbdb");
            mbdb.WriteMBDB(targetMbFileRecords, outfile_path_mbdb, ifmbdb);
            string outfile_path_mbdb_copy = Path.Combine(targetBackupItemFolder, "Manifest-Copy.mbdb");
            int row_count = 1;
            // Free name search for the old manifest: Manifest-Copy.mbdb first, then
            // Manifest-copy-1.mbdb, Manifest-copy-2.mbdb and so on.
            while (File.Exists(outfile_path_mbdb_copy))
            {
                string fileMBDB = "Manifest-copy-" + row_count.ToString() + ".mbdb";
                outfile_path_mbdb_copy = Path.Combine(targetBackupItemFolder, fileMBDB);
                row_count++;
            }
            try
            {
                // The old manifest must be moved aside before the second move, because File.Move
                // fails if the destination exists. If the second move fails, the error is only
                // logged and the old manifest stays under the copy name.
                File.Move(outfile_path_mbdb, outfile_path_mbdb_copy);
                File.Move(ifmbdb, outfile_path_mbdb);
            }
            catch (IOException ex)
            {
                LogMessager.WriteInfo("move MBFile.mbdb fail" + ex.StackTrace.ToString());
            }
        }
    }
}
