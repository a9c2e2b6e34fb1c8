/*
 * Copies contact tables and account tables from a source SQLite database into a target database,
 * one table at a time. Each copy method sets the shared source and target commands' text itself,
 * calls ClearTable on the target table, then reads every source row and binds its columns as named
 * parameters for an insert on the target. The minIosVersion string picks which column list is read
 * and written. Contact tables each commit their own target transaction. The account tables run
 * under one transaction that TransferAccount3Tables opens, so they commit together or roll back
 * together.
 */
using BriviTec.SysLog;
using Mono.Data.Sqlite;
using System;
using System.Diagnostics;
using System.Security.Cryptography;

namespace GarbeVex
{
    public partial class DBCloneTool
    {   
         
        #region Contacts
        /// <summary>
        /// AddressBook.sqlitedb-ABPerson
        /// </summary>
        private void TransferABPersonTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion, ref int success, ref int failed)
        {
            // Copies ABPerson row by row and reports the outcome through the ref counters. Unlike
            // the other copy methods, a failing insert is counted and skipped instead of ending
            // the copy.
            LogMessager.WriteInfo("----Step----:Clone Contact ABPerson table");
            // The counters are reset rather than added to, so after a call they describe only this
            // table. For example, 120 rows read with 3 inserts throwing leaves success at 117 and
            // failed at 3.
            success = 0;
            failed = 0;
            // The version 7/8 column list has 36 columns: the 34 of the version 6 list plus guid
            // and PhonemeData.
            string ios7_8SourceCmd = "SELECT ROWID, First, Last, Middle, FirstPhonetic, MiddlePhonetic, LastPhonetic, Organization, Department, Note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, CreationDate, ModificationDate, CompositeNameFallback, ExternalIdentifier, ExternalModificationTag, ExternalUUID, StoreID, DisplayName, ExternalRepresentation, FirstSortSection, LastSortSection, FirstSortLanguageIndex, LastSortLanguageIndex, PersonLink, ImageURI, IsPreferredName, guid, PhonemeData FROM ABPerson;";
            string ios6SourceCmd = "SELECT ROWID, First, Last, Middle, FirstPhonetic, MiddlePhonetic, LastPhonetic, Organization, Department, Note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, CreationDate, ModificationDate, CompositeNameFallback, ExternalIdentifier, ExternalModificationTag, ExternalUUID, StoreID, DisplayName, ExternalRepresentation, FirstSortSection, LastSortSection, FirstSortLanguageIndex, LastSortLanguageIndex, PersonLink, ImageURI, IsPreferredName FROM ABPerson;";

            string ios7_8InsertCmd = @"insert into ABPerson (ROWID, First, Last, Middle, FirstPhonetic, MiddlePhonetic, LastPhonetic, Organization, Department, Note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, CreationDate, ModificationDate, CompositeNameFallback, ExternalIdentifier, ExternalModificationTag, ExternalUUID, StoreID, DisplayName, ExternalRepresentation, FirstSortSection, LastSortSection, FirstSortLanguageIndex, LastSortLanguageIndex, PersonLink, ImageURI, IsPreferredName, guid, PhonemeData)
                                        values( @ROWID, @First, @Last, @Middle, @FirstPhonetic, @MiddlePhonetic, @LastPhonetic, @Organization, @Department, 
                                        @Note, @Kind, @Birthday, @JobTitle, @Nickname, @Prefix, @Suffix, @FirstSort, @LastSort, @CreationDate, @ModificationDate, @CompositeNameFallback, 
                                        @ExternalIdentifier, @ExternalModificationTag, @ExternalUUID, @StoreID, @DisplayName, @ExternalRepresentation, @FirstSortSection, @LastSortSection, 
                                        @FirstSortLanguageIndex, @LastSortLanguageIndex, @PersonLink, @ImageURI, @IsPreferredName, @guid, @PhonemeData)";
            // The column order here matches the version 6 select, and each value gets its own
            // named parameter of the same name.
            string ios6InsertCmd = @"insert into ABPerson (ROWID, First, Last, Middle, FirstPhonetic, MiddlePhonetic, LastPhonetic, Organization, Department, Note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, CreationDate, ModificationDate, CompositeNameFallback, ExternalIdentifier, ExternalModificationTag, ExternalUUID, StoreID, DisplayName, ExternalRepresentation, FirstSortSection, LastSortSection, FirstSortLanguageIndex, LastSortLanguageIndex, PersonLink, ImageURI, IsPreferredName)
                                        values( @ROWID, @First, @Last, @Middle, @FirstPhonetic, @MiddlePhonetic, @LastPhonetic, @Organization, @Department, 
                                        @Note, @Kind, @Birthday, @JobTitle, @Nickname, @Prefix, @Suffix, @FirstSort, @LastSort, @CreationDate, @ModificationDate, @CompositeNameFallback, 
                                        @ExternalIdentifier, @ExternalModificationTag, @ExternalUUID, @StoreID, @DisplayName, @ExternalRepresentation, @FirstSortSection, @LastSortSection, 
                                        @FirstSortLanguageIndex, @LastSortLanguageIndex, @PersonLink, @ImageURI, @IsPreferredName)";
            
            // The target table is passed to ClearTable before any row is copied into it.
            ClearTable(targetCmd, "ABPerson");
            // Versions 7 and 8 share one query pair. A version 6 call gets the shorter pair in the
            // next block.
            if(minIosVersion=="7"||minIosVersion=="8")
            {
                sourceCmd.CommandText = ios7_8SourceCmd;
                targetCmd.CommandText = ios7_8InsertCmd;
            }
            if(minIosVersion=="6")
            {
                sourceCmd.CommandText = ios6SourceCmd;
                targetCmd.CommandText = ios6InsertCmd;
            }

            // Every insert for this table runs inside this one target transaction. It is committed
            // once, after the reader is used up.
            using (SqliteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {          
                // The reader is opened after CommandText is set, so it runs the version-specific
                // select chosen above.
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Values are read by column name, so each name here must appear in the
                        // select list that was chosen. The copied value keeps whatever type the
                        // reader returned for it.
                        targetCmd.Parameters.AddWithValue("@ROWID", reader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@First", reader["First"]);
                        targetCmd.Parameters.AddWithValue("@Last", reader["Last"]);
                        targetCmd.Parameters.AddWithValue("@Middle", reader["Middle"]);
                        targetCmd.Parameters.AddWithValue("@FirstPhonetic", reader["FirstPhonetic"]);
                        targetCmd.Parameters.AddWithValue("@MiddlePhonetic", reader["MiddlePhonetic"]);
                        targetCmd.Parameters.AddWithValue("@LastPhonetic", reader["LastPhonetic"]);
                        targetCmd.Parameters.AddWithValue("@Organization", reader["Organization"]);
                        targetCmd.Parameters.AddWithValue("@Department", reader["Department"]);
                        targetCmd.Parameters.AddWithValue("@Note", reader["Note"]);
                        targetCmd.Parameters.AddWithValue("@Kind", reader["Kind"]);
                        targetCmd.Parameters.AddWithValue("@Birthday", reader["Birthday"]);
                        targetCmd.Parameters.AddWithValue("@JobTitle", reader["JobTitle"]);
                        targetCmd.Parameters.AddWithValue("@Nickname", reader["Nickname"]);
                        targetCmd.Parameters.AddWithValue("@Prefix", reader["Prefix"]);
                        targetCmd.Parameters.AddWithValue("@Suffix", reader["Suffix"]);
                        targetCmd.Parameters.AddWithValue("@FirstSort", reader["FirstSort"]);
                        targetCmd.Parameters.AddWithValue("@LastSort", reader["LastSort"]);
                        targetCmd.Parameters.AddWithValue("@CreationDate", reader["CreationDate"]);
                        targetCmd.Parameters.AddWithValue("@ModificationDate", reader["ModificationDate"]);
                        targetCmd.Parameters.AddWithValue("@CompositeNameFallback", reader["CompositeNameFallback"]);
                        targetCmd.Parameters.AddWithValue("@ExternalIdentifier", reader["ExternalIdentifier"]);
                        targetCmd.Parameters.AddWithValue("@ExternalModificationTag", reader["ExternalModificationTag"]);
                        targetCmd.Parameters.AddWithValue("@ExternalUUID", reader["ExternalUUID"]);
                        targetCmd.Parameters.AddWithValue("@StoreID", reader["StoreID"]);
                        targetCmd.Parameters.AddWithValue("@DisplayName", reader["DisplayName"]);
                        targetCmd.Parameters.AddWithValue("@ExternalRepresentation", reader["ExternalRepresentation"]);
                        targetCmd.Parameters.AddWithValue("@FirstSortSection", reader["FirstSortSection"]);
                        targetCmd.Parameters.AddWithValue("@LastSortSection", reader["LastSortSection"]);
                        targetCmd.Parameters.AddWithValue("@FirstSortLanguageIndex", reader["FirstSortLanguageIndex"]);
                        targetCmd.Parameters.AddWithValue("@LastSortLanguageIndex", reader["LastSortLanguageIndex"]);
                        targetCmd.Parameters.AddWithValue("@PersonLink", reader["PersonLink"]);
                        targetCmd.Parameters.AddWithValue("@ImageURI", reader["ImageURI"]);
                        targetCmd.Parameters.AddWithValue("@IsPreferredName", reader["IsPreferredName"]);
                        // Only the version 7/8 select returns guid and PhonemeData. Reading them
                        // from a version 6 row would ask the reader for columns it does not have.
                        if(minIosVersion=="7"||minIosVersion=="8")
                        {
                            targetCmd.Parameters.AddWithValue("@guid", reader["guid"]);
                            targetCmd.Parameters.AddWithValue("@PhonemeData", reader["PhonemeData"]);
                        }
                        // Any exception from one insert is caught here. The loop then moves on to
                        // the next source row, and the transaction is still committed afterwards.
                        try
                        {
                            targetCmd.ExecuteNonQuery();
                            success++;
                        }
                        catch
                        {
                            failed++;
                        }
                    }
                }
                // The commit runs even when some inserts failed, so rows that went in are kept.
                transaction.Commit();
            }
        }

        /// <summary>
        ///  AddressBook.sqlitedb-ABPhoneLastFour
        /// </summary>
        private void TransferABPhoneLastFour(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            // Copies the two ABPhoneLastFour columns unchanged for every version. An insert error
            // is not caught, so it leaves the method before the commit below, and disposing the
            // uncommitted transaction rolls it back.
            LogMessager.WriteInfo("----Step----:Clone Contact ABPhoneLastFour table");
            ClearTable(targetCmd, "ABPhoneLastFour");
            sourceCmd.CommandText = "SELECT multivalue_id, value FROM ABPhoneLastFour;";
            targetCmd.CommandText = @"insert into ABPhoneLastFour(multivalue_id, value) values(@multivalue_id, @value)";
            using (SqliteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                // Each source row becomes exactly one insert. The value from the multivalue_id
                // column is copied as is.
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@multivalue_id", reader["multivalue_id"]);
                        targetCmd.Parameters.AddWithValue("@value", reader["value"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // Reached only when every row was inserted without an exception.
                transaction.Commit();
            }
        }

        /// <summary>
        ///  AddressBook.sqlitedb-ABRecent
        /// </summary>
        private void TransferABRecentTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            // Copies the four ABRecent columns (date, name, property, value) the same way for all
            // versions. Row order follows the order the source reader returns.
            LogMessager.WriteInfo("----Step----:Clone Contact ABRecent table");
            ClearTable(targetCmd, "ABRecent");
            sourceCmd.CommandText = "SELECT date, name, property, value FROM ABRecent;";
            targetCmd.CommandText = @"insert into ABRecent(date, name, property, value) values(@date, @name, @property, @value )";
            using (SqliteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                // An exception from the reader or from an insert leaves the transaction
                // uncommitted.
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@date", reader["date"]);
                        targetCmd.Parameters.AddWithValue("@name", reader["name"]);
                        targetCmd.Parameters.AddWithValue("@property", reader["property"]);
                        targetCmd.Parameters.AddWithValue("@value", reader["value"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        ///  AddressBook.sqlitedb-ABStore
        /// </summary>
        private void TransferABStoreTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            // Copies ABStore with the same 13 columns for every version, keeping ROWID so the
            // target rows have the same row ids as the source.
            LogMessager.WriteInfo("----Step----:Clone Contact ABStore table");
            ClearTable(targetCmd, "ABStore");                       
            // Removes any existing ABStore rows on the target before the copy starts. The delete
            // runs outside the transaction begun below.
            targetCmd.CommandText = "delete from ABStore";
            targetCmd.ExecuteNonQuery();

            // CommandText is set again after the delete, because targetCmd is shared and still
            // holds the delete statement.
            sourceCmd.CommandText = "SELECT ROWID, Name, ExternalIdentifier, Type, ConstraintsPath, ExternalModificationTag, ExternalSyncTag, StoreInternalIdentifier, AccountID, Enabled, SyncData, MeIdentifier, Capabilities FROM ABStore;";
            targetCmd.CommandText = @"insert into ABStore(ROWID, Name, ExternalIdentifier, Type, ConstraintsPath, ExternalModificationTag, ExternalSyncTag, StoreInternalIdentifier, AccountID, Enabled, SyncData, MeIdentifier, Capabilities) 
                                        values(@ROWID, @Name, @ExternalIdentifier, @Type, @ConstraintsPath, @ExternalModificationTag, @ExternalSyncTag, @StoreInternalIdentifier, @AccountID, @Enabled, @SyncData, @MeIdentifier, @Capabilities )";

            using (SqliteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {                        
                        // The parameter names follow the column names of the insert statement
                        // above. Each value is taken from the source column with the same name.
                        targetCmd.Parameters.AddWithValue("@ROWID", reader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@Name", reader["Name"]);
                        targetCmd.Parameters.AddWithValue("@ExternalIdentifier", reader["ExternalIdentifier"]);
                        targetCmd.Parameters.AddWithValue("@Type", reader["Type"]);
                        targetCmd.Parameters.AddWithValue("@ConstraintsPath", reader["ConstraintsPath"]);
                        targetCmd.Parameters.AddWithValue("@ExternalModificationTag", reader["ExternalModificationTag"]);
                        targetCmd.Parameters.AddWithValue("@ExternalSyncTag", reader["ExternalSyncTag"]);
                        targetCmd.Parameters.AddWithValue("@StoreInternalIdentifier", reader["StoreInternalIdentifier"]);
                        targetCmd.Parameters.AddWithValue("@AccountID", reader["AccountID"]);
                        targetCmd.Parameters.AddWithValue("@Enabled", reader["Enabled"]);
                        targetCmd.Parameters.AddWithValue("@SyncData", reader["SyncData"]);
                        targetCmd.Parameters.AddWithValue("@MeIdentifier", reader["MeIdentifier"]);
                        targetCmd.Parameters.AddWithValue("@MeIdentifier", reader["MeIdentifier"]);
                        targetCmd.Parameters.AddWithValue("@Capabilities", reader["Capabilities"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // The whole ABStore copy is kept only if every insert succeeded.
                transaction.Commit();
            }
        }

        /// <summary>
        /// AddressBook.sqlitedb-ABThumbnailImage
        /// </summary>
        private void TransferABThumbnailImage(SqliteCommand sourceCmd, SqliteCommand targetCmd,string minIosVersion)
        {
            // Copies ABThumbnailImage, including the data column, with ROWID and record_id kept as
            // in the source. The column list is the same for every version.
            ClearTable(targetCmd, "ABThumbnailImage");
            sourceCmd.CommandText = "SELECT ROWID, record_id, format, derived_from_format, data FROM ABThumbnailImage;";
            targetCmd.CommandText = @"insert into ABThumbnailImage(ROWID, record_id, format, derived_from_format, data ) values(@ROWID, @record_id, @format, @derived_from_format, @data )";
            using (SqliteTransaction transaction = targetCmd.Connection.BeginTransaction())
            {       
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each value is passed on as the reader returned it, with no conversion.
                        targetCmd.Parameters.AddWithValue("@ROWID", reader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@record_id", reader["record_id"]);
                        targetCmd.Parameters.AddWithValue("@format", reader["format"]);
                        targetCmd.Parameters.AddWithValue("@derived_from_format", reader["derived_from_format"]);
                        targetCmd.Parameters.AddWithValue("@data", reader["data"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // Commits this table's own transaction, separate from those of the other contact
                // tables.
                transaction.Commit();
            }
        }
        #endregion

        #region Accounts3

        /// <summary>
        /// Copies the account tables from sourceConn to targetConn. One command is created for each
        /// connection and handed to every table helper, and each helper replaces that command's
        /// text before using it.
        /// </summary>
        private void TransferAccount3Tables(SqliteConnection sourceConn, SqliteConnection targetConn,string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer account3 DB");
            // This one transaction covers every helper call below. Z_METADATA, Z_PRIMARYKEY and
            // ZACCOUNTTYPE open no transaction of their own, so their inserts are committed or
            // rolled back here.
            using (SqliteTransaction transaction = targetConn.BeginTransaction())
            {
                try
                {
                    using (SqliteCommand sourceCmd = new SqliteCommand(sourceConn))
                    {
                        using (SqliteCommand targetCmd = new SqliteCommand(targetConn))
                        {
                            // The helpers run in a fixed order. Since they share both commands,
                            // each must set its own CommandText before executing.
                            TransferAccounts3ZDATACLASSTable(sourceCmd, targetCmd, minIosVersion);
                            TransferAccounts3ZACCOUNTTYPETable(sourceCmd, targetCmd, minIosVersion);
                            TransferZACCESSOPTIONSKEYTable(sourceCmd, targetCmd, minIosVersion);
                            TransferAccounts3Z_METADATATable(sourceCmd, targetCmd, minIosVersion);
                            TransferAccounts3Z_PRIMARYKEYTable(sourceCmd, targetCmd, minIosVersion);
                            TrnasferAccounts3ZACCOUNTTable(sourceCmd, targetCmd, minIosVersion);
                            // ZACCOUNTPROPERTY is copied only when minIosVersion is "7" or "8";
                            // for "6" this step is skipped.
                            if(minIosVersion=="7"||minIosVersion=="8")
                            {
                                TransferZACCOUNTPROPERTYTable(sourceCmd, targetCmd, minIosVersion);
                            }                          
                            TransferAccounts3ZAUTHORIZATIONTable(sourceCmd, targetCmd, minIosVersion);

                            // The data-class and owning-type tables in this block are copied only
                            // for version "7" or "8". For "6", the copy ends after ZAUTHORIZATION.
                            if(minIosVersion=="7"||minIosVersion=="8")
                            {
                                TransferZ_1OWNINGACCOUNTTYPESTable(sourceCmd, targetCmd, minIosVersion);
                                TransferZ_2ENABLEDDATACLASSESTable(sourceCmd, targetCmd, minIosVersion);
                                TransferZ_2PROVISIONEDDATACLASSESTable(sourceCmd, targetCmd, minIosVersion);
                                TransferZ_4SUPPORTEDDATACLASSESTable(sourceCmd, targetCmd, minIosVersion);
                                TransferZ_4SYNCABLEDATACLASSESTable(sourceCmd, targetCmd, minIosVersion);
                            }                                                                                   
                        }
                    }
                    // Runs only if no helper threw, so the account tables from all these steps are
                    // kept together.
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    // An exception from any helper lands here. Only the stack trace is logged,
                    // then every account-table change made since the transaction began is rolled
                    // back.
                    LogMessager.WriteInfo("----error----:Clone accounts error:" + e.StackTrace.ToString());
                    transaction.Rollback();
                }
            }


        }

        private void TransferAccounts3Z_METADATATable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            // Z_METADATA has the same three columns for every version, so minIosVersion does not
            // change the query.
            string srcCmdForAllVersion = @"SELECT Z_VERSION, Z_UUID, Z_PLIST FROM Z_METADATA;"; 

            string insertCmdForAllVersion = @"Insert into Z_METADATA(Z_VERSION, Z_UUID,Z_PLIST)
                                    values(@Z_VERSION, @Z_UUID ,@Z_PLIST)";
            
            ClearTable(targetCmd, "Z_METADATA");
            sourceCmd.CommandText = srcCmdForAllVersion;
            targetCmd.CommandText = insertCmdForAllVersion;
            // Runs within the caller's transaction. An exception here goes up to
            // TransferAccount3Tables, which rolls back.
            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Each source row becomes one insert with the same three values.
                    targetCmd.Parameters.AddWithValue("@Z_VERSION", reader["Z_VERSION"]);
                    targetCmd.Parameters.AddWithValue("@Z_UUID", reader["Z_UUID"]);
                    targetCmd.Parameters.AddWithValue("@Z_PLIST", reader["Z_PLIST"]);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        private void TransferAccounts3Z_PRIMARYKEYTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            // Z_PRIMARYKEY is copied unchanged, including Z_MAX, so the target holds the same
            // per-entity values as the source.
            string srcCmdForAllVersion = @"SELECT Z_ENT, Z_NAME, Z_SUPER, Z_MAX FROM Z_PRIMARYKEY;";

            string insertCmdForAllVersion = @"Insert into Z_PRIMARYKEY(Z_ENT, Z_NAME,Z_SUPER,Z_MAX)
                                    values(@Z_ENT, @Z_NAME ,@Z_SUPER,@Z_MAX)";
            
            ClearTable(targetCmd, "Z_PRIMARYKEY");
            sourceCmd.CommandText = srcCmdForAllVersion;
            targetCmd.CommandText = insertCmdForAllVersion;
            // Like the Z_METADATA copy, this opens no transaction and catches no error, leaving
            // both to the caller.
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
        }

        private void TransferAccounts3ZACCOUNTTYPETable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            // The version 8 lists add ZENCRYPTACCOUNTPROPERTIES, ZOWNINGBUNDLEID and
            // ZOWNINGTEAMID, giving 13 columns against 10 for versions 6 and 7.
            string  ios_8_sourceCmd= @"SELECT Z_PK, Z_ENT, Z_OPT, ZENCRYPTACCOUNTPROPERTIES, ZSUPPORTSAUTHENTICATION, ZSUPPORTSMULTIPLEACCOUNTS, ZVISIBILITY, ZACCOUNTTYPEDESCRIPTION, ZCREDENTIALPROTECTIONPOLICY, ZCREDENTIALTYPE, ZIDENTIFIER, ZOWNINGBUNDLEID, ZOWNINGTEAMID FROM ZACCOUNTTYPE;";
            string insertCmdForIOS8 = @"Insert into ZACCOUNTTYPE(Z_PK, Z_ENT, Z_OPT, ZENCRYPTACCOUNTPROPERTIES, ZSUPPORTSAUTHENTICATION, ZSUPPORTSMULTIPLEACCOUNTS, ZVISIBILITY, ZACCOUNTTYPEDESCRIPTION, ZCREDENTIALPROTECTIONPOLICY, ZCREDENTIALTYPE, ZIDENTIFIER, ZOWNINGBUNDLEID, ZOWNINGTEAMID)
                                    values(@Z_PK, @Z_ENT, @Z_OPT, @ZENCRYPTACCOUNTPROPERTIES, @ZSUPPORTSAUTHENTICATION, @ZSUPPORTSMULTIPLEACCOUNTS, @ZVISIBILITY, @ZACCOUNTTYPEDESCRIPTION, @ZCREDENTIALPROTECTIONPOLICY, @ZCREDENTIALTYPE, @ZIDENTIFIER, @ZOWNINGBUNDLEID, @ZOWNINGTEAMID)";
            string ios_7_sourceCmd = @"SELECT Z_PK, Z_ENT, Z_OPT, ZSUPPORTSAUTHENTICATION, ZSUPPORTSMULTIPLEACCOUNTS, ZVISIBILITY, ZACCOUNTTYPEDESCRIPTION, ZCREDENTIALPROTECTIONPOLICY, ZCREDENTIALTYPE, ZIDENTIFIER FROM ZACCOUNTTYPE;";
            string insertCmdForIOS7 = @"Insert into ZACCOUNTTYPE(Z_PK, Z_ENT, Z_OPT, ZSUPPORTSAUTHENTICATION, ZSUPPORTSMULTIPLEACCOUNTS, ZVISIBILITY, ZACCOUNTTYPEDESCRIPTION, ZCREDENTIALPROTECTIONPOLICY, ZCREDENTIALTYPE, ZIDENTIFIER)
                                    values(@Z_PK, @Z_ENT, @Z_OPT, @ZSUPPORTSAUTHENTICATION, @ZSUPPORTSMULTIPLEACCOUNTS, @ZVISIBILITY, @ZACCOUNTTYPEDESCRIPTION, @ZCREDENTIALPROTECTIONPOLICY, @ZCREDENTIALTYPE, @ZIDENTIFIER)";
            // Versions 6 and 7 use the same ZACCOUNTTYPE columns, so the version 6 strings point
            // to the version 7 ones.
            string ios_6_sourceCmd = ios_7_sourceCmd;
            string insertCmdForIOS6 = insertCmdForIOS7;
            
            ClearTable(targetCmd, "ZACCOUNTTYPE");

            // At most one of these three checks matches, because each compares against a different
            // exact string.
            if(minIosVersion=="6")
            {
                sourceCmd.CommandText = ios_6_sourceCmd;
                targetCmd.CommandText = insertCmdForIOS6;
            }

            if(minIosVersion=="7")
            {
                sourceCmd.CommandText = ios_7_sourceCmd;
                targetCmd.CommandText = insertCmdForIOS7;
            }

            if(minIosVersion=="8")
            {
                sourceCmd.CommandText = ios_8_sourceCmd;
                targetCmd.CommandText = insertCmdForIOS8;
            }

            // The reader runs whichever select was set above. Its columns must match the names
            // read in the loop.
            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // These ten columns exist in both column lists, so they are bound for every
                    // version.
                    targetCmd.Parameters.AddWithValue("@Z_PK", reader["Z_PK"]);
                    targetCmd.Parameters.AddWithValue("@Z_ENT", reader["Z_ENT"]);
                    targetCmd.Parameters.AddWithValue("@Z_OPT", reader["Z_OPT"]);
                    targetCmd.Parameters.AddWithValue("@ZSUPPORTSAUTHENTICATION", reader["ZSUPPORTSAUTHENTICATION"]);
                    targetCmd.Parameters.AddWithValue("@ZSUPPORTSMULTIPLEACCOUNTS", reader["ZSUPPORTSMULTIPLEACCOUNTS"]);
                    targetCmd.Parameters.AddWithValue("@ZVISIBILITY", reader["ZVISIBILITY"]);
                    targetCmd.Parameters.AddWithValue("@ZACCOUNTTYPEDESCRIPTION", reader["ZACCOUNTTYPEDESCRIPTION"]);
                    targetCmd.Parameters.AddWithValue("@ZCREDENTIALPROTECTIONPOLICY", reader["ZCREDENTIALPROTECTIONPOLICY"]);
                    targetCmd.Parameters.AddWithValue("@ZCREDENTIALTYPE", reader["ZCREDENTIALTYPE"]);
                    targetCmd.Parameters.AddWithValue("@ZIDENTIFIER", reader["ZIDENTIFIER"]);
                    // The three extra columns are read only for version "8", the only case whose
                    // select returns them. For "6" or "7", asking for them would name columns the
                    // reader does not have.
                    if(minIosVersion=="8")
                    {
                        targetCmd.Parameters.AddWithValue("@ZENCRYPTACCOUNTPROPERTIES", reader["ZENCRYPTACCOUNTPROPERTIES"]);
                        targetCmd.Parameters.AddWithValue("@ZOWNINGBUNDLEID", reader["ZOWNINGBUNDLEID"]);
                        targetCmd.Parameters.AddWithValue("@ZOWNINGTEAMID", reader["ZOWNINGTEAMID"]);
                    }
                    // An insert error is not caught here. It propagates to TransferAccount3Tables
                    // and rolls back every account table.
                    targetCmd.ExecuteNonQuery();
                }
            }
        }
        #endregion

    }
}
