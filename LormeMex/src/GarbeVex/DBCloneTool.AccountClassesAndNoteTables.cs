/*
 * Copies a set of SQLite tables row by row from a source database to a target database, using two
 * commands passed in by the caller. Each method empties the target table, either through
 * ClearTable or, for ZNEXTID, a direct delete. It then points sourceCmd at a SELECT and targetCmd
 * at a matching parameterized INSERT, reads each source row, binds its columns by name and runs
 * the insert. Every method overwrites the CommandText of both shared commands, so the calls must
 * run one after another and never overlap. Error handling differs: some methods let the first
 * failure escape, some log and skip a failing row, and the note tables batch their inserts in one
 * transaction on the target connection. ZNOTE also picks its column list from minIosVersion and
 * reports how many inserts succeeded or failed through ref counters.
 */
using System;
using System.Linq;
using System.Data.Common;
using Mono.Data.Sqlite;

using BriviTec.SysLog;

namespace GarbeVex
{
    public partial class DBCloneTool
    {
        #region SystemAccount3 table

        /// <summary>
        /// Copies the two-column Z_2PROVISIONEDDATACLASSES table. There is no per-row catch and no
        /// transaction here, so any exception from the reader or an insert leaves the method at the
        /// failing row, after the earlier rows have already been inserted.
        /// </summary>
        private void TransferZ_2PROVISIONEDDATACLASSESTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            string selectstr = @"SELECT Z_2PROVISIONEDACCOUNTS, Z_6PROVISIONEDDATACLASSES FROM Z_2PROVISIONEDDATACLASSES;";
            string insertstr = @"Insert into Z_2PROVISIONEDDATACLASSES(Z_2PROVISIONEDACCOUNTS, Z_6PROVISIONEDDATACLASSES )
                                    values(@Z_2PROVISIONEDACCOUNTS, @Z_6PROVISIONEDDATACLASSES )";

            // ClearTable receives the same targetCmd, so the insert text is assigned only after
            // ClearTable returns, or the insert would run with whatever text ClearTable left
            // behind.
            ClearTable(targetCmd, "Z_2PROVISIONEDDATACLASSES");
            sourceCmd.CommandText = selectstr;
            targetCmd.CommandText = insertstr;

            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Values are taken from the current row by column name, so every name read
                    // here must appear in selectstr; a name missing from the SELECT makes the
                    // lookup throw.
                    targetCmd.Parameters.AddWithValue("@Z_2PROVISIONEDACCOUNTS", reader["Z_2PROVISIONEDACCOUNTS"]);
                    targetCmd.Parameters.AddWithValue("@Z_6PROVISIONEDDATACLASSES", reader["Z_6PROVISIONEDDATACLASSES"]);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Copies Z_4SUPPORTEDDATACLASSES. Unlike the Z_2 copy, each row's binding and insert sit
        /// inside a try block, so a failing row is logged and skipped and the loop moves on to the
        /// next row.
        /// </summary>
        private void TransferZ_4SUPPORTEDDATACLASSESTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            string selectstr = @"SELECT Z_4SUPPORTEDTYPES, Z_6SUPPORTEDDATACLASSES FROM Z_4SUPPORTEDDATACLASSES;";
            string insertstr = @"Insert into Z_4SUPPORTEDDATACLASSES(Z_4SUPPORTEDTYPES, Z_6SUPPORTEDDATACLASSES )
                                    values(@Z_4SUPPORTEDTYPES, @Z_6SUPPORTEDDATACLASSES )";

            ClearTable(targetCmd, "Z_4SUPPORTEDDATACLASSES");
            sourceCmd.CommandText = selectstr;
            targetCmd.CommandText = insertstr;

            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    try
                    {
                        targetCmd.Parameters.AddWithValue("@Z_4SUPPORTEDTYPES", reader["Z_4SUPPORTEDTYPES"]);
                        targetCmd.Parameters.AddWithValue("@Z_6SUPPORTEDDATACLASSES", reader["Z_6SUPPORTEDDATACLASSES"]);
                        targetCmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        // Only the stack trace is written, not the exception message or the row's
                        // values, so this log line alone does not identify which row failed.
                        LogMessager.WriteInfo("----error----:clone system account3 table insert error:" + e.StackTrace.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Copies Z_4SYNCABLEDATACLASSES using the same log-and-skip pattern per row as the
        /// supported-data-classes copy above.
        /// </summary>
        private void TransferZ_4SYNCABLEDATACLASSESTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            string selectstr = @"SELECT Z_4SYNCABLETYPES, Z_6SYNCABLEDATACLASSES FROM Z_4SYNCABLEDATACLASSES;";
            string insertstr = @"Insert into Z_4SYNCABLEDATACLASSES(Z_4SYNCABLETYPES, Z_6SYNCABLEDATACLASSES )
                                    values(@Z_4SYNCABLETYPES, @Z_6SYNCABLEDATACLASSES )";

            ClearTable(targetCmd, "Z_4SYNCABLEDATACLASSES");
            sourceCmd.CommandText = selectstr;
            targetCmd.CommandText = insertstr;

            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    try
                    {
                        targetCmd.Parameters.AddWithValue("@Z_4SYNCABLETYPES", reader["Z_4SYNCABLETYPES"]);
                        targetCmd.Parameters.AddWithValue("@Z_6SYNCABLEDATACLASSES", reader["Z_6SYNCABLEDATACLASSES"]);
                        targetCmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        // A failure here is logged and the while loop continues, so the target can
                        // end up with fewer rows than the source and no error reaches the caller.
                        LogMessager.WriteInfo("---error---:Clone account3 insert error:" + e.StackTrace.ToString());
                    }

                }
            }
        }
        #endregion

        #region SysytemConifuguration table

        /// <summary>
        /// Copies ZACCESSOPTIONSKEY. Z_PK is copied rather than generated, so each row keeps the
        /// key value it has in the source, and any other table that holds these keys still points
        /// to the same rows.
        /// </summary>
        private void TransferZACCESSOPTIONSKEYTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            string selectstr = @"SELECT Z_PK, Z_ENT, Z_OPT, ZNAME FROM ZACCESSOPTIONSKEY;";
            string insertstr = @"Insert into ZACCESSOPTIONSKEY(Z_PK, Z_ENT,Z_OPT,ZNAME)
                                    values(@Z_PK, @Z_ENT ,@Z_OPT,@ZNAME)";

            ClearTable(targetCmd, "ZACCESSOPTIONSKEY");
            sourceCmd.CommandText = selectstr;
            targetCmd.CommandText = insertstr;

            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    targetCmd.Parameters.AddWithValue("@Z_PK", reader["Z_PK"]);
                    targetCmd.Parameters.AddWithValue("@Z_ENT", reader["Z_ENT"]);
                    targetCmd.Parameters.AddWithValue("@Z_OPT", reader["Z_OPT"]);
                    targetCmd.Parameters.AddWithValue("@ZNAME", reader["ZNAME"]);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Copies ZACCOUNTPROPERTY, carrying ZOWNER across unchanged as a stored value. There is no
        /// per-row catch, so one failing insert ends the method with an exception.
        /// </summary>
        private void TransferZACCOUNTPROPERTYTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            string selectstr = @"SELECT Z_PK, Z_ENT, Z_OPT, ZOWNER, ZKEY, ZVALUE FROM ZACCOUNTPROPERTY;";
            string insertstr = @"Insert into ZACCOUNTPROPERTY(Z_PK, Z_ENT,Z_OPT, ZOWNER, ZKEY, ZVALUE )
                                    values(@Z_PK, @Z_ENT ,@Z_OPT,@ZOWNER,@ZKEY, @ZVALUE )";

            ClearTable(targetCmd, "ZACCOUNTPROPERTY");
            sourceCmd.CommandText = selectstr;
            targetCmd.CommandText = insertstr;

            using (SqliteDataReader reader = sourceCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    targetCmd.Parameters.AddWithValue("@Z_PK", reader["Z_PK"]);
                    targetCmd.Parameters.AddWithValue("@Z_ENT", reader["Z_ENT"]);
                    targetCmd.Parameters.AddWithValue("@Z_OPT", reader["Z_OPT"]);
                    targetCmd.Parameters.AddWithValue("@ZOWNER", reader["ZOWNER"]);
                    targetCmd.Parameters.AddWithValue("@ZKEY", reader["ZKEY"]);
                    targetCmd.Parameters.AddWithValue("@ZVALUE", reader["ZVALUE"]);
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region Note Related Function

        /// <summary>
        /// Copies ZNEXTID. The target is emptied with a plain delete that runs before the
        /// transaction begins. If a later insert throws, the delete has already taken effect, while
        /// the inserts made inside the transaction are not committed.
        /// </summary>
        private void TransferZNEXTID(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Note ZNEXTID table");
            targetCmd.CommandText = "delete from ZNEXTID";
            targetCmd.ExecuteNonQuery();
            sourceCmd.CommandText = "SELECT Z_PK, Z_ENT, Z_OPT, ZCOUNTER FROM ZNEXTID;";
            targetCmd.CommandText = "insert into ZNEXTID (Z_PK, Z_ENT, Z_OPT, ZCOUNTER)values(@Z_PK, @Z_ENT, @Z_OPT, @ZCOUNTER )";
            // The transaction is opened on the target connection after both command texts are set.
            // Every insert from the loop becomes permanent together when Commit runs.
            using (DbTransaction transAction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@Z_PK", reader["Z_PK"]);
                        targetCmd.Parameters.AddWithValue("@Z_ENT", reader["Z_ENT"]);
                        targetCmd.Parameters.AddWithValue("@Z_OPT", reader["Z_OPT"]);
                        targetCmd.Parameters.AddWithValue("@ZCOUNTER", reader["ZCOUNTER"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }

                // Commit is reached only if the whole loop finishes without an exception.
                // Otherwise the using block disposes the transaction uncommitted.
                transAction.Commit();
            }

        }

        /// <summary>
        /// Copies ZNOTE and reports through success and failed how many inserts went through. Both
        /// counters are reset to 0 first, so whatever the caller passed in is overwritten rather
        /// than added to.
        /// </summary>
        private void TransferZNOTE(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion, ref int success, ref int failed)
        {
            LogMessager.WriteInfo("----Step----:Clone Note ZNOTE table");
            success = 0;
            failed = 0;
            ClearTable(targetCmd, "ZNOTE");

            // The iOS 7 column list has ZEXTERNALSEQUENCENUMBER right after ZEXTERNALFLAGS. The
            // ordinal date reads below depend on this exact column order.
            string selectstr_ios7 = @"SELECT Z_PK, Z_ENT, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZEXTERNALFLAGS, ZEXTERNALSEQUENCENUMBER, ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE, ZAUTHOR, ZGUID, ZSERVERID, ZSUMMARY, ZTITLE FROM ZNOTE;";
            string insertstr_ios7 = @"insert into ZNOTE(Z_PK, Z_ENT, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZEXTERNALFLAGS, ZEXTERNALSEQUENCENUMBER, ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE, ZAUTHOR, ZGUID, ZSERVERID, ZSUMMARY, ZTITLE)
                                        values(@Z_PK, @Z_ENT, @Z_OPT, @ZCONTAINSCJK, @ZCONTENTTYPE, @ZDELETEDFLAG, @ZEXTERNALFLAGS, @ZEXTERNALSEQUENCENUMBER, @ZEXTERNALSERVERINTID,
                                        @ZINTEGERID, @ZISBOOKKEEPINGENTRY, @ZBODY, @ZSTORE, @ZCREATIONDATE, @ZMODIFICATIONDATE, @ZAUTHOR, @ZGUID, @ZSERVERID, @ZSUMMARY, @ZTITLE )";

            // The iOS 6 list leaves out ZEXTERNALSEQUENCENUMBER, which shifts every later column
            // one position to the left compared with the iOS 7 list.
            string selectstr_ios6 = @"SELECT Z_PK, Z_ENT, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZEXTERNALFLAGS,  ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZCREATIONDATE,ZMODIFICATIONDATE, ZAUTHOR, ZGUID, ZSERVERID, ZSUMMARY, ZTITLE FROM ZNOTE;";
            string insertstr_ios6 = @"insert into ZNOTE(Z_PK, Z_ENT, Z_OPT, ZCONTAINSCJK, ZCONTENTTYPE, ZDELETEDFLAG, ZEXTERNALFLAGS,  ZEXTERNALSERVERINTID, ZINTEGERID, ZISBOOKKEEPINGENTRY, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE, ZAUTHOR, ZGUID, ZSERVERID, ZSUMMARY, ZTITLE)
                                        values(@Z_PK, @Z_ENT, @Z_OPT, @ZCONTAINSCJK, @ZCONTENTTYPE, @ZDELETEDFLAG, @ZEXTERNALFLAGS,  @ZEXTERNALSERVERINTID,
                                        @ZINTEGERID, @ZISBOOKKEEPINGENTRY, @ZBODY, @ZSTORE, @ZCREATIONDATE, @ZMODIFICATIONDATE, @ZAUTHOR, @ZGUID, @ZSERVERID, @ZSUMMARY, @ZTITLE )";


            // The iOS 7 and iOS 8 constants share one column list. If minIosVersion matches none
            // of the three constants, neither branch runs and both commands keep the text they
            // already had.
            if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
            {
                sourceCmd.CommandText = selectstr_ios7;
                targetCmd.CommandText = insertstr_ios7;
            }

            if (minIosVersion == MIN_IOS6_VERSION)
            {
                sourceCmd.CommandText = selectstr_ios6;
                targetCmd.CommandText = insertstr_ios6;
            }

            using (DbTransaction transAction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@Z_PK", reader["Z_PK"]);
                        targetCmd.Parameters.AddWithValue("@Z_ENT", reader["Z_ENT"]);
                        targetCmd.Parameters.AddWithValue("@Z_OPT", reader["Z_OPT"]);
                        targetCmd.Parameters.AddWithValue("@ZCONTAINSCJK", reader["ZCONTAINSCJK"]);
                        targetCmd.Parameters.AddWithValue("@ZCONTENTTYPE", reader["ZCONTENTTYPE"]);
                        targetCmd.Parameters.AddWithValue("@ZDELETEDFLAG", reader["ZDELETEDFLAG"]);
                        targetCmd.Parameters.AddWithValue("@ZEXTERNALFLAGS", reader["ZEXTERNALFLAGS"]);
                        // This parameter is bound only for iOS 7 or 8, because the iOS 6 insert
                        // text has no @ZEXTERNALSEQUENCENUMBER placeholder.
                        if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
                        {
                            targetCmd.Parameters.AddWithValue("@ZEXTERNALSEQUENCENUMBER", reader["ZEXTERNALSEQUENCENUMBER"]);
                        }
                        targetCmd.Parameters.AddWithValue("@ZEXTERNALSERVERINTID", reader["ZEXTERNALSERVERINTID"]);

                        targetCmd.Parameters.AddWithValue("@ZINTEGERID", reader["ZINTEGERID"]);
                        targetCmd.Parameters.AddWithValue("@ZISBOOKKEEPINGENTRY", reader["ZISBOOKKEEPINGENTRY"]);
                        targetCmd.Parameters.AddWithValue("@ZBODY", reader["ZBODY"]);
                        targetCmd.Parameters.AddWithValue("@ZSTORE", reader["ZSTORE"]);

                        // The two date columns are read by position rather than by name. With the
                        // iOS 7 list, Z_PK is column 0, ZSTORE is 12, ZCREATIONDATE is 13 and
                        // ZMODIFICATIONDATE is 14. With the iOS 6 list, ZCREATIONDATE is 12 and
                        // ZMODIFICATIONDATE is 13. For any other version currentIndex stays 0.
                        int currentIndex = 0;

                        if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
                        {
                            currentIndex = 13;
                        }

                        if (minIosVersion == MIN_IOS6_VERSION)
                        {
                            currentIndex = 12;
                        }
                        double createddate = 0;
                        // Any exception from GetDouble is swallowed, which leaves createddate at 0
                        // and routes the row to the NULL branch below.
                        try
                        {
                            double tempdatetime = reader.GetDouble(currentIndex);  //ZCREATIONDATE
                            createddate = tempdatetime;

                        }
                        catch
                        {
                        }

                        // Only positive values are copied. Zero, a negative value or a failed read
                        // binds DBNull, so a source creation value of 0 becomes NULL in the
                        // target.
                        if (createddate > 0)
                            targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", createddate);
                        else
                            targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", DBNull.Value);



                        double modifieddata = 0;
                        try
                        {
                            // currentIndex + 1 is the modification column: 14 with the iOS 7 list
                            // and 13 with the iOS 6 list.
                            double tempdatetime = reader.GetDouble(currentIndex + 1);  //ZMODIFICATIONDATE
                            modifieddata = tempdatetime;

                        }
                        catch
                        {
                        }

                        // Same rule as the creation date: the value is copied only when it is
                        // greater than 0, and NULL is stored otherwise.
                        if (modifieddata > 0)
                            targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE", modifieddata);
                        else
                            targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE", DBNull.Value);

                        targetCmd.Parameters.AddWithValue("@ZAUTHOR", reader["ZAUTHOR"]);
                        targetCmd.Parameters.AddWithValue("@ZGUID", reader["ZGUID"]);
                        targetCmd.Parameters.AddWithValue("@ZSERVERID", reader["ZSERVERID"]);
                        targetCmd.Parameters.AddWithValue("@ZSUMMARY", reader["ZSUMMARY"]);
                        targetCmd.Parameters.AddWithValue("@ZTITLE", reader["ZTITLE"]);
                        // Insert failures are counted but not logged. The row is skipped, the loop
                        // continues, and the remaining rows are still committed. For example, with
                        // 10 source rows of which 2 inserts throw, the result is success 8 and
                        // failed 2. Exceptions raised while binding parameters happen outside this
                        // try block, so they escape the method and Commit is not reached.
                        try
                        {
                            targetCmd.ExecuteNonQuery();
                            success = success + 1;
                        }
                        catch
                        {
                            failed = failed + 1;
                        }
                    }
                }

                // Commits every successful insert of the loop in one step, so the caller's success
                // count matches what was written in this batch.
                transAction.Commit();
            }

        }

        /// <summary>
        /// Copies ZNOTEBODY inside one transaction. There is no per-row catch, so a single failing
        /// insert throws out of the method and none of this method's inserts are committed.
        /// </summary>
        private void TransferZNOTEBODYTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Note ZNOTEBODY table");
            // ClearTable runs before the transaction is opened, so its effect is not part of the
            // batch that Commit finalizes.
            ClearTable(targetCmd, "ZNOTEBODY");
            sourceCmd.CommandText = "SELECT Z_PK, Z_ENT, Z_OPT, ZOWNER, ZCONTENT, ZEXTERNALCONTENTREF, ZEXTERNALREPRESENTATION FROM ZNOTEBODY;";
            targetCmd.CommandText = @"insert into ZNOTEBODY(Z_PK, Z_ENT, Z_OPT, ZOWNER, ZCONTENT, ZEXTERNALCONTENTREF, ZEXTERNALREPRESENTATION)
                values(@Z_PK, @Z_ENT, @Z_OPT, @ZOWNER, @ZCONTENT, @ZEXTERNALCONTENTREF, @ZEXTERNALREPRESENTATION )";
            using (DbTransaction transAction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@Z_PK", reader["Z_PK"]);
                        targetCmd.Parameters.AddWithValue("@Z_ENT", reader["Z_ENT"]);
                        targetCmd.Parameters.AddWithValue("@Z_OPT", reader["Z_OPT"]);
                        targetCmd.Parameters.AddWithValue("@ZOWNER", reader["ZOWNER"]);
                        targetCmd.Parameters.AddWithValue("@ZCONTENT", reader["ZCONTENT"]);
                        targetCmd.Parameters.AddWithValue("@ZEXTERNALCONTENTREF", reader["ZEXTERNALCONTENTREF"]);
                        targetCmd.Parameters.AddWithValue("@ZEXTERNALREPRESENTATION", reader["ZEXTERNALREPRESENTATION"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // Reached only when every row was inserted without an exception.
                transAction.Commit();
            }
        }

        /// <summary>
        /// Copies ZNOTECHANGE using the same single-transaction pattern as ZNOTEBODY. The
        /// ZNOTEINTEGERIDS, ZNOTESERVERIDS and ZNOTESERVERINTIDS values are bound exactly as read,
        /// with no conversion.
        /// </summary>
        private void TransferZNOTECHANGETable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Note ZNOTECHANGE table");
            ClearTable(targetCmd, "ZNOTECHANGE");
            sourceCmd.CommandText = @"SELECT Z_PK, Z_ENT, Z_OPT, ZCHANGETYPE, ZSTORE, ZNOTEINTEGERIDS, ZNOTESERVERIDS, ZNOTESERVERINTIDS FROM ZNOTECHANGE;";
            targetCmd.CommandText = @"insert into ZNOTECHANGE(Z_PK, Z_ENT, Z_OPT, ZCHANGETYPE, ZSTORE, ZNOTEINTEGERIDS, ZNOTESERVERIDS, ZNOTESERVERINTIDS) values(@Z_PK, @Z_ENT, @Z_OPT, @ZCHANGETYPE, @ZSTORE, @ZNOTEINTEGERIDS, @ZNOTESERVERIDS, @ZNOTESERVERINTIDS )";
            using (DbTransaction transAction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@Z_PK", reader["Z_PK"]);
                        targetCmd.Parameters.AddWithValue("@Z_ENT", reader["Z_ENT"]);
                        targetCmd.Parameters.AddWithValue("@Z_OPT", reader["Z_OPT"]);
                        targetCmd.Parameters.AddWithValue("@ZCHANGETYPE", reader["ZCHANGETYPE"]);
                        targetCmd.Parameters.AddWithValue("@ZSTORE", reader["ZSTORE"]);
                        targetCmd.Parameters.AddWithValue("@ZNOTEINTEGERIDS", reader["ZNOTEINTEGERIDS"]);
                        targetCmd.Parameters.AddWithValue("@ZNOTESERVERIDS", reader["ZNOTESERVERIDS"]);
                        targetCmd.Parameters.AddWithValue("@ZNOTESERVERINTIDS", reader["ZNOTESERVERINTIDS"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // The commit happens once, after the reader has been disposed, so any exception
                // during the loop means no ZNOTECHANGE rows from this call are committed.
                transAction.Commit();

            }
        }

        #endregion
    }
}
