/*
 * Copies rows of several SQLite tables from a source database into a target database, one table
 * per method, and picks the column list from the iOS version string passed in. Each method empties
 * the target table through ClearTable and points the source command at a SELECT and the target
 * command at a matching parameterized INSERT. It then reads each source row, binds its columns as
 * parameters by name and runs the insert once per row. The inserts run inside a transaction begun
 * on the target connection and committed after the last row. The caller supplies the commands, or
 * for the KVS copy the connections, and these methods overwrite CommandText and add to Parameters.
 */
using BriviTec.SysLog;
using Microsoft.VisualBasic;
using Mono.Data.Sqlite;
using System;
using System.Data.Common;
using System.Diagnostics;

namespace GarbeVex
{
    /// <summary>
    /// this class is using for clone source db file's all data to 
    /// a target db file which set initial db file.
    /// </summary>
    public partial class DBCloneTool
    {
        /// <summary>
        /// iTunes stored2 ZMICROPAYMENTBASE table
        /// </summary>
        private void TransferiTunesstored2ZMICROPAYMENTBASETable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            //check iOS version
            string sSqlSelect = "SELECT Z_PK, Z_ENT, Z_OPT, ZQUANTITY, ZSTATE, ZSUPPORTSDEFERREDPAYMENT, ZUSERDSID, ZCLIENT, ZCLIENT1, ZINSERTDATE, ZORIGINALPURCHASEDATE, ZPURCHASEDATE, ZACTIONPARAMS, ZAPPLICATIONUSERNAME, ZASKPERMISSIONREQUESTIDENTIFIER, ZORIGINALTRANSACTIONIDENTIFIER, ZPARTNERIDENTIFIER, ZPARTNERTRANSACTIONIDENTIFIER, ZPRODUCTIDENTIFIER, ZTRANSACTIONIDENTIFIER, ZERRORDATA, ZRECEIPTDATA, ZREQUESTDATA FROM ZMICROPAYMENTBASE;";
            // The full column list, which includes ZSUPPORTSDEFERREDPAYMENT and
            // ZASKPERMISSIONREQUESTIDENTIFIER, is used when minIosVersion is "8". The INSERT names
            // the same columns as the SELECT, and each @name placeholder needs a parameter bound
            // below before ExecuteNonQuery.
            string sSqlInsert = @"Insert into ZMICROPAYMENTBASE(Z_PK, Z_ENT, Z_OPT, ZQUANTITY, ZSTATE, ZSUPPORTSDEFERREDPAYMENT, ZUSERDSID, ZCLIENT, ZCLIENT1, ZINSERTDATE, ZORIGINALPURCHASEDATE, ZPURCHASEDATE, ZACTIONPARAMS, ZAPPLICATIONUSERNAME, ZASKPERMISSIONREQUESTIDENTIFIER, ZORIGINALTRANSACTIONIDENTIFIER, ZPARTNERIDENTIFIER, ZPARTNERTRANSACTIONIDENTIFIER, ZPRODUCTIDENTIFIER, ZTRANSACTIONIDENTIFIER, ZERRORDATA, ZRECEIPTDATA, ZREQUESTDATA)
                                    values(@Z_PK, @Z_ENT, @Z_OPT, @ZQUANTITY, @ZSTATE, @ZSUPPORTSDEFERREDPAYMENT, @ZUSERDSID, @ZCLIENT, @ZCLIENT1, @ZINSERTDATE, @ZORIGINALPURCHASEDATE, @ZPURCHASEDATE, @ZACTIONPARAMS, @ZAPPLICATIONUSERNAME, @ZASKPERMISSIONREQUESTIDENTIFIER, @ZORIGINALTRANSACTIONIDENTIFIER, @ZPARTNERIDENTIFIER, @ZPARTNERTRANSACTIONIDENTIFIER, @ZPRODUCTIDENTIFIER, @ZTRANSACTIONIDENTIFIER, @ZERRORDATA, @ZRECEIPTDATA, @ZREQUESTDATA)";


            // The "7" variant drops ZSUPPORTSDEFERREDPAYMENT and ZASKPERMISSIONREQUESTIDENTIFIER.
            // Every later column moves one ordinal to the left, so ZINSERTDATE is ordinal 9 in the
            // full list but 8 here, and the date reads below depend on this.
            string sSqlSelectIOS7 = "SELECT Z_PK, Z_ENT, Z_OPT, ZQUANTITY, ZSTATE,  ZUSERDSID, ZCLIENT, ZCLIENT1, ZINSERTDATE, ZORIGINALPURCHASEDATE, ZPURCHASEDATE, ZACTIONPARAMS, ZAPPLICATIONUSERNAME,  ZORIGINALTRANSACTIONIDENTIFIER, ZPARTNERIDENTIFIER, ZPARTNERTRANSACTIONIDENTIFIER, ZPRODUCTIDENTIFIER, ZTRANSACTIONIDENTIFIER, ZERRORDATA, ZRECEIPTDATA, ZREQUESTDATA FROM ZMICROPAYMENTBASE;";
            string sSqlInsertIOS7 = @"Insert into ZMICROPAYMENTBASE(Z_PK, Z_ENT, Z_OPT, ZQUANTITY, ZSTATE,  ZUSERDSID, ZCLIENT, ZCLIENT1, ZINSERTDATE, ZORIGINALPURCHASEDATE, ZPURCHASEDATE, ZACTIONPARAMS, ZAPPLICATIONUSERNAME,  ZORIGINALTRANSACTIONIDENTIFIER, ZPARTNERIDENTIFIER, ZPARTNERTRANSACTIONIDENTIFIER, ZPRODUCTIDENTIFIER, ZTRANSACTIONIDENTIFIER, ZERRORDATA, ZRECEIPTDATA, ZREQUESTDATA )
                                    values(@Z_PK, @Z_ENT, @Z_OPT, @ZQUANTITY, @ZSTATE,  @ZUSERDSID, @ZCLIENT, @ZCLIENT1, @ZINSERTDATE, @ZORIGINALPURCHASEDATE, @ZPURCHASEDATE, @ZACTIONPARAMS, @ZAPPLICATIONUSERNAME,  @ZORIGINALTRANSACTIONIDENTIFIER, @ZPARTNERIDENTIFIER, @ZPARTNERTRANSACTIONIDENTIFIER, @ZPRODUCTIDENTIFIER, @ZTRANSACTIONIDENTIFIER, @ZERRORDATA, @ZRECEIPTDATA, @ZREQUESTDATA)";


            // The variant chosen by MIN_IOS6_VERSION also drops ZAPPLICATIONUSERNAME,
            // ZPARTNERIDENTIFIER and ZPARTNERTRANSACTIONIDENTIFIER. Those come after the date
            // columns, so ZINSERTDATE, ZORIGINALPURCHASEDATE and ZPURCHASEDATE keep ordinals 8, 9
            // and 10, as in the "7" list.
            string sSqlSelectIOS6 = "SELECT Z_PK, Z_ENT, Z_OPT, ZQUANTITY, ZSTATE, ZUSERDSID, ZCLIENT, ZCLIENT1, ZINSERTDATE, ZORIGINALPURCHASEDATE, ZPURCHASEDATE, ZACTIONPARAMS, ZORIGINALTRANSACTIONIDENTIFIER, ZPRODUCTIDENTIFIER, ZTRANSACTIONIDENTIFIER, ZERRORDATA, ZRECEIPTDATA, ZREQUESTDATA FROM ZMICROPAYMENTBASE;";
            string sSqlInsertIOS6 = @"Insert into ZMICROPAYMENTBASE(Z_PK, Z_ENT, Z_OPT, ZQUANTITY, ZSTATE, ZUSERDSID, ZCLIENT, ZCLIENT1, ZINSERTDATE, ZORIGINALPURCHASEDATE, ZPURCHASEDATE, ZACTIONPARAMS, ZORIGINALTRANSACTIONIDENTIFIER, ZPRODUCTIDENTIFIER, ZTRANSACTIONIDENTIFIER, ZERRORDATA, ZRECEIPTDATA, ZREQUESTDATA)
                                    values(@Z_PK, @Z_ENT, @Z_OPT, @ZQUANTITY, @ZSTATE, @ZUSERDSID, @ZCLIENT, @ZCLIENT1, @ZINSERTDATE, @ZORIGINALPURCHASEDATE, @ZPURCHASEDATE, @ZACTIONPARAMS, @ZORIGINALTRANSACTIONIDENTIFIER, @ZPRODUCTIDENTIFIER, @ZTRANSACTIONIDENTIFIER, @ZERRORDATA, @ZRECEIPTDATA, @ZREQUESTDATA)";


            //clear target table
            ClearTable(targetCmd, @"ZMICROPAYMENTBASE");
            // These are three separate ifs, not else-ifs. When minIosVersion matches none of them,
            // both commands keep whatever CommandText they had before this call.
            if (minIosVersion=="8")
            {
                sourceCmd.CommandText = sSqlSelect;
                targetCmd.CommandText = sSqlInsert;
            }
            if (minIosVersion== "7")
            {
                sourceCmd.CommandText = sSqlSelectIOS7;
                targetCmd.CommandText = sSqlInsertIOS7;
            }
            if (minIosVersion == MIN_IOS6_VERSION)
            {
                sourceCmd.CommandText = sSqlSelectIOS6;
                targetCmd.CommandText = sSqlInsertIOS6;
            }
            // The transaction is begun on the target command's connection, and every row's insert
            // is committed together at the end. If an exception leaves the loop, the using block
            // ends without reaching Commit.
            using (var transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    // Each source row yields exactly one insert. An empty source table leaves the
                    // target table as ClearTable left it.
                    while (reader.Read())
                    {
                        // Parameters are matched to placeholders by name, so the order they are
                        // added in here does not have to follow the INSERT's column order.
                        targetCmd.Parameters.AddWithValue(@"@Z_PK", reader[@"Z_PK"]);
                        targetCmd.Parameters.AddWithValue(@"@Z_ENT", reader[@"Z_ENT"]);
                        targetCmd.Parameters.AddWithValue(@"@Z_OPT", reader[@"Z_OPT"]);
                        targetCmd.Parameters.AddWithValue(@"@ZQUANTITY", reader[@"ZQUANTITY"]);
                        targetCmd.Parameters.AddWithValue(@"@ZSTATE", reader[@"ZSTATE"]);
                        targetCmd.Parameters.AddWithValue(@"@ZUSERDSID", reader[@"ZUSERDSID"]);
                        targetCmd.Parameters.AddWithValue(@"@ZCLIENT", reader[@"ZCLIENT"]);
                        targetCmd.Parameters.AddWithValue(@"@ZCLIENT1", reader[@"ZCLIENT1"]);
                        // The date columns are read by ordinal, not by name. When minIosVersion
                        // equals MIN_IOS8_VERSION the full SELECT's extra column at ordinal 5
                        // pushes ZINSERTDATE to 9; otherwise it is read from 8.
                        double zinsertdate =0;
                        try
                        { 
                            // If GetDouble throws, for instance on a value it cannot return as a
                            // double, the empty catch leaves zinsertdate at 0.
                            zinsertdate = minIosVersion == MIN_IOS8_VERSION ? reader.GetDouble(9) : reader.GetDouble(8);
                        } catch
                        { }
                        // Only a positive value is bound as is; 0, a negative value or a failed
                        // read is bound as DBNull. Example: a stored 450000000.0 is copied
                        // unchanged, while a read that threw leaves 0 and the target gets NULL.
                        if (zinsertdate> 0)
                        {
                            targetCmd.Parameters.AddWithValue(@"@ZINSERTDATE", zinsertdate);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue(@"@ZINSERTDATE", DBNull.Value);
                        }

                        double zoriginalpurchasedate = 0;
                        try
                        {
                            // This follows the same rule as ZINSERTDATE one ordinal later: 10
                            // under MIN_IOS8_VERSION and 9 otherwise, with failures and
                            // non-positive values stored as NULL.
                            zoriginalpurchasedate = minIosVersion == MIN_IOS8_VERSION ? reader.GetDouble(10) : reader.GetDouble(9);
                        }
                        catch
                        { }
                        if (zoriginalpurchasedate > 0)
                        {
                            targetCmd.Parameters.AddWithValue(@"@ZORIGINALPURCHASEDATE", zoriginalpurchasedate);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue(@"@ZORIGINALPURCHASEDATE", DBNull.Value);
                        }
                        double zpurchasedate = 0;
                        try
                        {
                            // ZPURCHASEDATE is ordinal 11 under MIN_IOS8_VERSION and 10 in the
                            // shorter lists. A value of 0 or below becomes NULL in the target.
                            zpurchasedate = minIosVersion == MIN_IOS8_VERSION ? reader.GetDouble(11) : reader.GetDouble(10);
                        }
                        catch
                        { }
                        if (zpurchasedate > 0)
                        {
                            targetCmd.Parameters.AddWithValue(@"@ZPURCHASEDATE", zpurchasedate);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue(@"@ZPURCHASEDATE", DBNull.Value);
                        }
                        // ZACTIONPARAMS is present in all three column lists, so it is bound for
                        // every version.
                        targetCmd.Parameters.AddWithValue(@"@ZACTIONPARAMS", reader[@"ZACTIONPARAMS"]);
                        // These three columns are in the "7" and "8" SELECT lists only. Reading
                        // them by name from the MIN_IOS6_VERSION reader would throw, because that
                        // query does not return them.
                        if (minIosVersion== "7" || minIosVersion== "8")
                        {
                            targetCmd.Parameters.AddWithValue(@"@ZAPPLICATIONUSERNAME", reader[@"ZAPPLICATIONUSERNAME"]);
                            targetCmd.Parameters.AddWithValue(@"@ZPARTNERIDENTIFIER", reader[@"ZPARTNERIDENTIFIER"]);
                            targetCmd.Parameters.AddWithValue(@"@ZPARTNERTRANSACTIONIDENTIFIER", reader[@"ZPARTNERTRANSACTIONIDENTIFIER"]);
                            // ZSUPPORTSDEFERREDPAYMENT and ZASKPERMISSIONREQUESTIDENTIFIER appear
                            // only in the full SELECT and INSERT pair, so their parameters are
                            // added only in this branch.
                            if (minIosVersion == MIN_IOS8_VERSION)
                            {
                                targetCmd.Parameters.AddWithValue(@"@ZSUPPORTSDEFERREDPAYMENT", reader[@"ZSUPPORTSDEFERREDPAYMENT"]);
                                targetCmd.Parameters.AddWithValue(@"@ZASKPERMISSIONREQUESTIDENTIFIER", reader[@"ZASKPERMISSIONREQUESTIDENTIFIER"]);
                            }
                        }

                       
                        // These identifier columns and the three data columns below are in every
                        // column list, so they are bound whatever the version.
                        targetCmd.Parameters.AddWithValue(@"@ZORIGINALTRANSACTIONIDENTIFIER", reader[@"ZORIGINALTRANSACTIONIDENTIFIER"]);
                        targetCmd.Parameters.AddWithValue(@"@ZPRODUCTIDENTIFIER", reader[@"ZPRODUCTIDENTIFIER"]);
                        targetCmd.Parameters.AddWithValue(@"@ZTRANSACTIONIDENTIFIER", reader[@"ZTRANSACTIONIDENTIFIER"]);
                        targetCmd.Parameters.AddWithValue(@"@ZERRORDATA", reader[@"ZERRORDATA"]);


                        targetCmd.Parameters.AddWithValue(@"@ZRECEIPTDATA", reader[@"ZRECEIPTDATA"]);


                        targetCmd.Parameters.AddWithValue(@"@ZREQUESTDATA", reader[@"ZREQUESTDATA"]);
                        // Runs the INSERT for this row inside the open transaction, using the
                        // parameters bound above.
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // Commit is reached only after the reader has returned every row and been closed
                // by its using block.
                transaction.Commit();
            }
        }
        /// <summary>
        /// iTunes sotred2 ZMICROPAYMENTCLIENT table
        /// </summary>
        private void TransferiTunesstored2ZMICROPAYMENTCLIENTTable(SqliteCommand sourceCmd, SqliteCommand targetCmd,string minIosVersion)
        {
            // This full list is used for "7" and "8". ZLASTQUEUECHECKDATE sits at ordinal 11,
            // which the GetDouble(11) call below relies on.
            string sSqlSelect = "SELECT Z_PK, Z_ENT, Z_OPT, ZALLOWSBOOTSTRAPCELLULARDATA, ZHIDESCONFIRMATIONDIALOGS, ZIGNORESINAPPPURCHASERESTRICTION, ZREQUIRESAUTHENTICATIONFORPAYMENT, ZSANDBOXED, ZSTOREIDENTIFIER, ZSTOREVERSION, ZUSESIDENTITYATTRIBUTES, ZLASTQUEUECHECKDATE, ZBUNDLEVERSION, ZIDENTIFIER, ZRECEIPTDIRECTORYPATH, ZVENDORIDENTIFIER FROM ZMICROPAYMENTCLIENT;";
            string sSqlInsert = @"Insert into ZMICROPAYMENTCLIENT(Z_PK, Z_ENT, Z_OPT, ZALLOWSBOOTSTRAPCELLULARDATA, ZHIDESCONFIRMATIONDIALOGS, ZIGNORESINAPPPURCHASERESTRICTION, ZREQUIRESAUTHENTICATIONFORPAYMENT, ZSANDBOXED, ZSTOREIDENTIFIER, ZSTOREVERSION, ZUSESIDENTITYATTRIBUTES, ZLASTQUEUECHECKDATE, ZBUNDLEVERSION, ZIDENTIFIER, ZRECEIPTDIRECTORYPATH, ZVENDORIDENTIFIER )
                                    values(@Z_PK, @Z_ENT, @Z_OPT, @ZALLOWSBOOTSTRAPCELLULARDATA, @ZHIDESCONFIRMATIONDIALOGS, @ZIGNORESINAPPPURCHASERESTRICTION, @ZREQUIRESAUTHENTICATIONFORPAYMENT, @ZSANDBOXED, @ZSTOREIDENTIFIER, @ZSTOREVERSION, @ZUSESIDENTITYATTRIBUTES, @ZLASTQUEUECHECKDATE, @ZBUNDLEVERSION, @ZIDENTIFIER, @ZRECEIPTDIRECTORYPATH, @ZVENDORIDENTIFIER)";

            // The "6" list leaves out six columns: the four flag columns, ZLASTQUEUECHECKDATE and
            // ZRECEIPTDIRECTORYPATH. These are the same six that are bound only inside the version
            // branch below.
            string sSqlSelectIOS6 = "SELECT Z_PK, Z_ENT, Z_OPT, ZSANDBOXED, ZSTOREIDENTIFIER, ZSTOREVERSION, ZUSESIDENTITYATTRIBUTES, ZBUNDLEVERSION, ZIDENTIFIER, ZVENDORIDENTIFIER FROM ZMICROPAYMENTCLIENT;";
            string sSqlInsertIOS6 = @"Insert into ZMICROPAYMENTCLIENT(Z_PK, Z_ENT, Z_OPT, ZSANDBOXED, ZSTOREIDENTIFIER, ZSTOREVERSION, ZUSESIDENTITYATTRIBUTES, ZBUNDLEVERSION, ZIDENTIFIER, ZVENDORIDENTIFIER)
                                    values(@Z_PK, @Z_ENT, @Z_OPT, @ZSANDBOXED, @ZSTOREIDENTIFIER, @ZSTOREVERSION, @ZUSESIDENTITYATTRIBUTES, @ZBUNDLEVERSION, @ZIDENTIFIER, @ZVENDORIDENTIFIER)";

            //clear target table
            ClearTable(targetCmd, @"ZMICROPAYMENTCLIENT");
            // A minIosVersion other than "6", "7" or "8" leaves both commands with the CommandText
            // they had before this call.
            if (minIosVersion=="7" || minIosVersion== "8")
            {
                sourceCmd.CommandText = sSqlSelect;
                targetCmd.CommandText = sSqlInsert;
            }
            if (minIosVersion=="6")
            {
                sourceCmd.CommandText = sSqlSelectIOS6;
                targetCmd.CommandText = sSqlInsertIOS6;
            }
           

            // The inserts share one transaction on the target connection and are committed after
            // the reader is done.
            using (var transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {

                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue(@"@Z_PK", reader[@"Z_PK"]);
                        targetCmd.Parameters.AddWithValue(@"@Z_ENT", reader[@"Z_ENT"]);
                        targetCmd.Parameters.AddWithValue(@"@Z_OPT", reader[@"Z_OPT"]);
                        // Binds the six columns that exist only in the full SELECT. Under the "6"
                        // query these names are absent from the reader, so reading them there
                        // would throw.
                        if (minIosVersion == MIN_IOS7_VERSION || minIosVersion=="8")
                        {
                            targetCmd.Parameters.AddWithValue(@"@ZALLOWSBOOTSTRAPCELLULARDATA", reader[@"ZALLOWSBOOTSTRAPCELLULARDATA"]);
                            targetCmd.Parameters.AddWithValue(@"@ZHIDESCONFIRMATIONDIALOGS", reader[@"ZHIDESCONFIRMATIONDIALOGS"]);
                            targetCmd.Parameters.AddWithValue(@"@ZIGNORESINAPPPURCHASERESTRICTION", reader[@"ZIGNORESINAPPPURCHASERESTRICTION"]);
                            targetCmd.Parameters.AddWithValue(@"@ZREQUIRESAUTHENTICATIONFORPAYMENT", reader[@"ZREQUIRESAUTHENTICATIONFORPAYMENT"]);
                            // ZLASTQUEUECHECKDATE uses the same rule as the payment dates. A read
                            // that throws or a value that is not above 0 is stored as NULL, so a
                            // last-check date of 0 ends up as NULL in the target.
                            double zlastque = 0;
                            try
                            {
                                zlastque = reader.GetDouble(11);
                            }
                            catch
                            { }
                            if (zlastque > 0)
                            {
                                targetCmd.Parameters.AddWithValue(@"@ZLASTQUEUECHECKDATE", zlastque);
                            }
                            else
                            {
                                targetCmd.Parameters.AddWithValue(@"@ZLASTQUEUECHECKDATE", DBNull.Value);
                            }
                            // ZRECEIPTDIRECTORYPATH is copied by name without conversion.
                            targetCmd.Parameters.AddWithValue(@"@ZRECEIPTDIRECTORYPATH", reader[@"ZRECEIPTDIRECTORYPATH"]);
                        }
                        // These seven columns appear in both column lists, so they are bound for
                        // every version.
                        targetCmd.Parameters.AddWithValue(@"@ZSANDBOXED", reader[@"ZSANDBOXED"]);
                        targetCmd.Parameters.AddWithValue(@"@ZSTOREIDENTIFIER", reader[@"ZSTOREIDENTIFIER"]);
                        targetCmd.Parameters.AddWithValue(@"@ZSTOREVERSION", reader[@"ZSTOREVERSION"]);
                        targetCmd.Parameters.AddWithValue(@"@ZUSESIDENTITYATTRIBUTES", reader[@"ZUSESIDENTITYATTRIBUTES"]);
                        targetCmd.Parameters.AddWithValue(@"@ZBUNDLEVERSION", reader[@"ZBUNDLEVERSION"]);

                        targetCmd.Parameters.AddWithValue(@"@ZIDENTIFIER", reader[@"ZIDENTIFIER"]);
                        targetCmd.Parameters.AddWithValue(@"@ZVENDORIDENTIFIER", reader[@"ZVENDORIDENTIFIER"]);
                        // Runs one INSERT per source row with the parameters bound for it.
                        targetCmd.ExecuteNonQuery();

                    }
                }
                // Commits all rows of ZMICROPAYMENTCLIENT at once after the reader has been
                // closed.
                transaction.Commit();
            }
        }
        /// <summary>
        /// iTunes stored2 ZMICROPAYMENTDOWNLOAD table
        /// </summary>
        private void TransferiTunesstored2ZMICROPAYMENTDOWNLOADTable(SqliteCommand sourceCmd, SqliteCommand targetCmd,string minIosVersion)
        {
            // There is no version branch here: every row is copied with the same fifteen columns,
            // whatever minIosVersion holds.
            string sSqlSelect = "SELECT Z_PK, Z_ENT, Z_OPT, ZCONTENTLENGTH, ZDOWNLOADID, ZHASHCHUNKSIZE, ZSTATE, ZPAYMENT, ZDOWNLOADKEY, ZLOCALURL, ZREMOTEURL, ZVERSION, ZERROR, ZHASHARRAYDATA, ZSINFS FROM ZMICROPAYMENTDOWNLOAD;";
            string sSqlInsert = @"Insert into ZMICROPAYMENTDOWNLOAD(Z_PK, Z_ENT, Z_OPT, ZCONTENTLENGTH, ZDOWNLOADID, ZHASHCHUNKSIZE, ZSTATE, ZPAYMENT, ZDOWNLOADKEY, ZLOCALURL, ZREMOTEURL, ZVERSION, ZERROR, ZHASHARRAYDATA, ZSINFS)
                                    values(@Z_PK, @Z_ENT, @Z_OPT, @ZCONTENTLENGTH, @ZDOWNLOADID, @ZHASHCHUNKSIZE, @ZSTATE, @ZPAYMENT, @ZDOWNLOADKEY, @ZLOCALURL, @ZREMOTEURL, @ZVERSION, @ZERROR, @ZHASHARRAYDATA, @ZSINFS)";

            //clear target table
            ClearTable(targetCmd, @"ZMICROPAYMENTDOWNLOAD");
            // The command texts are assigned after the ClearTable call, which also receives
            // targetCmd, so the loop runs this INSERT whatever text ClearTable leaves on the
            // command.
            sourceCmd.CommandText = sSqlSelect;
            targetCmd.CommandText = sSqlInsert;
            // As in the other copies, the inserts are grouped in one transaction begun on the
            // target connection.
            using (var transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {

                    while (reader.Read())
                    {
                        // Every column is passed on as the reader returns it, with no conversion,
                        // and a NULL arrives as DBNull.
                        targetCmd.Parameters.AddWithValue(@"@Z_PK", reader[@"Z_PK"]);
                        targetCmd.Parameters.AddWithValue(@"@Z_ENT", reader[@"Z_ENT"]);
                        targetCmd.Parameters.AddWithValue(@"@Z_OPT", reader[@"Z_OPT"]);
                        targetCmd.Parameters.AddWithValue(@"@ZCONTENTLENGTH", reader[@"ZCONTENTLENGTH"]);
                        targetCmd.Parameters.AddWithValue(@"@ZDOWNLOADID", reader[@"ZDOWNLOADID"]);
                        targetCmd.Parameters.AddWithValue(@"@ZHASHCHUNKSIZE", reader[@"ZHASHCHUNKSIZE"]);
                        targetCmd.Parameters.AddWithValue(@"@ZSTATE", reader[@"ZSTATE"]);
                        targetCmd.Parameters.AddWithValue(@"@ZPAYMENT", reader[@"ZPAYMENT"]);
                        targetCmd.Parameters.AddWithValue(@"@ZDOWNLOADKEY", reader[@"ZDOWNLOADKEY"]);

                        targetCmd.Parameters.AddWithValue(@"@ZLOCALURL", reader[@"ZLOCALURL"]);
                        targetCmd.Parameters.AddWithValue(@"@ZREMOTEURL", reader[@"ZREMOTEURL"]);
                        targetCmd.Parameters.AddWithValue(@"@ZVERSION", reader[@"ZVERSION"]);
                        targetCmd.Parameters.AddWithValue(@"@ZERROR", reader[@"ZERROR"]);


                        targetCmd.Parameters.AddWithValue(@"@ZHASHARRAYDATA", reader[@"ZHASHARRAYDATA"]);
                        targetCmd.Parameters.AddWithValue(@"@ZSINFS", reader[@"ZSINFS"]);
                        // Writes one target row for each source row read.
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // Commit runs once, after the last row and after the reader is disposed.
                transaction.Commit();
            }
        }
        /// <summary>
        /// transfer KVS database data to target kvs.sqlite
        /// </summary>
        private void TransferKVSTables(SqliteConnection sourceConn, SqliteConnection targetCon,string minIosVersion)
        {
           // Unlike the other methods, this one receives connections, builds its own commands and
           // begins the target transaction first, so ClearTable on kvs_value is called after
           // BeginTransaction.
           using (SqliteTransaction transaction =targetCon.BeginTransaction()){
                LogMessager.WriteInfo("----Step----:Clone Transfer KVS DB");
                // Both commands are disposed when control leaves these using blocks, before the
                // Commit below runs.
                using (var sourceCmd = new SqliteCommand(sourceConn))
                {
                    using (var copyToConnectionCmd = new SqliteCommand(targetCon))
                    {

                        #region sql define
                        // Copies kvs_value's four columns (pid, domain, key, value) unchanged.
                        string sSqlSelect = @"SELECT pid, domain, key, value FROM kvs_value;";
                        string sSqlInsert = @"Insert into kvs_value(pid, domain, key, value)
                                    values(@pid, @domain, @key, @value)";

                        #endregion
                        //clear target table
                        ClearTable(copyToConnectionCmd, @"kvs_value");

                        // The SELECT is assigned only when minIosVersion equals MIN_IOS7_VERSION.
                        // For any other value the newly created sourceCmd gets no CommandText from
                        // this method.
                        if (minIosVersion == MIN_IOS7_VERSION)
                        {
                            sourceCmd.CommandText = sSqlSelect;
                        }
                        
                        using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Rows are written only under MIN_IOS7_VERSION. The INSERT text is
                                // assigned again on each row, always with the same value.
                                if (minIosVersion == MIN_IOS7_VERSION)
                                {
                                    copyToConnectionCmd.CommandText = sSqlInsert;
                                    copyToConnectionCmd.Parameters.AddWithValue(@"@pid", reader[@"pid"]);
                                    copyToConnectionCmd.Parameters.AddWithValue(@"@domain", reader[@"domain"]);
                                    copyToConnectionCmd.Parameters.AddWithValue(@"@key", reader[@"key"]);
                                    copyToConnectionCmd.Parameters.AddWithValue(@"@value", reader[@"value"]);
                                    // Each source row becomes one insert of pid, domain, key and
                                    // value.
                                    copyToConnectionCmd.ExecuteNonQuery();
                                 }
                            }
                           
                        }
                    }
                }


                // Commit runs after the reader and both commands have been disposed.
                transaction.Commit() ;
            }
        }
        /// <summary>
        /// Copies the Location table. The SELECT is the same for every version, and only the INSERT
        /// changes, with "6" leaving out the address column.
        /// </summary>
        private void TransferLocationTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Transfer Location table");
            // The target table is emptied before the command texts are assigned and before the
            // transaction begins.
            ClearTable(targetCmd, @"Location");
            // The SELECT always returns address, so reading it by name works for every version.
            // Whether it is written depends on the INSERT chosen below.
            string sSqlSelect = "SELECT ROWID, title, address, latitude, longitude, address_book_id, radius, item_owner_id, alarm_owner_id FROM Location;";
            string sSqlInsert = @"insert into Location(ROWID, title, address, latitude, longitude, address_book_id, radius, item_owner_id, alarm_owner_id) values(@ROWID, @title, @address, @latitude, @longitude, @address_book_id, @radius, @item_owner_id, @alarm_owner_id)";

            // This INSERT is used when minIosVersion is "6". It names the same columns minus
            // address, so SQLite gives address the column's default on each inserted row.
            string sSqlInsert8 = @"insert into Location(ROWID, title,  latitude, longitude, address_book_id, radius, item_owner_id, alarm_owner_id) values(@ROWID, @title,  @latitude, @longitude, @address_book_id, @radius, @item_owner_id, @alarm_owner_id)";
            // A version matched by neither check leaves both commands with the text they had
            // before this call.
            if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
            {
                sourceCmd.CommandText = sSqlSelect;
                targetCmd.CommandText = sSqlInsert;
            }
            if (minIosVersion=="6")
            {
                sourceCmd.CommandText = sSqlSelect;
                targetCmd.CommandText = sSqlInsert8;
              
            }
            // All inserts share one transaction on the target connection, committed after the last
            // row.
            using (var transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue(@"@ROWID", reader[@"ROWID"]);
                        targetCmd.Parameters.AddWithValue(@"@title", reader[@"title"]);
                        // @address is bound only for the versions whose INSERT names the address
                        // column.
                        if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
                        {
                            targetCmd.Parameters.AddWithValue(@"@address", reader[@"address"]);
                        }
                        targetCmd.Parameters.AddWithValue(@"@latitude", reader[@"latitude"]);
                        targetCmd.Parameters.AddWithValue(@"@longitude", reader[@"longitude"]);
                        targetCmd.Parameters.AddWithValue(@"@address_book_id", reader[@"address_book_id"]);
                        targetCmd.Parameters.AddWithValue(@"@radius", reader[@"radius"]);
                        targetCmd.Parameters.AddWithValue(@"@item_owner_id", reader[@"item_owner_id"]);
                        targetCmd.Parameters.AddWithValue(@"@alarm_owner_id", reader[@"alarm_owner_id"]);
                        // Each source row is written as one target row.
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // Commit happens after the reader has been fully read and disposed.
                transaction.Commit();
            }
        }
        /// <summary>
        /// Copies message_attachment_join row by row. Unlike the other copies, an insert that fails
        /// is logged and skipped instead of ending the copy.
        /// </summary>
        private void TransferMessageAttachmentJoinTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("-----Step-----:Clone Message MessageAttachmentJoin table");
            // The join table is emptied before the copy, outside the transaction begun below.
            ClearTable(targetCmd, @"message_attachment_join");

            // Only the two id columns are copied, and the statements are the same for every
            // version.
            sourceCmd.CommandText = "SELECT message_id, attachment_id FROM message_attachment_join;";
            targetCmd.CommandText = @"insert into message_attachment_join(message_id, attachment_id ) values(@message_id, @attachment_id )";
            using (var transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue(@"@message_id", reader[@"message_id"]);
                        targetCmd.Parameters.AddWithValue(@"@attachment_id", reader[@"attachment_id"]);
                        // A SqliteException from one insert, such as a constraint failure on the
                        // target table, is caught for that row only. The loop moves on to the next
                        // row and the transaction is still committed at the end.
                        try
                        {
                            targetCmd.ExecuteNonQuery();
                        }
                        catch (SqliteException ex)
                        {
                            // Only the exception's stack trace is logged, not its message or the
                            // row's ids.
                            LogMessager.WriteInfo("insert to message_attachment_join table fail:" + ex.StackTrace.ToString());
                        }
                    }
                }
                // Commits the rows whose inserts did not throw.
                transaction.Commit();
            }
        }

    }
}
