/*
 * Reads call records from a call-history SQLite database and labels each with a contact name taken
 * from a second, contacts database. QueryCallHistory picks a table layout from its iosVersion
 * argument, fills CallHistory objects through the inherited connection and closes it. It then
 * hands the list to QueryName. QueryName opens its own connection on contactDataPath, searches a
 * full-text contact table by phone number for each record and falls back to the address when no
 * name is found. Set databasePath and contactDataPath before querying. If the contacts file is
 * unset, missing or lacks the table, names are left untouched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LormeMex.Parsers.Information.Interface;
using LormeMex.Parsers.Information.Model;
using BriviTec.SysLog;

using Mono.Data.Sqlite;

namespace LormeMex.Parsers.Information.Backup
{
    public class Backup_CallHistory : SqliteBase, IBackupCallHistory
    {
        #region Private member
        private string _contactDataPath="";
        /// <summary>
        /// Kept apart from the inherited dbConnection. Only QueryName uses it, between
        /// OpenContactDBCon and CloseContactDBCon.
        /// </summary>
        private SqliteConnection contactdbConnection;
        #endregion

        #region Private Method

        /// <summary>
        /// Matches any table whose name contains tableName, through LIKE '%name%', which SQLite
        /// compares case-insensitively for ASCII letters. ExecuteScalar returns null when no table
        /// matches. With no open contacts connection it returns false without querying.
        /// </summary>
        private bool CheckContactTableExist(string tableName)
        {
            if (contactdbConnection == null)
                return false;
            bool retBool = false;
            StringBuilder sqlText = new StringBuilder("SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name like '%");
            sqlText.Append(tableName);
            sqlText.Append("%'");
            using (SqliteCommand command = new SqliteCommand(sqlText.ToString(), contactdbConnection))
            {
                if (command.ExecuteScalar() != null)
                    retBool = true;
            }
            return retBool;
        }

        private void CloseContactDBCon()
        {
            if (contactdbConnection != null)
            {
                contactdbConnection.Close();
                contactdbConnection.Dispose();
            }
        }

        /// <summary>
        /// Returns false without throwing when the path is empty or the file does not exist, so a
        /// missing contacts database only skips naming. Version=3 in the connection string selects
        /// the SQLite 3 file format.
        /// </summary>
        private bool OpenContactDBCon()
        {
            if (string.IsNullOrEmpty(this.contactDataPath))
                return false;
            if (!File.Exists(this.contactDataPath))
                return false;
            try
            {
                this.contactdbConnection = new SqliteConnection("Data Source=" + this.contactDataPath + ";Version=3;");
                this.contactdbConnection.Open();
                return true;
            }
            catch
            {
                // Clearing the field after a failed Open makes CheckContactTableExist return false
                // for this attempt.
                this.contactdbConnection.Dispose();
                this.contactdbConnection = null;
                return false;
            }
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Only the exact string "8" selects the ZCallrecord layout, so "8.1", null or any other
        /// value reads the call table. Returns null when the call database does not open or the
        /// chosen table is missing. An existing but empty table gives an empty list, which skips
        /// the name lookup.
        /// </summary>
        public List<CallHistory> QueryCallHistory(string iosVersion)
        {

            List<CallHistory> retList = null;
            if (this.OpenDBCon())
            {
                if (iosVersion == "8")
                {
                    #region For iOS8
                    if (this.CheckTableExist("ZCallrecord"))
                    {
                        string commandText = "SELECT z_pk,zaddress,zdate,zduration,zanswered,zoriginated,zcalltype FROM ZCallrecord";
                        using (Mono.Data.Sqlite.SqliteCommand command = new Mono.Data.Sqlite.SqliteCommand(commandText, dbConnection))
                        {
                            using (Mono.Data.Sqlite.SqliteDataReader reader = command.ExecuteReader())
                            {
                                retList = new List<CallHistory>();
                                while (reader.Read())
                                {
                                    // GetDouble(2) reads zdate by position, so zdate must stay the
                                    // third column in the SELECT above.
                                    CallHistory callHistory = new CallHistory()
                                    {
                                        RowID = reader["z_pk"] != null ? Convert.ToInt32(reader["z_pk"]) : -1,
                                        Address = reader["zaddress"] != null ? reader["zaddress"].ToString() : "",
                                        Date = reader.GetDouble(2)//Date Format
                                    };
                                    if (reader["zduration"] != null && !string.IsNullOrEmpty(reader["zduration"].ToString()))
                                        callHistory.Duration = Convert.ToInt32(reader["zduration"]);
                                    // A NULL duration becomes 0.
                                    callHistory.Duration = reader["zduration"] == DBNull.Value ? 0 : Convert.ToInt32(reader["zduration"]);
                                    // zoriginated goes into Flags, and -1 marks a NULL value.
                                    if (reader["zoriginated"] != DBNull.Value)
                                        callHistory.Flags = Convert.ToInt32(reader["zoriginated"]);
                                    else
                                        callHistory.Flags = -1;
                                    retList.Add(callHistory);
                                }
                            }
                        }
                    }
                    #endregion
                }
                else
                {
                    #region For iOS7
                    if (this.CheckTableExist("call"))
                    {
                        string commandText = "SELECT ROWID,address,date,duration,flags,id FROM call";
                        using (Mono.Data.Sqlite.SqliteCommand command = new Mono.Data.Sqlite.SqliteCommand(commandText, dbConnection))
                        {
                            using (Mono.Data.Sqlite.SqliteDataReader reader = command.ExecuteReader())
                            {
                                retList = new List<CallHistory>();
                                while (reader.Read())
                                {
                                    CallHistory callHistory = new CallHistory();
                                    callHistory.RowID = reader["ROWID"] != null ? Convert.ToInt32(reader["ROWID"]) : -1;
                                    // ContactID starts as the row id and is replaced by the id
                                    // column when that holds a value. For example, ROWID 12 with
                                    // id 40 gives ContactID 40, and with a NULL id it stays 12.
                                    callHistory.ContactID = callHistory.RowID;
                                    callHistory.Address = reader["address"] != null ? reader["address"].ToString() : "";
                                    if (reader["date"] != null && !string.IsNullOrEmpty(reader["date"].ToString()))
                                        callHistory.Date = Convert.ToDouble(reader["date"]);
                                    if (reader["duration"] != null && !string.IsNullOrEmpty(reader["duration"].ToString()))
                                        callHistory.Duration = Convert.ToInt32(reader["duration"]);
                                    if (reader["flags"] != null && !string.IsNullOrEmpty(reader["flags"].ToString()))
                                        callHistory.Flags = Convert.ToInt32(reader["flags"]);
                                    if (reader["id"] != null && !string.IsNullOrEmpty(reader["id"].ToString()))
                                        callHistory.ContactID = Convert.ToInt32(reader["id"]);
                                    retList.Add(callHistory);
                                }
                            }
                        }
                    }
                    #endregion
                }
                this.CloseDBCon();
            }
            // Names are looked up only after the call database is closed, and only when at least
            // one record was read.
            if (retList != null && retList.Count > 0)
                QueryName(retList);
            // Logged on every call, including when nothing was read.
            LogMessager.WriteInfo("---------Query CallHistory Datas End----------");
            return retList;
        }

        /// <summary>
        /// For each record, takes the first contact whose c15Phone contains the trimmed address and
        /// builds Name from its name columns. If the contacts database does not open or lacks
        /// ABPersonFullTextSearch_content, no record is changed.
        /// </summary>
        private void QueryName(List<CallHistory> contactList)
        {
            if (contactList != null && contactList.Count() > 0)
            {
                if (OpenContactDBCon() && CheckContactTableExist("ABPersonFullTextSearch_content"))
                {
                    StringBuilder sqlText = new StringBuilder();
                    foreach (CallHistory info in contactList)
                    {
                        sqlText.Clear();
                        // The builder is cleared and refilled on each pass, so each command holds
                        // exactly one query.
                        sqlText.Append("select c0First,c1last,c2Middle from ABPersonFullTextSearch_content where c15Phone like ");
                        sqlText.Append("@phone");

                        // This if guards only the using block. A blank address skips the query but
                        // still reaches the fallback below, which copies that blank address into
                        // Name.
                        if (!string.IsNullOrWhiteSpace(info.Address))
                        using (SqliteCommand command = new SqliteCommand(sqlText.ToString(), contactdbConnection))
                        {
                            // The address is passed as a parameter, so quotes in it cannot break
                            // the SQL. Empty or null addresses are not looked up.
                            command.Parameters.AddWithValue("@phone", string.Format("%{0}%", info.Address.Trim()));
                            SqliteDataReader reader = null;
                            // A failing query is treated as no match, so one bad lookup does not
                            // stop the loop over the other records.
                            try
                            {
                                reader = command.ExecuteReader();
                            }
                            catch
                            {
                                reader = null;
                            }
                            // Only the first returned row is used. With several matching contacts,
                            // SQLite's return order decides which name wins.
                            if (reader != null && reader.Read())
                            {
                                var first = reader["c0First"] != null ? reader["c0First"].ToString() : ""; //First name
                                var last = reader["c1last"] != null ? reader["c1last"].ToString() : "";    //Last name
                                var middle = reader["c2Middle"] != null ? reader["c2Middle"].ToString() : "";//Middle name

                                var Name = "";
                                // First and last names win, and middle is used only when both are
                                // empty. For example, first "A" with an empty last gives "A " and
                                // Trim makes it "A". With all three empty, Name stays empty and
                                // the fallback below applies.
                                if (!string.IsNullOrEmpty(first) || !string.IsNullOrEmpty(last))
                                {
                                    Name = first + " " + last;
                                }
                                else if (!string.IsNullOrEmpty(middle))
                                {
                                    Name = middle;
                                }
                                info.Name = Name.Trim();
                            }
                            if (reader != null)
                                reader.Close();
                        }
                        // Records with no match, a failed query or no first, last or middle name
                        // take their address as the name.
                        if (string.IsNullOrEmpty(info.Name))
                        {
                            info.Name = info.Address;
                        }
                    }
                }
                // Also closes a connection that opened but lacked the search table. With a null
                // field it does nothing.
                CloseContactDBCon();
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Path of the contacts database that QueryName opens. It is empty by default, which skips
        /// the name lookup.
        /// </summary>
        public string contactDataPath {
            get { return _contactDataPath; }
            set { _contactDataPath = value; }
        }

        public string databasePath
        {
            get { return this.dbPath; }
            set { this.dbPath = value; }
        }

        #endregion
    }
}
