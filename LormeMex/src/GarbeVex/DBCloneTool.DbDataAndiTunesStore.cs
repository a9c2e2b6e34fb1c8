/*
 * Copies the contents of one iOS backup's SQLite databases into the matching databases of another
 * backup, row by row. TransferDbData maps a BackupDataBaseEnum value to a database file in each
 * backup folder. It opens both files with Mono.Data.Sqlite, hands the open connections to a
 * per-database transfer method, and then refreshes the target backup's MBDB entry for that file.
 * The per-table methods below share one pattern: empty the target table, point a shared source
 * command at a SELECT and a shared target command at a parameterised INSERT, then stream every
 * source row into the target inside a transaction on the target connection. Camera roll data takes
 * a separate path that opens no database here.
 */
#region Using Directives
using Mono.Data.Sqlite;
using System;
using System.Data;
using System.IO;
using System.Security.Permissions;
using ICSharpCode.SharpZipLib.Zip;
using System.Windows.Forms;
#endregion
namespace GarbeVex
{
    /// <summary>
    /// 通过修改数据库方式传输数据
    /// </summary>
    public partial class DBCloneTool
    {
        #region Method Declarations
        #region Transfer methods
        /// <summary>
        /// 迁移DB数据
        /// </summary>
        private bool TransferDbData(string sourceBackupPath, string targetBackupPath, string sourceIOSVersion, string targetIOSVersion, BackupDataBaseEnum backupDb)
        {
            // Returns false only when one of the caught transfer steps throws. Exceptions from
            // parsing the version strings or from opening the main pair of connections are not
            // caught in this method and reach the caller.
            string sourceDBPath, targetDBPath, sourceConnStr, targetConnStr, domainName;
            bool transferSuccess = true;

            BriviTec.SysLog.LogMessager.WriteInfo("-----Step-----:Clone migrate DB" + backupDb.ToString ());
            string minIosVersion = "";
            sourceDBPath = "";
            targetDBPath = "";
            domainName = "";
            int sourceVer, targetVer;
            // Only the part before the first dot is used, so "7.1.2" gives 7. A string whose first
            // part is not an integer makes Convert.ToInt32 throw before any database is touched.
            sourceVer = Convert.ToInt32(sourceIOSVersion.Split('.')[0].ToString ());
            targetVer = Convert.ToInt32(targetIOSVersion.Split('.')[0].ToString());
            // minIosVersion is the smaller major version as text; for example, source "7.1" and
            // target "8.0.2" give "7". When both majors match, the target's is taken, which is the
            // same value. The table transfer methods receive this string rather than either full
            // version.
            minIosVersion =(sourceVer<targetVer)? sourceIOSVersion.Split('.')[0].ToString() : targetIOSVersion.Split('.')[0].ToString();
            BriviTec.SysLog.LogMessager.WriteInfo("MinIosVersion:" + minIosVersion);
            // Each case points both paths at the same file name in the two backup folders. Enum
            // values without a case here, such as CameraRoll, leave both paths and domainName
            // empty.
            switch (backupDb)
            {
                case BackupDataBaseEnum.Message:
                    sourceDBPath = Path.Combine(sourceBackupPath, MESSAGE_DB_NAME);
                    targetDBPath = Path.Combine(targetBackupPath, MESSAGE_DB_NAME);
                    domainName = MESSAGE_DB_NAME;
                    break;
                case BackupDataBaseEnum.Contact:
                    sourceDBPath = Path.Combine(sourceBackupPath, CONTACT_DB_NAME);
                    targetDBPath = Path.Combine(targetBackupPath, CONTACT_DB_NAME);
                    domainName = CONTACT_DB_NAME;
                    break;
                case BackupDataBaseEnum.Note:
                    sourceDBPath = Path.Combine(sourceBackupPath, NOTE_DB_NAME);
                    targetDBPath = Path.Combine(targetBackupPath, NOTE_DB_NAME);
                    domainName = NOTE_DB_NAME;
                    break;
                case BackupDataBaseEnum.CallHistory:
                    // Call history uses a file name chosen per side. Only a major version exactly
                    // equal to "8" picks NEW_CALLHISTORY_DB_NAME, and every other major, for
                    // example "7" or "9", picks OLD_CALLHISTORY_DB_NAME, so source and target can
                    // end up with different file names.
                    if (sourceIOSVersion.Split('.')[0].ToString() == "8")
                    {
                        sourceDBPath = Path.Combine(sourceBackupPath, NEW_CALLHISTORY_DB_NAME);
                        domainName = NEW_CALLHISTORY_DB_NAME;
                    }
                    else
                    {
                        sourceDBPath = Path.Combine(sourceBackupPath, OLD_CALLHISTORY_DB_NAME);
                        domainName = OLD_CALLHISTORY_DB_NAME;
                    }

                    // domainName is assigned again here, so the name that reaches the final MBDB
                    // update is the target side's file. For example, source 7 and target 8 yield
                    // the new call history name.
                    if (targetIOSVersion.Split('.')[0].ToString() == "8")
                    {
                        targetDBPath = Path.Combine(targetBackupPath, NEW_CALLHISTORY_DB_NAME);
                        domainName = NEW_CALLHISTORY_DB_NAME;
                    }
                    else
                    {
                        targetDBPath = Path.Combine(targetBackupPath, OLD_CALLHISTORY_DB_NAME);
                        domainName = OLD_CALLHISTORY_DB_NAME;
                    }
                    break;
                case BackupDataBaseEnum.Calendar:
                    sourceDBPath = Path.Combine(sourceBackupPath, CALENDAR_DB_NAME);
                    targetDBPath = Path.Combine(targetBackupPath, CALENDAR_DB_NAME);
                    domainName = CALENDAR_DB_NAME;
                    break;
                case BackupDataBaseEnum.VoiceMail:
                    sourceDBPath = Path.Combine(sourceBackupPath, VOICEMAIL_DB_NAME);
                    targetDBPath = Path.Combine(targetBackupPath, VOICEMAIL_DB_NAME);
                    domainName = VOICEMAIL_DB_NAME;
                    break;
                case BackupDataBaseEnum.Bookmark:
                    sourceDBPath = Path.Combine(sourceBackupPath, BOOKMARK_DB_NAME);
                    targetDBPath = Path.Combine(targetBackupPath, BOOKMARK_DB_NAME);
                    domainName = BOOKMARK_DB_NAME;
                    break;
                case BackupDataBaseEnum.KVS:
                    sourceDBPath = Path.Combine(sourceBackupPath, KVS_DB_NAME);
                    targetDBPath = Path.Combine(targetBackupPath, KVS_DB_NAME);
                    domainName = KVS_DB_NAME;
                    break;
                case BackupDataBaseEnum.Itunesstore2:
                    sourceDBPath = Path.Combine(sourceBackupPath, ITUNESSTORE2_DB_NAME);
                    targetDBPath = Path.Combine(targetBackupPath, ITUNESSTORE2_DB_NAME);
                    domainName = ITUNESSTORE2_DB_NAME;
                    break;
                case BackupDataBaseEnum.Accounts3:
                    sourceDBPath = Path.Combine(sourceBackupPath, ACCOUNTS3_DB_NAME);
                    targetDBPath = Path.Combine(targetBackupPath, ACCOUNTS3_DB_NAME);
                    domainName = ACCOUNTS3_DB_NAME;
                    break;
            }
            sourceConnStr = "";
            targetConnStr = "";

            // CameraRoll gets no database file from the switch above, so it skips the SQLite copy
            // and is handled further down.
            if (backupDb != BackupDataBaseEnum.CameraRoll)
            {
                // Version=3 selects the SQLite 3 format in the Mono.Data.Sqlite connection string;
                // the path is concatenated in as it stands.
                sourceConnStr = "Data Source=" + sourceDBPath + ";Version=3;";
                targetConnStr = "Data Source=" + targetDBPath + ";Version=3;";
                BriviTec.SysLog.LogMessager.WriteInfo("source connstr:" + sourceConnStr);
                BriviTec.SysLog.LogMessager.WriteInfo("target connstr:" + targetConnStr);
                // The source connection is opened first and disposed last; the target connection
                // lives entirely inside it.
                using (SqliteConnection sourceConn = new SqliteConnection(sourceConnStr))
                {
                    // Both connections stay open for the whole switch below. An exception from
                    // either Open call is outside the per-case try blocks.
                    sourceConn.Open();
                    using (SqliteConnection targetConn = new SqliteConnection(targetConnStr))
                    {
                        targetConn.Open();
                        // The flags are passed by reference only to the message, contact and note
                        // transfers, and their values are not read again in this method.
                        int sourceVersionFlag = 0, targetVersionFlag = 0;

                        switch (backupDb)
                        {
                            case BackupDataBaseEnum.Message:
                                // Each case has its own try block, so a failure is logged and
                                // recorded in transferSuccess instead of leaving the method. The
                                // using blocks still dispose both connections afterwards.
                                try
                                {
                                    TransferMessageDbTables(sourceConn, targetConn, minIosVersion,  sourceBackupPath,   targetBackupPath , ref sourceVersionFlag, ref targetVersionFlag);
                                }
                                catch (Exception ex)
                                {
                                    transferSuccess = false;
                                    // Only the stack trace is written to the log, not the
                                    // exception message or type.
                                    BriviTec.SysLog.LogMessager.WriteInfo("-----Error-----:Clone transfer Message DB ex:" + ex.StackTrace.ToString());
                                }
                                break;
                            case BackupDataBaseEnum.Contact:
                                try
                                {
                                    TransferContactDbTables(sourceConn, targetConn, minIosVersion, ref sourceVersionFlag, ref targetVersionFlag);
                                }
                                catch (Exception ex)
                                {
                                    transferSuccess = false;
                                    BriviTec.SysLog.LogMessager.WriteInfo("-----Error-----:Clone transfer Contact DB ex:" + ex.StackTrace.ToString());
                                }
                                break;
                            case BackupDataBaseEnum.Note:
                                try
                                {
                                    TransferNoteDbTables(sourceConn, targetConn, minIosVersion, ref sourceVersionFlag, ref targetVersionFlag);
                                }
                                catch (Exception ex)
                                {
                                    transferSuccess = false;
                                    BriviTec.SysLog.LogMessager.WriteInfo("-----Error-----:Clone transfer Note DB ex:" + ex.StackTrace.ToString());
                                }
                                break;
                            case BackupDataBaseEnum.CallHistory:
                                try
                                {
                                    // Call history is the only transfer that also receives both
                                    // full version strings, since its source and target files can
                                    // differ in name and layout by version.
                                    TransferCallHistoryTables(sourceConn, targetConn, minIosVersion, sourceIOSVersion, targetIOSVersion);
                                }
                                catch (Exception ex)
                                {
                                    transferSuccess = false;
                                    BriviTec.SysLog.LogMessager.WriteInfo("-----Error-----:Clone transfer CallHistory DB ex:" + ex.StackTrace.ToString());
                                }
                                break;
                            case BackupDataBaseEnum.Calendar:
                                try
                                {
                                    TransferCalendarTables(sourceConn, targetConn, minIosVersion);
                                }
                                catch (Exception ex)
                                {
                                    transferSuccess = false;
                                    BriviTec.SysLog.LogMessager.WriteInfo("-----Error-----:Clone transfer Calendar DB ex:" + ex.StackTrace.ToString());
                                }
                                break;
                            case BackupDataBaseEnum.VoiceMail:
                                try
                                {
                                    TransferVoiceMailTables(sourceConn, targetConn, minIosVersion);
                                }
                                catch (Exception ex)
                                {
                                    transferSuccess = false;
                                    BriviTec.SysLog.LogMessager.WriteInfo("-----Error-----:Clone transfer VoiceMail DB ex:" + ex.StackTrace.ToString());
                                }
                                break;
                            case BackupDataBaseEnum.Bookmark:
                                try
                                {
                                    TransferBookmarkDbTables(sourceConn, targetConn, minIosVersion);
                                }
                                catch (Exception ex)
                                {
                                    transferSuccess = false;
                                    BriviTec.SysLog.LogMessager.WriteInfo("-----Error-----:Clone transfer Bookmark DB ex:" + ex.StackTrace.ToString());
                                }
                                break;
                            case BackupDataBaseEnum.KVS:
                                try
                                {
                                    TransferKVSTables(sourceConn, targetConn, minIosVersion);
                                }
                                catch (Exception ex)
                                {
                                    transferSuccess = false;
                                    BriviTec.SysLog.LogMessager.WriteInfo("-----Error-----:Clone transfer KVS DB ex:" + ex.StackTrace.ToString());
                                }
                                break;
                            case BackupDataBaseEnum.Itunesstore2:
                                try
                                {
                                    TransferiTunesstored2Tables(sourceConn, targetConn, minIosVersion);
                                }
                                catch (Exception ex)
                                {
                                    transferSuccess = false;
                                    BriviTec.SysLog.LogMessager.WriteInfo("-----Error-----:Clone transfer Itunesstore2 DB ex:" + ex.StackTrace.ToString());
                                }
                                break;
                            case BackupDataBaseEnum.Accounts3:
                                try
                                {
                                    TransferAccount3Tables(sourceConn, targetConn, minIosVersion);
                                }
                                catch (Exception ex)
                                {
                                    transferSuccess = false;
                                    BriviTec.SysLog.LogMessager.WriteInfo("-----Error-----:Clone transfer Accounts3 DB ex:" + ex.StackTrace.ToString());
                                }
                                break;
                        }
                    }
                }
            }
            // Contacts span two files. After the main contact database is copied, the header
            // database is copied over fresh connections and its MBDB entry is refreshed here. The
            // main contact file's entry is refreshed later by the shared update at the end.
            if (backupDb == BackupDataBaseEnum.Contact)
            {
                sourceDBPath = Path.Combine(sourceBackupPath, CONTACT_HEADER_DB_NAME);
                targetDBPath = Path.Combine(targetBackupPath, CONTACT_HEADER_DB_NAME);
                sourceConnStr = "Data Source=" + sourceDBPath + ";Version=3;";
                targetConnStr = "Data Source=" + targetDBPath + ";Version=3;";
                try
                {
                    // Unlike the main copy, the header copy keeps opening and transferring inside
                    // one try block, so a failure to open these connections is also caught, logged
                    // and turned into a false result.
                    using (SqliteConnection sourceConn = new SqliteConnection(sourceConnStr))
                    {
                        sourceConn.Open();
                        using (SqliteConnection targetConn = new SqliteConnection(targetConnStr))
                        {
                            targetConn.Open();
                            TransferContactHeaderTables(sourceConn, targetConn, minIosVersion);
                        }
                    }
                }
                catch (Exception ex)
                {
                    transferSuccess = false;
                    BriviTec.SysLog.LogMessager.WriteInfo("-----Error-----:Clone transfer Accounts3 DB ex:" + ex.StackTrace.ToString());
                }
                // This MBDB update runs whether or not the header copy succeeded.
                UpdateTargetBackupItemMBDBFile(targetBackupPath, CONTACT_HEADER_DB_NAME);
            }

            // flag is cleared only by the CameraRoll branch, which is how that branch skips the
            // shared MBDB update at the end.
            bool flag = true;
            if (backupDb == BackupDataBaseEnum.CameraRoll )
            {
                // domainName is set here, but because flag is cleared below, this method refreshes
                // no MBDB entry for camera roll.
                domainName = MESSAGE_DB_NAME;
                try
                {
                    int flaga = 0;
                    // The third argument encodes how the major versions compare. It is 0 when the
                    // source is older, with the paths passed in (source, target) order. Otherwise
                    // it is 1 for equal majors and 2 for a newer source, with the two paths
                    // swapped. For example, source 9 and target 8 gives flaga 2 and passes
                    // targetBackupPath first.
                    if (sourceVer < targetVer)
                    {
                        flaga = 0;
                        UpdateCameraRollBackupData(sourceBackupPath, targetBackupPath, flaga, true);
                    }
                    else if (sourceVer == targetVer)
                    {
                        flaga = 1;

                        UpdateCameraRollBackupData(targetBackupPath, sourceBackupPath, flaga, true);
                    }
                    else
                    {
                        flaga = 2;

                        UpdateCameraRollBackupData(targetBackupPath, sourceBackupPath, flaga, true);
                    }
                }
                catch (Exception ex)
                {
                    // The catch also covers UpdateCameraRollBackupData, so a failure there turns
                    // the result to false instead of leaving the method.
                    transferSuccess = false;
                    BriviTec.SysLog.LogMessager.WriteInfo("-----Error-----:Clone transfer Accounts3 DB ex:" + ex.StackTrace.ToString());
                }
                flag = false;
            }
            // Runs for every database except CameraRoll, including after a logged transfer
            // failure, so the target's MBDB entry is refreshed for the file named by domainName.
            if (flag)
            {
                UpdateTargetBackupItemMBDBFile(targetBackupPath, domainName);
            }
            return transferSuccess;
        }
        #endregion

        #region Transfer message tables
        /// <summary>
        /// Replaces the target's EventActionChanges rows with every row from the source. The caller
        /// owns both commands and their connections. This method overwrites both CommandText
        /// values, so any text set before the call is lost.
        /// </summary>
        private void TransferEventActionChanges(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            BriviTec.SysLog.LogMessager.WriteInfo("----Step----:Clone Transfer EventActionChanges table");
            //Clear target table data
            ClearTable(targetCmd, "EventActionChanges");

            // The SELECT and INSERT list the same columns in the same order. A column added to one
            // must also be added to the other and to the parameter loop below.
            sourceCmd.CommandText = "SELECT record, type, event_id, external_id, external_folder_id, external_schedule_id, store_id, calendar_id" +
                          " FROM EventActionChanges;";
            targetCmd.CommandText = "insert into EventActionChanges(record, type, event_id, external_id, external_folder_id, external_schedule_id, store_id, calendar_id)" +
                                     " values(@record, @type, @event_id, @external_id, @external_folder_id, @external_schedule_id, @store_id, @calendar_id)";

            // All inserts run inside one transaction on the target connection, begun before the
            // reader opens. If an exception escapes before Commit, the using block disposes the
            // uncommitted transaction.
            using (SqliteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {

                    while (reader.Read())
                    {
                        // Values go straight from the reader into the parameters, so NULL columns
                        // arrive as DBNull and other values keep the type SQLite returned for
                        // them.
                        targetCmd.Parameters.AddWithValue("@record", reader["record"]);
                        targetCmd.Parameters.AddWithValue("@type", reader["type"]);
                        targetCmd.Parameters.AddWithValue("@event_id", reader["event_id"]);
                        targetCmd.Parameters.AddWithValue("@external_id", reader["external_id"]);
                        targetCmd.Parameters.AddWithValue("@external_folder_id", reader["external_folder_id"]);
                        targetCmd.Parameters.AddWithValue("@external_schedule_id", reader["external_schedule_id"]);
                        targetCmd.Parameters.AddWithValue("@store_id", reader["store_id"]);
                        targetCmd.Parameters.AddWithValue("@calendar_id", reader["calendar_id"]);
                        // One INSERT runs per source row. On an empty source table the loop never
                        // runs, and the target table is left empty after clearing.
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // Commit comes after the reader is disposed, so the whole table copy reaches the
                // target in one step.
                transaction.Commit();
            }
        }
        /// <summary>
        /// Copies EventAction including its ROWID, so each target row keeps the row id it had in
        /// the source. Inserting an explicit ROWID that already exists would violate SQLite's rowid
        /// uniqueness, so the table is cleared first.
        /// </summary>
        private void TransferEventActionTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            BriviTec.SysLog.LogMessager.WriteInfo("----Step----:Clone Transfer EventAction table");
            //Clear target table data
            ClearTable(targetCmd, "EventAction");

            sourceCmd.CommandText = "SELECT ROWID, event_id, external_id, external_mod_tag, external_folder_id, external_schedule_id, external_rep" +
                          " FROM EventAction;";
            targetCmd.CommandText = "insert into EventAction(ROWID, event_id, external_id, external_mod_tag, external_folder_id, external_schedule_id, external_rep)" +
                                     " values(@ROWID, @event_id, @external_id, @external_mod_tag, @external_folder_id, @external_schedule_id, @external_rep)";
            using (SqliteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {

                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@ROWID", reader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@event_id", reader["event_id"]);
                        targetCmd.Parameters.AddWithValue("@external_id", reader["external_id"]);
                        targetCmd.Parameters.AddWithValue("@external_mod_tag", reader["external_mod_tag"]);
                        targetCmd.Parameters.AddWithValue("@external_folder_id", reader["external_folder_id"]);
                        targetCmd.Parameters.AddWithValue("@external_schedule_id", reader["external_schedule_id"]);
                        targetCmd.Parameters.AddWithValue("@external_rep", reader["external_rep"]);

                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }
        /// <summary>
        /// Replaces the target's ExceptionDate rows with the source's, keeping ROWID and owner_id
        /// as they are.
        /// </summary>
        private void TransferExceptionDateTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            BriviTec.SysLog.LogMessager.WriteInfo("----Step----:Clone Transfer ExceptionDate table");
            //Clear target table data
            ClearTable(targetCmd, "ExceptionDate");

            sourceCmd.CommandText = "SELECT ROWID, owner_id, date, sync_order" +
                          " FROM ExceptionDate;";
            targetCmd.CommandText = "insert into ExceptionDate(ROWID, owner_id, date, sync_order) values(@ROWID, @owner_id, @date, @sync_order )";
            using (SqliteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {

                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@ROWID", reader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@owner_id", reader["owner_id"]);
                        // Column 2 is date in the SELECT order (ROWID, owner_id, date,
                        // sync_order). A NULL date is passed through as DBNull, and any other
                        // value is read with GetDouble, so the parameter is bound as a double.
                        targetCmd.Parameters.AddWithValue("@date", System.DBNull.Value == reader.GetValue(2) ? reader.GetValue(2) : reader.GetDouble(2));
                        targetCmd.Parameters.AddWithValue("@sync_order", reader["sync_order"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }
        /// <summary>
        /// Copies folder_ancestors with its id column, so each pairing of folder_id and ancestor_id
        /// keeps the same id as in the source.
        /// </summary>
        private void TransferFolderAncestorsTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            BriviTec.SysLog.LogMessager.WriteInfo("----Step----:Clone Transfer folder_ancestors table");
            //Clear target table data
            ClearTable(targetCmd, "folder_ancestors");

            sourceCmd.CommandText = "SELECT id, folder_id, ancestor_id" +
                          " FROM folder_ancestors;";
            targetCmd.CommandText = "insert into folder_ancestors(id, folder_id, ancestor_id )values(@id, @folder_id, @ancestor_id )";

            using (SqliteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {

                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@id", reader["id"]);
                        targetCmd.Parameters.AddWithValue("@folder_id", reader["folder_id"]);
                        targetCmd.Parameters.AddWithValue("@ancestor_id", reader["ancestor_id"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }
        /// <summary>
        /// Replaces the message database's handle table with the source's rows.
        /// </summary>
        private void TransferHandleTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            BriviTec.SysLog.LogMessager.WriteInfo("-----Step-----:Clone Message DB handle table");
            //Clear target table data
            ClearTable(targetCmd, "handle");
            // After the target is emptied, the auto-increment value for handle is reset with 0.
            // The inserts then supply ROWID explicitly from the source, so handle ids in the
            // target equal the source's.
            ResetAutoIncrementValue(targetCmd, "handle", 0);
            sourceCmd.CommandText = "SELECT ROWID, id, country, service, uncanonicalized_id" +
                          " FROM handle;";
            targetCmd.CommandText = "insert into handle(ROWID, id, country, service, uncanonicalized_id) values(@ROWID, @id, @country, @service, @uncanonicalized_id )";

            using (SqliteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {

                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@ROWID", reader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@id", reader["id"]);
                        targetCmd.Parameters.AddWithValue("@country", reader["country"]);
                        targetCmd.Parameters.AddWithValue("@service", reader["service"]);
                        targetCmd.Parameters.AddWithValue("@uncanonicalized_id", reader["uncanonicalized_id"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }
        /// <summary>
        /// Replaces the target's Identity rows with the source's.
        /// </summary>
        private void TransferIdentityTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            BriviTec.SysLog.LogMessager.WriteInfo("----Step----:Clone Transfer Identity table");
            //Clear target table data
            ClearTable(targetCmd, "Identity");
            // Unlike the other copies, no row id is selected or inserted, so the target assigns
            // its own row ids to the copied Identity rows.
            sourceCmd.CommandText = "SELECT display_name, address, first_name, last_name" +
                          " FROM Identity;";
            targetCmd.CommandText = "insert into Identity( display_name, address, first_name, last_name) values(@display_name, @address, @first_name, @last_name)";

            using (SqliteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {

                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@display_name", reader["display_name"]);
                        targetCmd.Parameters.AddWithValue("@address", reader["address"]);
                        targetCmd.Parameters.AddWithValue("@first_name", reader["first_name"]);
                        targetCmd.Parameters.AddWithValue("@last_name", reader["last_name"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }
        #endregion message tables

        #region Transfer iTunesstored2 tables
        /// <summary>
        /// Copies the iTunesstored2 database by running its table copies in a fixed order on one
        /// pair of commands: Z_METADATA, then Z_PRIMARYKEY, then the three micropayment tables.
        /// </summary>
        private void TransferiTunesstored2Tables(SqliteConnection sourceConn, SqliteConnection targetConn, string minIosVersion)
        {
            BriviTec.SysLog.LogMessager.WriteInfo("----Step----:Clone Transfer iTunesstored2 DB");
            // The transaction is opened on the target connection before the commands are created
            // and wraps the whole sequence of table copies.
            using (SqliteTransaction transaction = targetConn.BeginTransaction())
            {
                // An exception from any table copy stops the remaining ones, is logged with its
                // stack trace and is not rethrown. It therefore does not reach the Itunesstore2
                // handler in TransferDbData.
                try
                {
                    // Both commands are shared by every table copy below, and each copy sets its
                    // own CommandText before use.
                    using (SqliteCommand sourceCmd = new SqliteCommand(sourceConn))
                    {
                        using (SqliteCommand targetCmd = new SqliteCommand(targetConn))
                        {
                            TransferiTunesstored2Z_METADATATable(sourceCmd, targetCmd, minIosVersion);
                            TransferiTunesstored2Z_PRIMARYKEYTable(sourceCmd, targetCmd, minIosVersion);
                            TransferiTunesstored2ZMICROPAYMENTBASETable(sourceCmd, targetCmd, minIosVersion);
                            TransferiTunesstored2ZMICROPAYMENTCLIENTTable(sourceCmd, targetCmd, minIosVersion);
                            TransferiTunesstored2ZMICROPAYMENTDOWNLOADTable(sourceCmd, targetCmd, minIosVersion);
                        }
                    }
                }
                catch (Exception ex)
                {
                    BriviTec.SysLog.LogMessager.WriteInfo("----error----:Merge transfer system db error" + ex.StackTrace.ToString());
                    transaction.Rollback();

                }
                // Commit is reached either after the try block finishes or after the catch has
                // rolled the transaction back.
                transaction.Commit();
            }
        }
        /// <summary>
        /// Replaces the target's Z_METADATA rows with the source's, copying Z_VERSION, Z_UUID and
        /// the Z_PLIST value unchanged.
        /// </summary>
        private void TransferiTunesstored2Z_METADATATable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            string sourceSql = "SELECT Z_VERSION, Z_UUID, Z_PLIST FROM Z_METADATA;";
            string targetSql = @"Insert into Z_METADATA(Z_VERSION, Z_UUID,Z_PLIST)
                                    values(@Z_VERSION, @Z_UUID ,@Z_PLIST)";
            // ClearTable is handed targetCmd itself, so the insert text is assigned to that
            // command only afterwards.
            ClearTable(targetCmd, "Z_METADATA");
            sourceCmd.CommandText = sourceSql;
            targetCmd.CommandText = targetSql;

            using (SqliteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each row binds the three columns by name, matching the placeholders in
                        // targetSql.
                        targetCmd.Parameters.AddWithValue("@Z_VERSION", reader["Z_VERSION"]);
                        targetCmd.Parameters.AddWithValue("@Z_UUID", reader["Z_UUID"]);
                        targetCmd.Parameters.AddWithValue("@Z_PLIST", reader["Z_PLIST"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }
        /// <summary>
        /// Replaces Z_PRIMARYKEY with the source's rows, so each entity's Z_MAX in the target
        /// equals the source value after the copy.
        /// </summary>
        private void TransferiTunesstored2Z_PRIMARYKEYTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            string sourceSql = "SELECT Z_ENT, Z_NAME, Z_SUPER, Z_MAX FROM Z_PRIMARYKEY;";
            string targetSql = @"Insert into Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX )
                                    values(@Z_ENT, @Z_NAME, @Z_SUPER, @Z_MAX)";
            // The table is cleared before inserting, so an entity row already present in the
            // target is replaced rather than duplicated.
            ClearTable(targetCmd, "Z_PRIMARYKEY");
            sourceCmd.CommandText = sourceSql;
            targetCmd.CommandText = targetSql;

            using (SqliteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@Z_ENT", reader["Z_ENT"]);
                        targetCmd.Parameters.AddWithValue("@Z_NAME", reader["Z_NAME"]);
                        targetCmd.Parameters.AddWithValue("@Z_SUPER", reader["Z_SUPER"]);
                        targetCmd.Parameters.AddWithValue("@Z_MAX", reader["Z_MAX"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }
        #endregion


        #endregion
    }
}
